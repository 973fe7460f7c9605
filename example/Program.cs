// Does the phone's part for the app: shows each screen as text and reads touches from the input.
// A number taps that list row, "geri" presses the page's Geri button, any other line is typed into
// the search bar and Ara is pressed.
using CommunityToolkit.Maui.Views;
using TidSozluk;
using TidSozluk.Phone;

var phone = new Phone
{
    ShowAlert = (page, alert) =>
    {
        Console.WriteLine($"[{alert.Title}] {alert.Message} ({alert.Cancel})");
        return Task.FromResult(false);
    }
};
phone.Start(MauiProgram.CreateMauiApp);
Show();
while (Console.ReadLine()?.Trim() is { } line)
{
    if (int.TryParse(line, out var number) && phone.Rows().ElementAtOrDefault(number - 1) is { } row)
        phone.Tap(row);
    else if (line == "geri")
        phone.Press("Geri");
    else if (phone.Find<Microsoft.Maui.Controls.SearchBar>() is not null)
        phone.Search(line);
    Show();
}

void Show()
{
    Console.WriteLine($"== {phone.Page.GetType().Name}");
    var rows = phone.Rows();
    for (var i = 0; i < rows.Count; i++)
        Console.WriteLine($"{i + 1}. {rows[i].Text}");
    if (phone.Find<MediaElement>() is { } video)
        Console.WriteLine($"source: {video.Source}\nstate: {video.CurrentState}\ncontrols: {(video.ShouldShowPlaybackControls ? "shown" : "hidden")}");
}
