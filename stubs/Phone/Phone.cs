// Stand-in for the phone that runs the app, shared by example/ and tests/: no MAUI platform exists here.
// It gives the app a main thread, attaches plain handlers to the window, the shell and its pages, creates
// the window through the app as the platform does, and hands every alert the app shows to the host.
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

namespace TidSozluk.Phone;

public class Phone : SynchronizationContext, IDispatcherProvider, IDispatcher, IServiceProvider, IKeyedServiceProvider
{
    readonly BlockingCollection<Action> queue = new();
    IServiceProvider services = null!;
    int operations;

    public required Func<Page, AlertArguments, Task<bool>> ShowAlert { get; init; }

    /// <summary>Starts the app: its window is created and shown as on the phone.</summary>
    public void Start(Func<MauiApp> createMauiApp) => Do(() =>
    {
        DispatcherProvider.SetCurrent(this);
        services = createMauiApp().Services;
        var context = new MauiContext(this);
        var window = (Window)services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(context));
        Attach(new WindowStandIn(), window, context);
        var shell = (Shell)window.Page!;
        var pages = shell.Items.SelectMany(item => item.Items).SelectMany(section => section.Items);
        foreach (var page in pages.Select(content => (Page)content.Content).Prepend<Page>(shell))
        {
            Attach(new ViewStandIn(), page, context);
            // The phone scrolls at once, so a requested scroll is finished when it is asked for.
            foreach (var scrollView in page.GetVisualTreeDescendants().OfType<ScrollView>())
                scrollView.ScrollToRequested += (_, _) => scrollView.SendScrollFinished();
        }
        // A platform loads the shown page once it is attached to its handlers, so an alert that the page
        // raises while loading reaches the window: the page is attached again now that they exist.
        var shown = (ShellContent)shell.CurrentPage.Parent;
        var current = shown.Content;
        shown.Content = null;
        shown.Content = current;
        ((IWindow)window).Created();
    });

    public Page Page => Shell.Current.CurrentPage;

    public T? Find<T>(Func<T, bool>? match = null) where T : IVisualTreeElement =>
        Page.GetVisualTreeDescendants().OfType<T>().FirstOrDefault(element => match?.Invoke(element) ?? true);

    /// <summary>The shown list's rows as the platform renders them: its own cell template, bound to each item.</summary>
    public List<TextCell> Rows() => Find<ListView>() is { } list
        ? list.ItemsSource?.Cast<object>().Select(item =>
        {
            var cell = (TextCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            return cell;
        }).ToList() ?? []
        : [];

    public void Tap(TextCell row) => Do(() => row.Command.Execute(row.CommandParameter));

    public void Press(string text) => Do(() => Find<Button>(button => button.Text == text)?.SendClicked());

    public void Search(string text) => Do(() =>
    {
        Find<SearchBar>()!.Text = text;
        Find<Button>(button => button.Text == "Ara")!.SendClicked();
    });

    static void Attach(IElementHandler handler, IElement element, IMauiContext context)
    {
        handler.SetMauiContext(context);
        handler.SetVirtualView(element);
    }

    /// <summary>Runs a touch on the app's main thread and returns once the app has finished with it.</summary>
    public void Do(Action touch)
    {
        var host = Current;
        SetSynchronizationContext(this);
        try
        {
            touch();
            while (operations > 0 || queue.Count > 0)
            {
                if (!queue.TryTake(out var work, TimeSpan.FromSeconds(10)))
                    throw new TimeoutException("The app did not finish.");
                work();
            }
        }
        finally
        {
            SetSynchronizationContext(host);
        }
    }

    public override void Post(SendOrPostCallback callback, object? state) => queue.Add(() => callback(state));
    public override void OperationStarted() => Interlocked.Increment(ref operations);
    public override void OperationCompleted()
    {
        Interlocked.Decrement(ref operations);
        queue.Add(() => { });
    }

    IDispatcher IDispatcherProvider.GetForCurrentThread() => this;
    bool IDispatcher.IsDispatchRequired => false;
    bool IDispatcher.Dispatch(Action action)
    {
        action();
        return true;
    }
    bool IDispatcher.DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Post(_ => action(), null));
        return true;
    }
    IDispatcherTimer IDispatcher.CreateTimer() => throw new NotSupportedException();

    // The app's services, with the alert hand-over that MAUI looks up in the window's services.
    object? IServiceProvider.GetService(Type serviceType) => services.GetService(serviceType);
    object? IKeyedServiceProvider.GetKeyedService(Type serviceType, object? serviceKey) =>
        serviceKey is "Microsoft.Maui.Controls.DisplayAlert" ? ShowAlert : null;
    object IKeyedServiceProvider.GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        ((IKeyedServiceProvider)this).GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException();

    class WindowStandIn() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow>())
    {
        protected override object CreatePlatformElement() => new();
    }

    class ViewStandIn() : ViewHandler<IView, object>(new PropertyMapper<IView>())
    {
        protected override object CreatePlatformView() => new();
    }
}
