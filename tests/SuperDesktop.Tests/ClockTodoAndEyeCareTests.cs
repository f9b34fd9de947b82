using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using Xunit;

namespace SuperDesktop.Tests
{
    public class LunisolarTimeHelperTests
    {
        [Fact]
        public void ClockShowsTheLunarDateIncludingALeapMonth()
        {
            Assert.Equal("甲辰年 正月初一", LunisolarTimeHelper.GetChineseLunisolarTime(new DateTime(2024, 2, 10)));
            Assert.Equal("癸卯年 闰二月初一", LunisolarTimeHelper.GetChineseLunisolarTime(new DateTime(2023, 3, 22)));
            Assert.Equal("癸卯年 三月初一", LunisolarTimeHelper.GetChineseLunisolarTime(new DateTime(2023, 4, 20)));
        }
    }

    public class AtomicConfigWriterTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sdcfg-" + Guid.NewGuid().ToString("N"));
        private string ConfigPath => Path.Combine(dir, "config.json");

        public AtomicConfigWriterTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        private class TodoConfig
        {
            public List<TodoItem> TodoItems { get; set; }
        }

        private static TodoConfig Read(string json) => JsonConvert.DeserializeObject<TodoConfig>(json);

        [Fact]
        public void TodoItemsAreSavedAndReloaded()
        {
            var writer = new AtomicConfigWriter(ConfigPath, Encoding.UTF8);
            Assert.Null(writer.Load(Read, out var isNew));
            Assert.True(isNew);

            var items = new List<TodoItem> { new TodoItem { Date = new DateTime(2026, 12, 24), Todo = "buy milk", Completed = true, IsEditing = true } };
            Assert.True(writer.SaveAsync(JsonConvert.SerializeObject(new TodoConfig { TodoItems = items })).Result);
            writer.FlushPendingWrites();

            var loaded = new AtomicConfigWriter(ConfigPath, Encoding.UTF8).Load(Read, out isNew);
            Assert.False(isNew);
            var item = Assert.Single(loaded.TodoItems);
            Assert.Equal(("buy milk", true, false), (item.Todo, item.Completed, item.IsEditing));
        }

        [Fact]
        public void CorruptConfigFallsBackToTheBackupAndIsRepaired()
        {
            File.WriteAllText(ConfigPath, "{ broken");
            File.WriteAllText(ConfigPath + ".bak", "{\"TodoItems\":[{\"Todo\":\"from backup\"}]}");
            var writer = new AtomicConfigWriter(ConfigPath, Encoding.UTF8);

            var loaded = writer.Load(Read, out var isNew);
            writer.FlushPendingWrites();

            Assert.False(isNew);
            Assert.Equal("from backup", loaded.TodoItems[0].Todo);
            Assert.Equal("from backup", Read(File.ReadAllText(ConfigPath)).TodoItems[0].Todo);
            Assert.True(File.Exists(ConfigPath + ".bak"));
        }

        [Fact]
        public void CorruptConfigWithoutBackupBlocksSaving()
        {
            File.WriteAllText(ConfigPath, "not json");
            var writer = new AtomicConfigWriter(ConfigPath, Encoding.UTF8);

            Assert.Null(writer.Load(Read, out var isNew));
            Assert.False(isNew);
            Assert.False(writer.SaveAsync("{}").Result);
            Assert.Equal("not json", File.ReadAllText(ConfigPath));
        }
    }

    public class EyeCareConfigTests
    {
        [Fact]
        public void NormalizeClampsStrengthAndResetsInvalidTimesToTheirDefaults()
        {
            var config = new EyeCareConfig { Strength = 9, StartMinute = 24 * 60, EndMinute = -1 };
            config.Normalize();
            Assert.Equal((5, 1080, 360), (config.Strength, config.StartMinute, config.EndMinute));

            config = new EyeCareConfig { Strength = 0, StartMinute = 30, EndMinute = 1439 };
            config.Normalize();
            Assert.Equal((1, 30, 1439), (config.Strength, config.StartMinute, config.EndMinute));
        }
    }
}
