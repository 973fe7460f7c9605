using System.Diagnostics;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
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
        Environment.SetEnvironmentVariable("TIDSOZLUK_SERVER", Server);
        StartServer();
        Phone = new() { ShowAlert = (_, alert) => { Alerts.Add(alert.Message); return Task.FromResult(false); } };
        Phone.Start(MauiProgram.CreateMauiApp);
    }

    public void StartServer()
    {
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs")))
            root = Path.GetDirectoryName(root)!;
        server = Process.Start("dotnet", $"run --no-build --project {Path.Combine(root, "stubs", "Server")} -- --urls {Server}");
        using var client = new HttpClient();
        for (var tries = 0; !client.GetAsync($"{Server}/Home/GetAllCategory").ContinueWith(answer => answer.IsCompletedSuccessfully).Result; tries++)
        {
            Assert.True(tries < 100, "the server stand-in did not start");
            Thread.Sleep(200);
        }
    }

    public void StopServer()
    {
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
}
