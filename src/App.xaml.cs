namespace TidSozluk;

public partial class App : Application
{
    /// <summary>
    /// The dictionary server's address comes from the setting TIDSOZLUK_SERVER; the pages call it
    /// with relative paths.
    /// </summary>
    public static HttpClient HttpClient { get; } = new()
    {
        BaseAddress = Environment.GetEnvironmentVariable("TIDSOZLUK_SERVER") is { } server ? new Uri(server) : null
    };

    public App()
    {
        InitializeComponent();
        HlsEndpoint.Start();
    }

    protected override Window CreateWindow(IActivationState? activationState) => new(new AppShell());
}
