using System.Diagnostics;
using System.Net;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using TidSozluk.Phone;
using Xunit;

namespace TidSozluk.Tests;

/// <summary>The app started once on the phone stand-in, against the server stand-in.</summary>
public sealed class Started : IDisposable
{
    const string Server = "http://127.0.0.1:5081";
    Process server = null!;

    public List<string> Alerts { get; } = [];
    public Phone.Phone Phone { get; }

    public Started()
    {
        // Set before the app starts, because App.HttpClient reads TIDSOZLUK_SERVER only once, when
        // the App class is initialized.
        Environment.SetEnvironmentVariable("TIDSOZLUK_SERVER", Server);
        StartServer();
        // Every alert's message is recorded for the tests to check, and the alert is answered with
        // false.
        Phone = new() { ShowAlert = (_, alert) => { Alerts.Add(alert.Message); return Task.FromResult(false); } };
        Phone.Start(MauiProgram.CreateMauiApp);
    }

    public void StartServer()
    {
        var root = AppContext.BaseDirectory;
        // Walks up from the test output folder to the first folder that contains stubs.
        while (!Directory.Exists(Path.Combine(root, "stubs")))
            root = Path.GetDirectoryName(root)!;
        server = Process.Start("dotnet", $"run --no-build --project \"{Path.Combine(root, "stubs", "Server")}\" -- --urls {Server}");
        using var client = new HttpClient();
        // ContinueWith turns a refused connection into false instead of an exception, and an
        // answer with any status counts as started; at most 100 tries 200 ms apart allow about 20
        // seconds.
        for (var tries = 0; !client.GetAsync($"{Server}/Home/GetAllCategory").ContinueWith(answer => answer.IsCompletedSuccessfully).Result; tries++)
        {
            Assert.True(tries < 100, "the server stand-in did not start");
            Thread.Sleep(200);
        }
    }

    public void StopServer()
    {
        // true kills the whole process tree, since dotnet run starts the server as a child
        // process.
        server.Kill(true);
        server.WaitForExit();
    }

    public void Dispose() => StopServer();
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<Started>;

[Collection("app")]
public class AppTests
{
    readonly Started app;
    readonly Phone.Phone phone;

    public AppTests(Started app)
    {
        this.app = app;
        phone = app.Phone;
        // Two presses back out from the video page to the list and from the list to the main page;
        // a press where no Geri button exists does nothing.
        phone.Press("Geri");
        phone.Press("Geri");
        app.Alerts.Clear();
    }

    List<string?> Rows() => phone.Rows().Select(row => row.Text).ToList();

    [Fact]
    public void Start_lists_the_categories()
    {
        Assert.IsType<MainPage>(phone.Page);
        Assert.Equal(["Selamlaşma", "Aile", "Renkler"], Rows());
    }

    [Fact]
    public void Word_search_lists_a_row_for_each_video()
    {
        phone.Search("merhaba");
        Assert.IsType<VideoListPage>(phone.Page);
        // Merhaba has two videos, so the search gives two rows with the same text, each carrying
        // its own video URL as the command parameter.
        Assert.Equal(["Merhaba", "Merhaba"], Rows());
        Assert.Equal(["http://127.0.0.1:5081/Media/merhaba-1.m3u8", "http://127.0.0.1:5081/Media/merhaba-2.m3u8"],
            phone.Rows().Select(row => row.CommandParameter));
    }

    [Fact]
    public void Category_tap_lists_the_words_of_that_category()
    {
        // The second category row is Aile; Anne appears twice because it has two videos.
        phone.Tap(phone.Rows()[1]);
        Assert.Equal(["Anne", "Anne", "Baba", "Kardeş"], Rows());
    }

    [Fact]
    public void Main_page_spinner_runs_while_the_list_is_on_top_and_Geri_returns_to_it()
    {
        // Found on the main page before the search, so the same spinner can be checked after the
        // page changes.
        var spinner = phone.Find<ActivityIndicator>()!;
        phone.Search("anne");
        Assert.True(spinner.IsRunning);
        phone.Press("Geri");
        Assert.IsType<MainPage>(phone.Page);
        Assert.False(spinner.IsRunning);
    }

    [Fact]
    public void Row_tap_plays_the_video_through_the_local_endpoint_and_Geri_pauses_it_and_keeps_the_list()
    {
        phone.Search("anne");
        var rows = Rows();
        // The second row is Anne's second video; its URL reaches the player escaped into one path
        // segment of the local endpoint.
        phone.Tap(phone.Rows()[1]);
        var video = phone.Find<MediaElement>()!;
        Assert.Equal("http://127.0.0.1:12345/hls/http%3A%2F%2F127.0.0.1%3A5081%2FMedia%2Fanne-2.m3u8", video.Source?.ToString());
        Assert.Equal(MediaElementState.Playing, video.CurrentState);
        Assert.False(video.ShouldShowPlaybackControls);

        phone.Press("Geri");
        Assert.IsType<VideoListPage>(phone.Page);
        Assert.Equal(rows, Rows());
        Assert.Equal(MediaElementState.Paused, video.CurrentState);
        Assert.True(video.ShouldShowPlaybackControls);
        // Going back also clears the player's source.
        Assert.Null(video.Source);
    }

    [Fact]
    public void Row_tap_hands_a_video_url_with_its_own_query_to_the_video_page_whole()
    {
        const string url = "http://127.0.0.1:5081/Media/mavi.m3u8?a=1&b=%2F";
        // Sends search results straight to the app without the server; Do runs the send on the
        // app's main thread and waits for the work it starts.
        phone.Do(() => WeakReferenceMessenger.Default.Send(new VideoSearchResultsMessage([new() { Word = "Mavi", VideoUrls = [url] }])));
        phone.Tap(phone.Rows()[0]);
        Assert.Equal("http://127.0.0.1:12345/hls/" + Uri.EscapeDataString(url), phone.Find<MediaElement>()!.Source?.ToString());
    }

    [Fact]
    public void Local_endpoint_serves_the_playlist_with_its_segments_pointed_back_at_it()
    {
        phone.Search("baba");
        phone.Tap(phone.Rows()[0]);
        using var client = new HttpClient();
        // The playlist is fetched through the local endpoint; its one URI line must point back at
        // the endpoint and give the same bytes as the server.
        var playlist = client.GetStringAsync(phone.Find<MediaElement>()!.Source!.ToString()).Result;
        var segment = playlist.Split('\n').Single(line => line.Length > 0 && !line.StartsWith('#'));
        Assert.Equal("http://127.0.0.1:12345/hls/http%3A%2F%2F127.0.0.1%3A5081%2FMedia%2Fbaba.ts", segment);
        Assert.Equal(client.GetByteArrayAsync("http://127.0.0.1:5081/Media/baba.ts").Result, client.GetByteArrayAsync(segment).Result);
    }

    [Fact]
    public void Local_endpoint_answers_a_url_it_cannot_fetch_with_an_error_and_keeps_serving()
    {
        using var client = new HttpClient();
        // Nothing listens on port 1, so the fetch fails and gives 502; the second request shows
        // the endpoint still answers afterwards.
        Assert.Equal(HttpStatusCode.BadGateway, client.GetAsync("http://127.0.0.1:12345/hls/http%3A%2F%2F127.0.0.1%3A1%2Fx.m3u8").Result.StatusCode);
        Assert.True(client.GetAsync("http://127.0.0.1:12345/hls/http%3A%2F%2F127.0.0.1%3A5081%2FMedia%2Fmavi.ts").Result.IsSuccessStatusCode);
    }

    /// <summary>
    /// One letter is below the two-letter minimum, and xyz matches no word; either way the main
    /// page stays shown.
    /// </summary>
    [Theory]
    [InlineData("m", "En az 2 harf kullanarak arama yapabilirsiniz.")]
    [InlineData("xyz", "Sonuç bulunamadı.")]
    public void Search_that_lists_nothing_alerts(string word, string alert)
    {
        phone.Search(word);
        Assert.IsType<MainPage>(phone.Page);
        Assert.Equal([alert], app.Alerts);
    }

    [Fact]
    public void Search_with_the_server_stopped_alerts()
    {
        // The shared server is restarted in finally, because the tests that follow use it.
        app.StopServer();
        try
        {
            phone.Search("merhaba");
            Assert.Equal(["Sunucu geçici olarak cevap vermiyor."], app.Alerts);
        }
        finally
        {
            app.StartServer();
        }
    }

    [Fact]
    public void Search_of_words_with_a_space_between_them_finds_that_entry()
    {
        // The server matches with Turkish case rules, and the space is kept in the query.
        phone.Search("İyi akşamlar");
        Assert.Equal(["İyi akşamlar"], Rows());
    }
}
