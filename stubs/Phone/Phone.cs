// Stand-in for the Android phone that runs Obtevan Driver (no phone or emulator is on these
// machines). It starts the app as Android does (MainApplication, then MainActivity), gives it the
// device services of Essentials.cs, runs its one UI thread, and is its screen and touch in the
// terminal: alerts, popups and the page in front are printed; buttons are tapped, entries typed,
// pickers picked as each command line says.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Android.Runtime;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Maps.Handlers;
using Microsoft.Maui.Platform;
using MapView = Microsoft.Maui.Controls.Maps.Map;

namespace Obtevan.Phone;

public class Phone : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread ui;
    readonly PhoneGeolocation gps = new();
    readonly string appData, raw;
    IMauiContext context;
    Shell shell;
    Page front;

    public Phone(string appData, string raw)
    {
        this.appData = appData;
        this.raw = raw;
        ui = new Thread(Loop) { Name = "UI", IsBackground = true };
    }

    /// <summary>Turns the phone on and starts the app.</summary>
    public void Start()
    {
        TurnOn();
        Invoke(Launch);
    }

    /// <summary>The device services and the UI thread, set before any class of the app is touched.</summary>
    public void TurnOn()
    {
        Directory.CreateDirectory(appData);
        Install(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(appData, raw));
        Install(typeof(Geolocation), "SetDefault", gps);
        Install(typeof(Geocoding), "SetCurrent", new PhoneGeocoding());
        Install(typeof(AppInfo), "SetCurrent", new PhoneAppInfo(typeof(MainApplication).Assembly.GetName()));
        Install(typeof(Connectivity), "SetCurrent", new PhoneConnectivity());
        Install(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => !IsDispatchRequired), (Action<Action>)Enqueue);
        DispatcherProvider.SetCurrent(this);
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new ScreenFontSizes());
        ui.Start();
    }

    /// <summary>Runs one command line; false once the phone is to be turned off.</summary>
    public bool Run(string line)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        Console.WriteLine("> " + line);
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                return true;
            case "gps":
                gps.Move(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture));
                return true;
        }
        Invoke(() =>
        {
            switch (words[0])
            {
                case "show": Show(); break;
                case "tap": Tap(line[4..].Trim()); break;
                case "type": ((Entry)Find(words[1])).Text = words.Length > 2 ? words[2] : ""; break;
                case "pick": ((Picker)Find(words[1])).SelectedIndex = int.Parse(words[2]); break;
                case "go": shell.GoToAsync("//" + words[1]); break;
                default: Console.WriteLine("UNKNOWN " + words[0]); break;
            }
        });
        return true;
    }

    void Launch()
    {
        var android = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        android.OnCreate();
        new MainActivity().OnCreate();
        var window = ((Application)android.Application).Windows[0];
        context = new MauiContext(new ScreenServices(android.Services, ShowAlert));
        var windowHandler = new ScreenWindowHandler();
        windowHandler.SetMauiContext(context);
        window.Handler = windowHandler;
        shell = (Shell)window.Page;
        Draw(shell);
        shell.Navigated += (sender, e) => Enqueue(() => { });
    }

    /// <summary>The UI thread: runs what is posted to it, then brings the current page to the front.</summary>
    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try
            {
                action();
                if (shell != null) BringFront();
            }
            catch (Exception e)
            {
                Console.WriteLine("CRASH " + e);
            }
        }
    }

    /// <summary>The page in front gets its handlers, those of its maps among them, and appears.</summary>
    void BringFront()
    {
        var page = shell.CurrentPage ?? ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        if (page == front) return;
        front?.SendDisappearing();
        front = page;
        if (page.Handler == null) Draw(page);
        foreach (var view in Views(page))
        {
            if (view is MapView map) map.ToHandler(context);
            if (view is WebView web && web.Handler == null)
            {
                Draw(web);
                var controller = (IWebViewController)web;
                controller.GoBackRequested += (sender, e) => Console.WriteLine("WEB back");
                controller.GoForwardRequested += (sender, e) => Console.WriteLine("WEB forward");
                controller.ReloadRequested += (sender, e) => Console.WriteLine("WEB reload");
            }
        }
        page.SendAppearing();
    }

    /// <summary>The view is on the screen: it gets a handler.</summary>
    void Draw(VisualElement view)
    {
        var handler = new ScreenHandler();
        handler.SetMauiContext(context);
        view.Handler = handler;
    }

    static Task<bool> ShowAlert(Page page, AlertArguments alert)
    {
        var buttons = new[] { alert.Accept, alert.Cancel }.Where(button => button != null);
        Console.WriteLine($"ALERT {alert.Title}: {alert.Message} [{string.Join(", ", buttons)}]");
        // Answers at once, with true whenever there is an Accept button; MAUI's DisplayAlert waits
        // for the user's tap and gives false for Cancel.
        return Task.FromResult(alert.Accept != null);
    }

    void Show()
    {
        var popup = Popup.Shown.LastOrDefault();
        if (popup != null)
        {
            Console.WriteLine("POPUP " + popup.GetType().Name);
            Print(popup, Views(popup));
        }
        string title = string.IsNullOrEmpty(front.Title) ? shell.CurrentItem.Title : front.Title;
        Console.WriteLine($"PAGE {title} ({front.GetType().Name})");
        Print(front, Views(front));
        Console.WriteLine("FLYOUT " + string.Join(" | ", shell.Items.Select(item => item.Title)));
        var names = Names(shell);
        foreach (var item in shell.ToolbarItems)
            Console.WriteLine($"TOOLBAR {names.GetValueOrDefault(item)}: {File(item.IconImageSource)}");
    }

    static void Print(Element root, IEnumerable<Element> views)
    {
        var names = Names(root);
        foreach (var view in views)
        {
            string name = names.GetValueOrDefault(view, "");
            string line = view switch
            {
                Label label => $"Label {name}: {label.Text}",
                Entry entry => $"Entry {name}: {entry.Text}",
                Button button => $"Button {name}: {button.Text}",
                ImageButton button => $"ImageButton {name}: {File(button.Source)}",
                RadioButton radio => $"RadioButton {name}: {radio.Content}{(radio.IsChecked ? " (checked)" : "")}",
                Picker picker => $"Picker {name}: {string.Join(" | ", picker.Items.Select((text, i) => $"{i} {text}"))} (picked {picker.SelectedIndex})",
                WebView web => $"WebView {name}: {(web.Source as UrlWebViewSource)?.Url}",
                MapView map => $"Map {name}: centre {map.VisibleRegion?.Center.Latitude},{map.VisibleRegion?.Center.Longitude}",
                _ => null
            };
            if (line != null) Console.WriteLine("  " + line);
            if (view is MapView { Handler: MapHandler handler })
            {
                foreach (var marker in handler.Map.Markers)
                    Console.WriteLine($"  Marker {marker.Title}: {marker.Position.Latitude},{marker.Position.Longitude} {marker.Icon?.Bitmap.Name}");
            }
            if (view is ItemsView { ItemsSource: not null } list)
            {
                foreach (var item in list.ItemsSource)
                {
                    var row = (View)list.ItemTemplate.CreateContent();
                    row.BindingContext = item;
                    Console.WriteLine($"  Item {name}: {string.Join(" ", Views(row).OfType<Label>().Select(label => label.Text))}");
                }
            }
        }
    }

    void Tap(string x)
    {
        switch (Find(x))
        {
            case RadioButton radio:
                radio.IsChecked = true;
                return;
            case IButton button when ((VisualElement)button).IsEnabled:
                button.Clicked();
                return;
            case VisualElement:
                Console.WriteLine("DISABLED " + x);
                return;
        }
        var names = Names(shell);
        var tool = shell.ToolbarItems.FirstOrDefault(item => names.GetValueOrDefault(item) == x || File(item.IconImageSource) == x);
        if (tool != null)
        {
            ((IMenuItemController)tool).Activate();
            return;
        }
        var flyout = shell.Items.FirstOrDefault(item => item.Title == x);
        if (flyout != null)
            shell.CurrentItem = flyout;
        else
            Console.WriteLine("NOT FOUND " + x);
    }

    /// <summary>What x names on the screen: in the popup on top, else on the page in front.</summary>
    Element Find(string x)
    {
        Element root = Popup.Shown.LastOrDefault() ?? (Element)front;
        var names = Names(root);
        return Views(root).FirstOrDefault(view => names.GetValueOrDefault(view) == x || view switch
        {
            Button button => button.Text == x,
            ImageButton button => File(button.Source) == x,
            RadioButton radio => radio.Content?.ToString() == x,
            _ => false
        });
    }

    /// <summary>The visible views under root, in order.</summary>
    static IEnumerable<Element> Views(Element root)
    {
        foreach (var child in ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>())
        {
            if (child is VisualElement { IsVisible: false }) continue;
            yield return child;
            foreach (var view in Views(child)) yield return view;
        }
    }

    /// <summary>The x:Name of each named element of a page or popup.</summary>
    static Dictionary<object, string> Names(object root) =>
        root.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
            .Where(field => field.GetValue(root) is Element)
            .GroupBy(field => field.GetValue(root))
            .ToDictionary(group => group.Key, group => group.First().Name);

    static string File(ImageSource source) => source switch
    {
        FileImageSource file => file.File,
        UriImageSource uri => uri.Uri?.ToString(),
        _ => null
    };

    static void Install(Type type, string name, params object[] args) =>
        type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .First(method => method.Name == name && method.GetParameters().Length == args.Length)
            .Invoke(null, args);

    void Invoke(Action action)
    {
        using var done = new ManualResetEventSlim();
        Enqueue(() =>
        {
            try { action(); }
            finally { done.Set(); }
        });
        done.Wait();
    }

    void Enqueue(Action action) => queue.Add(action);

    public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
    public override SynchronizationContext CreateCopy() => this;

    public bool IsDispatchRequired => Thread.CurrentThread != ui;
    public bool Dispatch(Action action) { Enqueue(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(t => Enqueue(action)); return true; }
    /// <summary>
    /// Throws here, so any code that asks this dispatcher for a timer fails; MAUI's dispatcher
    /// returns a working timer.
    /// </summary>
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("no dispatcher timer on the phone stand-in");
    /// <summary>
    /// Returns this for any thread, while MAUI gives null on a thread with no dispatcher;
    /// IsDispatchRequired alone tells the UI thread apart.
    /// </summary>
    public IDispatcher GetForCurrentThread() => this;
}

/// <summary>The app's services, with the phone's screen answering DisplayAlert.</summary>
class ScreenServices(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert) : IKeyedServiceProvider
{
    public object GetService(Type serviceType) => app.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) =>
        "Microsoft.Maui.Controls.DisplayAlert".Equals(serviceKey) ? alert : ((IKeyedServiceProvider)app).GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("no service " + serviceType);
}

/// <summary>A view drawn on the phone's screen.</summary>
class ScreenHandler() : ViewHandler<IView, object>(ViewMapper)
{
    /// <summary>
    /// The platform view is a bare object, so nothing is drawn and property mappings have no
    /// visible effect; on Android, MAUI creates a native view.
    /// </summary>
    protected override object CreatePlatformView() => new();
}

/// <summary>The sizes of the named fonts (Large, Medium...) on the phone's screen.</summary>
class ScreenFontSizes : IFontNamedSizeService
{
    /// <summary>
    /// Fixed numbers here, with Default and any other size giving 14; on Android, MAUI takes these
    /// sizes from the platform.
    /// </summary>
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small or NamedSize.Caption => 12,
        NamedSize.Medium or NamedSize.Body or NamedSize.Subtitle => 16,
        NamedSize.Large or NamedSize.Title => 22,
        _ => 14
    };
}

class ScreenWindowHandler : WindowHandler
{
    protected override object CreatePlatformElement() => new();
}
