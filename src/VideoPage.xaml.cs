/*
 * Plays one video passed in through Shell navigation. The "videoUrl" query parameter fills
 * VideoUrl. On each navigation to the page, that URL is escaped, appended to HlsEndpoint.Prefix,
 * set as the source and played from the start. Leaving the page pauses playback and clears the
 * source. Playback controls are hidden while playing and shown when paused or stopped.
 */
using System;
using Microsoft.Maui.Controls;

namespace TidSozluk
{
    [QueryProperty(nameof(VideoUrl), "videoUrl")]
    public partial class VideoPage : ContentPage
    {
        public VideoPage()
        {
            InitializeComponent();
        }

        private void VideoPage_OnLoaded(object sender, EventArgs e)
        {
            
        }

        private void VideoPage_OnUnloaded(object sender, EventArgs e)
        {
            
        }

        private void BackBtn_OnClicked(object sender, EventArgs e)
        {
            // The "///" prefix makes this an absolute Shell route rather than a push onto the
            // current stack.
            Shell.Current.GoToAsync("///VideoListPage");
        }

        private void MediaElement_OnStateChanged(object sender, CommunityToolkit.Maui.Core.Primitives.MediaStateChangedEventArgs e)
        {
            if (e.NewState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
            {
                MediaElement.ShouldShowPlaybackControls = false;
            }

            if (e.NewState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Paused ||
                e.NewState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Stopped)
            {
                MediaElement.ShouldShowPlaybackControls = true;
            }
        }

        private void VideoPage_OnNavigatedFrom(object sender, NavigatedFromEventArgs e)
        {
            if (MediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
            {
                MediaElement.Pause();
            }
            // Clearing the source here ensures the next visit loads only the newly passed URL.
            MediaElement.Source = null;
        }

        public string VideoUrl { get; set; }

        private void VideoPage_OnNavigatedTo(object sender, NavigatedToEventArgs e)
        {
            // EscapeDataString encodes the whole URL as one component after the prefix, so "a b/c"
            // becomes "a%20b%2Fc".
            var localUrl = $"{HlsEndpoint.Prefix}{Uri.EscapeDataString(VideoUrl)}";
            MediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromUri(localUrl);
            MediaElement.SeekTo(TimeSpan.Zero);
            MediaElement.Play();
        }
    }
}
