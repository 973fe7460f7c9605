/*
 * Loads word categories from a web API when the page loads, gives each one a tap command, and lets
 * the user search by a typed word or a tapped category. Both searches fetch a JSON list of video
 * results through the shared App.HttpClient and, if it is not empty, broadcast it with
 * WeakReferenceMessenger instead of showing it on this page. A request exception shows a "server
 * not responding" alert. Malformed JSON returns null and shows a separate error alert. Navigation
 * events toggle a spinner and the scroll view.
 */
using System.Text.Json;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace TidSozluk;

public partial class MainPage 
{
    public MainPage()
    {
        InitializeComponent();
    }

    private void MainPage_OnLoaded(object sender, EventArgs e)
    {
        ShowCategories();
    }

    void ShowCategories()
    {
        List<Category>? categories;

        try
        {
            // Any exception from the blocking request, including the one GetStringAsync throws for
            // a non-success status, is caught below. A null result means only that the body was
            // not valid JSON.
            categories = GetCategories();
        }
        catch (Exception ex)
        {
            DisplayAlert("Hata", "Sunucu geçici olarak cevap vermiyor.", "Anladım");
            return;
        }

        if (categories is null)
        {
            DisplayAlert("Hata", "Kategoriler listelenirken bir hata oluştu.", "Anladım");

            return;
        }

        foreach (var category in categories)
        {
            // The string the command receives goes straight to the category search, so the binding
            // must pass the category name.
            category.TappedCommand = new Command<string>(async (categoryName) =>
            {
                await SearchByCategoryName(categoryName);
            });
        }


        if (categories.Count > 0)
        {
            // Clearing ItemsSource before assigning makes the list control rebind to the freshly
            // fetched list.
            Categories.ItemsSource = null;
            Categories.ItemsSource = categories;
        }
        else
        {
            DisplayAlert("", "Kategori bulunamadı.", "Tamam");
        }
    }

    List<Category>? GetCategories()
    {
        // .Result blocks until the response arrives. The relative path resolves only if
        // App.HttpClient has a BaseAddress.
        var responseString = App.HttpClient.GetStringAsync($"Home/GetAllCategory").Result;

        try
        {
            return JsonSerializer.Deserialize<List<Category>>(responseString);
        }
        catch (JsonException e)
        {
            return null;
        }
    }

    async Task SearchByCategoryName(string categoryName)
    {
        List<VideoSearchResult>? videoSearchResults;

        try
        {
            videoSearchResults = await GetVideoUrlsByCategoryName(categoryName);
        }
        catch (Exception e)
        {
            await DisplayAlert("Hata", "Sunucu geçici olarak cevap vermiyor.", "Anladım");

            return;
        }

        if (videoSearchResults is null)
        {
            await DisplayAlert("Hata", "Sonuçları döndürürken bir hata oluştu.", "Anladım");

            return;
        }

        if (videoSearchResults.Count > 0)
        {
            // Results are only broadcast here. This page displays nothing itself for a non-empty
            // result.
            WeakReferenceMessenger.Default.Send(new VideoSearchResultsMessage(videoSearchResults));
        }
        else
        {
            await DisplayAlert("", "Sonuç bulunamadı.", "Tamam");
        }
    }


    private async void SearchBtn_OnClicked(object sender, EventArgs e)
    {
        // Null or one-character text falls through to the warning: "a" warns, "ab" searches.
        if (SearchBar.Text is not null && SearchBar.Text.Length >= 2)
        {
            await SearchByWord(SearchBar.Text);

            return;
        }

        await DisplayAlert("Uyarı", "En az 2 harf kullanarak arama yapabilirsiniz.", "Anladım");
    }

    async Task SearchByWord(string word)
    {
        List<VideoSearchResult>? videoSearchResults;

        try
        {
            videoSearchResults = await GetVideoUrlsByWord(word);
        }
        catch (Exception e)
        {
            await DisplayAlert("Hata", "Sunucu geçici olarak cevap vermiyor.", "Anladım");

            return;
        }

        if (videoSearchResults is null)
        {
            await DisplayAlert("Hata", "Arama sonuçlarını döndürürken bir hata oluştu.", "Anladım");

            return;
        }

        if (videoSearchResults.Count > 0)
        {
            WeakReferenceMessenger.Default.Send(new VideoSearchResultsMessage(videoSearchResults));
        }
        else
        {
            await DisplayAlert("", "Sonuç bulunamadı.", "Tamam");
        }
    }


    async Task<List<VideoSearchResult>?> GetVideoUrlsByWord(string word)
    {
        // Escaping keeps spaces, '&' and non-ASCII letters intact in the query string. A null word
        // is sent as an empty value.
        using var response = await App.HttpClient.GetAsync($"Home/GetWordsWithKey?word={Uri.EscapeDataString(word ?? "")}");
        // A non-success status throws HttpRequestException, which the caller reports as the server
        // being unavailable.
        response.EnsureSuccessStatusCode();

        var stream = await response.Content.ReadAsStreamAsync();
        try
        {
            return await JsonSerializer.DeserializeAsync<List<VideoSearchResult>>(stream);
        }
        catch (JsonException e)
        {
            return null;
        }
    }

    async Task<List<VideoSearchResult>?> GetVideoUrlsByCategoryName(string categoryName)
    {
        // Uses the same request and parse steps as the word search, but against the category
        // endpoint.
        using var response = await App.HttpClient.GetAsync($"Home/GetCategoryWords?category={Uri.EscapeDataString(categoryName ?? "")}");
        response.EnsureSuccessStatusCode();

        var stream = await response.Content.ReadAsStreamAsync();
        try
        {
            return await JsonSerializer.DeserializeAsync<List<VideoSearchResult>>(stream);
        }
        catch (JsonException e)
        {
            return null;
        }
    }

    private void MainPage_OnNavigatedFrom(object sender, NavigatedFromEventArgs e)
    {
        // Leaving the page shows the spinner and hides the content. OnNavigatedTo reverses this on
        // return.
        ActivityIndicator.IsRunning = true;
        ScrollView.IsVisible = false;
    }

    private void MainPage_OnNavigatedTo(object sender, NavigatedToEventArgs e)
    {
        ActivityIndicator.IsRunning = false;
        ScrollView.IsVisible = true;
    }

    /// <summary>
    /// Holds one element of the GetAllCategory JSON. Default System.Text.Json matching is
    /// case-sensitive, so payload keys must match these names exactly. TappedCommand is set after
    /// deserialization.
    /// </summary>
    private class Category
    {
        public int Id { get; set; }
        public string CategoryName { get; set; }
        public bool State { get; set; }
        public ICommand TappedCommand { get; set; }
    }
}
