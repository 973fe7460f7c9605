/*
 * One search hit, holding a word, its category and its video URLs, deserialized from these JSON
 * keys.
 */
using System.Text.Json.Serialization;

namespace TidSozluk;

public class VideoSearchResult
{
    [JsonPropertyName("VideoURLs")]
    public List<string> VideoUrls { get; set; }
    
    [JsonPropertyName("Word")]
    public string Word { get; set; }
    
    [JsonPropertyName("CategoryName")]
    public string CategoryName { get; set; }
}
