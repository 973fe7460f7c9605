using System.Net;
using System.Text;

namespace TidSozluk;

/// <summary>
/// The local HLS endpoint that VideoPage plays from: /hls/{escaped video URL} fetches that URL through
/// App.HttpClient and answers with it. A playlist's URI lines are pointed back at this endpoint, so its
/// segments come through here as well.
/// </summary>
public static class HlsEndpoint
{
    public const string Prefix = "http://127.0.0.1:12345/hls/";

    public static void Start()
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(Prefix);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                _ = Serve(await listener.GetContextAsync());
            }
        });
    }

    static async Task Serve(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            // The raw path keeps the escaped URL, %2F included, as the one segment after /hls/.
            var url = Uri.UnescapeDataString(context.Request.RawUrl!["/hls/".Length..]);
            using var answer = await App.HttpClient.GetAsync(url);
            var body = await answer.Content.ReadAsByteArrayAsync();
            if (body.AsSpan().StartsWith("#EXTM3U"u8))
            {
                var lines = Encoding.UTF8.GetString(body).Split('\n').Select(line =>
                    line.Trim() is { Length: > 0 } uri && !uri.StartsWith('#')
                        ? Prefix + Uri.EscapeDataString(new Uri(new Uri(url), uri).AbsoluteUri)
                        : line);
                body = Encoding.UTF8.GetBytes(string.Join('\n', lines));
            }
            response.StatusCode = (int)answer.StatusCode;
            response.ContentType = answer.Content.Headers.ContentType?.ToString();
            await response.OutputStream.WriteAsync(body);
        }
        catch (Exception)
        {
            response.StatusCode = (int)HttpStatusCode.BadGateway;
        }
        response.Close();
    }
}
