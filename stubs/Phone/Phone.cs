// Stand-in for the phone: starts the app as its Android head does and turns the user's touches
// into MAUI calls; the screen is printed as text.
using System.Globalization;
using System.Reflection;
using System.Text;
using MauiApp1;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Phone;

public sealed class Phone
{
    static readonly MainLoop Loop = new();
    public static readonly Device Device = new();
    Application app;
    Window window;
    // The alert on the screen, if any, and the answer that the app waits for.
    AlertArguments alert;
    TaskCompletionSource<bool> answer;

    static Phone()
    {
        DispatcherProvider.SetCurrent(Loop);
        Device.Install();
    }

    public Phone() => Start();

    /// <summary>Starts the app: MauiProgram, then App's window through its lifecycle.</summary>
    void Start()
    {
        Loop.Run(() =>
        {
            var mauiApp = MauiProgram.CreateMauiApp();
            alert = null;
            var context = new MauiContext(new Services(mauiApp.Services, ShowAlert));
            app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
            // A page that appears is on the platform, so its alerts are shown.
            app.PageAppearing += (_, page) => page.IsPlatformEnabled = true;
            window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
            window.Handler = new WindowHandler(context);
            // As the platform does once the window's page has its handler: alerts go to the phone's dialog.
            var alerts = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
            alerts.GetType().GetMethod("Subscribe", Type.EmptyTypes).Invoke(alerts, null);
            IWindow w = window;
            w.Created();
            w.Activated();
            w.Resumed();
        });
        Loop.Run(Present);
    }

    /// <summary>As the platform's shell renderer does, the shown ShellContent gets its page.</summary>
    static void Present() => ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();

    /// <summary>The platform's alert dialog: it stays on the screen until the user taps one of its buttons.</summary>
    Task<bool> ShowAlert(Page page, AlertArguments args)
    {
        alert = args;
        answer = new TaskCompletionSource<bool>();
        Loop.Dialogs++;
        return answer.Task;
    }

    public Page Page => Shell.Current.CurrentPage;

    /// <summary>One line of the user's input; returns what the screen shows after it.</summary>
    public string Do(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        // The app is closed and opened again; the device keeps what it stored.
        if (words[0] == "restart") Start();
        string error = null;
        Loop.Run(() =>
        {
            try { error = Touch(words); }
            catch (Exception e) when (e is FormatException or ArgumentException or InvalidOperationException) { error = "can't: " + e.Message; }
        });
        Loop.Run(Present);
        return error != null ? error + "\n" : Show();
    }

    string Touch(string[] w)
    {
        string arg = w.Length > 1 ? w[1] : "", rest = w.Length > 2 ? w[2] : "";
        if (alert != null && w[0] is not ("show" or "restart"))
        {
            var button = string.Join(' ', w.Skip(1));
            if (w[0] != "tap" || (button != alert.Accept && button != alert.Cancel)) return "an alert is open: tap " + alert.Cancel;
            var accepted = button == alert.Accept;
            alert = null;
            Loop.Dialogs--;
            answer.SetResult(accepted);
            return null;
        }
        switch (w[0])
        {
            case "show" or "restart": return null;
            case "go": _ = Shell.Current.GoToAsync("//" + arg); return null;
            case "back": ((IWindow)window).BackButtonClicked(); return null;
            case "gps": Device.Position = new Location(double.Parse(arg, CultureInfo.InvariantCulture), double.Parse(rest, CultureInfo.InvariantCulture)); return "position " + arg + " " + rest;
            case "theme":
                Device.RequestedTheme = arg == "dark" ? AppTheme.Dark : AppTheme.Light;
                ((IApplication)app).ThemeChanged();
                return "theme " + Device.RequestedTheme;
            case "row": List.NotifyRowTapped(int.Parse(arg), null); return null;
            case "swipe":
                var row = (ViewCell)List.TemplatedItems[int.Parse(arg)];
                ((Microsoft.Maui.ISwipeItem)((SwipeView)row.View).RightItems[0]).OnInvoked();
                return null;
        }
        var name = w[0] == "tap" ? string.Join(' ', w.Skip(1)) : arg;
        var view = Find(name);
        if (view is VisualElement { IsEnabled: false }) return name + " is disabled";
        switch (w[0], view)
        {
            case ("type", Entry e): e.Text = rest; break;
            case ("type", DatePicker d): d.Date = DateTime.ParseExact(rest, "dd-MM-yyyy", CultureInfo.InvariantCulture); break;
            case ("type", TimePicker t): t.Time = TimeSpan.Parse(rest, CultureInfo.InvariantCulture); break;
            case ("tap", Button b): b.SendClicked(); break;
            case ("tap", CheckBox c): c.IsChecked = !c.IsChecked; break;
            default: return "unknown: " + string.Join(' ', w);
        }
        return null;
    }

    ListView List => Views().OfType<ListView>().First();

    /// <summary>A view of the current page by its x:Name, or a button by its text.</summary>
    public Element Find(string name) =>
        Names().FirstOrDefault(n => n.Value == name).Key ?? Views().OfType<Button>().FirstOrDefault(b => b.Text == name);

    Dictionary<Element, string> Names() =>
        Page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .Select(f => (f.Name, Value: f.GetValue(Page) as Element)).Where(f => f.Value != null)
            .GroupBy(f => f.Value).ToDictionary(g => g.Key, g => g.First().Name);

    // The title view first, then the page's content.
    IEnumerable<Element> Views()
    {
        var titleView = Shell.GetTitleView(Page);
        return Tree(titleView, null).Concat(Tree(Page, titleView));
    }

    static IEnumerable<Element> Tree(Element e, Element skip) =>
        e == null || e == skip ? [] : e is ListView ? [e] : new[] { e }.Concat(((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().SelectMany(c => Tree(c, skip)));

    /// <summary>The screen: page title, then each visible view with its text and state.</summary>
    public string Show()
    {
        var names = Names();
        var s = new StringBuilder($"== {Page.GetType().Name}: {Page.Title}\n");
        if (alert != null) s.Append($"Alert \"{alert.Title}\": \"{alert.Message}\" [{string.Join("] [", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]\n");
        foreach (var e in Views())
        {
            if (e is VisualElement { IsVisible: false }) continue;
            var name = names.TryGetValue(e, out var n) ? " " + n : "";
            var state = e is VisualElement { IsEnabled: false } ? " (disabled)" : "";
            var text = e switch
            {
                Label l => $"\"{l.Text}\"{Colour(l.BackgroundColor)}",
                Button b => $"\"{b.Text}\"{Colour(b.BackgroundColor)}",
                Entry x => $"\"{x.Text}\"",
                CheckBox c => c.IsChecked ? "[x]" : "[ ]",
                DatePicker d => d.Date?.ToString("dd-MM-yyyy"),
                TimePicker t => t.Time?.ToString(@"hh\:mm"),
                ListView v => string.Concat(v.TemplatedItems.Select((c, i) => $"\n  row {i}: " + Row((ViewCell)c))),
                _ => null,
            };
            if (text != null) s.Append($"{e.GetType().Name}{name}: {text}{state}\n");
        }
        return s.ToString();
    }

    static string Row(ViewCell cell)
    {
        var grid = (Grid)((SwipeView)cell.View).Content;
        return string.Join(" | ", grid.Children.OfType<Label>().Select(l => l.Text)) + Colour(grid.BackgroundColor);
    }

    static string Colour(Color c) =>
        c == null ? "" : " [" + (typeof(Colors).GetFields().FirstOrDefault(f => Equals(f.GetValue(null), c))?.Name ?? c.ToArgbHex()) + "]";
}
