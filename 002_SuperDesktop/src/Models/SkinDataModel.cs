/*
 * A skin entry whose JSON uses the one-letter keys n, k, w and c.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SuperDesktop.Models;

public class SkinDataModel
{
    [JsonProperty("n")]
    public string Name { get; set; }
    [JsonProperty("k")]
    public string Key { get; set; }
    [JsonProperty("w")]
    public string Wallpaper { get; set; }
    [JsonProperty("c")]
    public List<string> SkinCount { get; set; }
}
