// Stand-in for CommunityToolkit.Maui's MediaElement, which NuGet does not serve here: the members that
// VideoPage uses. A plain player that plays nothing: Play and Pause only change CurrentState.
using CommunityToolkit.Maui.Core.Primitives;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Returns the builder unchanged in this stub, whereas the toolkit's own method registers
        /// the media element's handler with the builder.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
    public enum MediaElementState { None, Opening, Buffering, Playing, Paused, Stopped, Failed }

    public class MediaStateChangedEventArgs(MediaElementState previousState, MediaElementState newState) : EventArgs
    {
        public MediaElementState PreviousState { get; } = previousState;
        public MediaElementState NewState { get; } = newState;
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class MediaSource
    {
        public Uri? Uri { get; private init; }

        public static MediaSource FromUri(string uri) => new() { Uri = new Uri(uri) };

        public override string ToString() => Uri?.ToString() ?? "";
    }

    public class MediaElement : View
    {
        public bool ShouldAutoPlay { get; set; }
        public bool ShouldShowPlaybackControls { get; set; }
        public MediaSource? Source { get; set; }
        public MediaElementState CurrentState { get; private set; }
        public event EventHandler<MediaStateChangedEventArgs>? StateChanged;

        public void Play() => ChangeState(MediaElementState.Playing);
        public void Pause() => ChangeState(MediaElementState.Paused);
        /// <summary>
        /// Does nothing and completes at once in this stub, unlike the toolkit's player, which
        /// moves playback to the given position.
        /// </summary>
        public Task SeekTo(TimeSpan position) => Task.CompletedTask;

        void ChangeState(MediaElementState newState)
        {
            var previousState = CurrentState;
            CurrentState = newState;
            StateChanged?.Invoke(this, new MediaStateChangedEventArgs(previousState, newState));
        }
    }
}
