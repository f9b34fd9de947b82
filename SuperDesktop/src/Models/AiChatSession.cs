/*
 * Bindable models for an AI chat: AiChatMessage raises change notifications only for Content, and
 * AiChatSession derives a display title and an update-time text from its own state. Both extend
 * ViewModelBase and use its Set and RaisePropertyChanged.
 */
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SuperDesktop.Models
{
    public sealed class AiChatMessage : ViewModelBase
    {
        private string content;

        public string Role { get; set; }

        public string Content
        {
            // A null backing value reads as an empty string, so bindings and string operations
            // never see null.
            get => content ?? string.Empty;
            set => Set(nameof(Content), ref content, value);
        }

        public string RelatedQuestion { get; set; }

        public bool IsWelcome { get; set; }
    }

    public sealed class AiChatSession : ViewModelBase
    {
        private string title;
        private DateTime updatedAt;

        public string Id { get; set; }

        public string Title
        {
            // The stored title shows only if it is not blank and at least one non-null message has
            // the role "user". Otherwise the localized new-conversation text is returned, so a
            // session holding only a welcome message still reads as new. Adding messages does not
            // raise a Title change by itself.
            get => (!string.IsNullOrWhiteSpace(title) && Messages != null && Messages.Any(message => message != null && message.Role == "user"))
                ? title
                : LanguageHelper.GetResourceValue("L_AiNewConversation");
            set => Set(nameof(Title), ref title, value);
        }

        public DateTime CreatedAt { get; set; }

        public DateTime UpdatedAt
        {
            get => updatedAt;
            set
            {
                Set(nameof(UpdatedAt), ref updatedAt, value);
                // UpdatedAtText is computed, so it must be raised here or bound views keep the old
                // text.
                RaisePropertyChanged(nameof(UpdatedAtText));
            }
        }

        /// <summary>
        /// Shows month-day and 24-hour time with no year, using the current culture.
        /// </summary>
        public string UpdatedAtText => UpdatedAt.ToString("MM-dd HH:mm");

        public ObservableCollection<AiChatMessage> Messages { get; set; } = new ObservableCollection<AiChatMessage>();
    }
}
