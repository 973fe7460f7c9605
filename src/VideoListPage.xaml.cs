/*
 * Receives video search results by message, stores them and navigates to this page, which then
 * turns them into a tapped-to-play list. Receive stores the results and sets RefreshVideoList; the
 * navigated-to handler rebuilds the list and clears the flag; the appearing handler scrolls to the
 * top only while that flag is still set.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Graphics;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TidSozluk;

public partial class VideoListPage : IRecipient<VideoSearchResultsMessage>
{
    private bool RefreshVideoList { get; set; }

    public VideoListPage()
    {
        InitializeComponent();
        // Registers this page as a recipient of VideoSearchResultsMessage; the messenger holds the
        // page only weakly.
        WeakReferenceMessenger.Default.Register(this);
    }
    
    private List<VideoSearchResult> VideoSearchResults { get; set; }

    public void Receive(VideoSearchResultsMessage videoSearchResultsMessage)
    {
        VideoSearchResults = videoSearchResultsMessage.Value;
        RefreshVideoList = true;

        // The returned task is not awaited, so Receive returns before navigation finishes.
        Shell.Current.GoToAsync("///VideoListPage");
    }

    private List<Video> VideoList { get; set; } = new();
    
    private class Video
    {
        public ImageSource Image { get; set; }
        public string Word { get; set; }
        public string Url { get; set; }
        public ICommand TappedCommand { get; set; }
    }

    private void BackBtn_OnClicked(object sender, EventArgs e)
    {
        Shell.Current.GoToAsync("///MainPage");
    }

    private void VideoListPage_OnNavigatedTo(object sender, NavigatedToEventArgs e)
    {
        if (RefreshVideoList)
        {
            VideoList.Clear();
            // Each URL becomes its own row sharing its result's word. For example, two results
            // with two and one URLs give three rows.
            foreach (var videoSearchResult in VideoSearchResults)
            {
                foreach (var videoUrl in videoSearchResult.VideoUrls)
                {
                    VideoList.Add(new Video
                    {
                        Image = ImageSource.FromFile("Images/videothumb.jpg"),
                        Word = videoSearchResult.Word,
                        Url = videoUrl,
                        TappedCommand = new Command<string>(async (url) =>
                        {
                            await OpenVideo(url);
                        })
                    });
                }
            }
        
            // A plain List raises no change events, so the source is cleared and set again to make
            // the view reread the rebuilt list.
            SearchResults.ItemsSource = null;
            SearchResults.ItemsSource = VideoList;
            RefreshVideoList = false;
        }
    }

    private static async Task OpenVideo(string url)
    {
        // Shell unescapes a query value twice on its way to the QueryProperty, so the URL is escaped
        // twice to reach VideoPage whole, its own query, '&' and '%' included.
        await Shell.Current.GoToAsync($"///VideoPage?videoUrl={Uri.EscapeDataString(Uri.EscapeDataString(url))}");
    }

    private async void VideoListPage_OnAppearing(object? sender, EventArgs e)
    {
        // Once the navigated-to handler has cleared the flag, later appearances keep the current
        // scroll position.
        if (RefreshVideoList)
        {
            await ScrollView.ScrollToAsync(0,0, true);
        }
    }
}
