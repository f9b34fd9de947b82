/*
 * Extends the library's HotKey with a display name, a description and a list of combination keys.
 * A custom converter stores that list in JSON as a bare integer array and rebuilds the wrapper
 * objects on load.
 */
using GlobalHotKey;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SuperDesktop.Models
{
    /// <summary>
    /// 热键对象
    /// </summary>
    public class HotKeyItem:HotKey
    {
        /// <summary>
        /// 热键描述
        /// </summary>
        public string HotKeyDescription { get; set; }
        /// <summary>
        /// 热键名称
        /// </summary>
        public string HotKeyName { get; set; }

        [JsonConverter(typeof(CombinationKeyConverter))]
        public List<CombinationKeySaveModel> CombinationKey { get; set; }
    }
    /// <summary>
    /// 组合键序列化转换器
    /// </summary>
    public class CombinationKeyConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Matches only the exact List<CombinationKeySaveModel> type, which is the type of the
            // property it is attached to.
            return objectType == typeof(List<CombinationKeySaveModel>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var models = (List<CombinationKeySaveModel>)value;
            // Writes just the integers: two models with Key 3 and 7 become [3,7].
            var result = models.ConvertAll(model => model.Key);
            serializer.Serialize(writer, result);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var old_result = serializer.Deserialize<int[]>(reader);
            List<CombinationKeySaveModel> result = new List<CombinationKeySaveModel>();
            // A JSON null yields an empty list rather than null, so readers of CombinationKey need
            // no null check after loading.
            if (old_result == null )
            {
                return result;
            }
            foreach (var item in old_result)
            {
                result.Add(new CombinationKeySaveModel
                {
                    Key = item
                });
            }
            return result;
        }
    }

    public class CombinationKeySaveModel
    {
        public int Key { get; set; }
    }
}
