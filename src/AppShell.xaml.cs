/*
 * The app's shell, built from its XAML markup by InitializeComponent.
 */
namespace TidSozluk;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
