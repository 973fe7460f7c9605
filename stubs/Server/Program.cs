// Stand-in for the dictionary server that the app calls (Home/...). Its answers are computed from
// data.json, and it serves the HLS videos that the answers name from Media/.
using System.Globalization;
using Microsoft.AspNetCore.StaticFiles;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args, ContentRootPath = AppContext.BaseDirectory, WebRootPath = "Media"
});
// The app reads the JSON keys case-sensitively, as PascalCase.
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var data = System.Text.Json.JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
var turkish = CultureInfo.GetCultureInfo("tr-TR").CompareInfo;

IEnumerable<object> Words(HttpRequest request, Func<Entry, bool> match) =>
    data.Words.Where(match).Select(entry => new
    {
        entry.Word,
        entry.CategoryName,
        VideoURLs = entry.Videos.Select(video => $"{request.Scheme}://{request.Host}/Media/{video}.m3u8")
    });

app.MapGet("/Home/GetAllCategory", () => data.Categories);
app.MapGet("/Home/GetWordsWithKey", (string? word, HttpRequest request) =>
    Words(request, entry => turkish.IndexOf(entry.Word, word ?? "", CompareOptions.IgnoreCase) >= 0));
app.MapGet("/Home/GetCategoryWords", (string? category, HttpRequest request) =>
    Words(request, entry => entry.CategoryName == category));
app.UseStaticFiles(new StaticFileOptions
{
    RequestPath = "/Media",
    ContentTypeProvider = new FileExtensionContentTypeProvider { Mappings = { [".m3u8"] = "application/vnd.apple.mpegurl" } }
});
app.Run();

record Category(int Id, string CategoryName, bool State);
record Entry(string Word, string CategoryName, string[] Videos);
record Data(Category[] Categories, Entry[] Words);
