/*
 * Persists chat sessions as one indented JSON file under the app data folder. Load reads and
 * repairs the sessions and returns them newest first by UpdatedAt, falling back to an empty
 * collection when the file is missing or unreadable. Save overwrites the whole file and ignores
 * failures.
 */
using Newtonsoft.Json;
using SuperDesktop.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace SuperDesktop.Services
{
    public sealed class AiChatHistoryStore
    {
        private static readonly string HistoryPath =
            Path.Combine(App.AppdataDirPath, "AiChat", "history.json");

        public ObservableCollection<AiChatSession> Load()
        {
            try
            {
                if (!File.Exists(HistoryPath))
                    return new ObservableCollection<AiChatSession>();

                var json = File.ReadAllText(HistoryPath);
                var sessions = JsonConvert.DeserializeObject<List<AiChatSession>>(json) ?? new List<AiChatSession>();
                Normalize(sessions);
                // Normalize runs before sorting, so a session with no UpdatedAt sorts by its
                // CreatedAt instead of as the oldest.
                return new ObservableCollection<AiChatSession>(sessions.OrderByDescending(p => p.UpdatedAt));
            }
            catch
            {
                return new ObservableCollection<AiChatSession>();
            }
        }

        public void Save(IEnumerable<AiChatSession> sessions)
        {
            try
            {
                // Creates the AiChat folder on the first save and does nothing when it already
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(HistoryPath));
                var json = JsonConvert.SerializeObject(sessions, Formatting.Indented);
                File.WriteAllText(HistoryPath, json);
            }
            catch
            {
                // 历史记录属于增强体验，保存失败时不阻断当前聊天。
            }
        }

        private static void Normalize(IEnumerable<AiChatSession> sessions)
        {
            foreach (var session in sessions)
            {
                if (string.IsNullOrWhiteSpace(session.Id))
                    session.Id = Guid.NewGuid().ToString("N");

                // default(DateTime) is what a session saved without this field deserializes to;
                // these repairs stay in memory until the next Save.
                if (session.CreatedAt == default(DateTime))
                    session.CreatedAt = DateTime.Now;

                if (session.UpdatedAt == default(DateTime))
                    session.UpdatedAt = session.CreatedAt;

                if (session.Messages == null)
                    session.Messages = new ObservableCollection<AiChatMessage>();
            }
        }
    }
}
