/*
 * Builds the MAUI app with App as its application and the toolkit's media element registered.
 */
using CommunityToolkit.Maui;

namespace TidSozluk;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkitMediaElement();

        return builder.Build();
    }
}
