// Stand-in for the phone: the MAUI platform part (main thread, dispatcher, window handler) and the
// device's Preferences, SecureStorage, Geolocation and theme, in memory for one run.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace Phone;

/// <summary>The phone's main thread: all the app's work runs in order on the thread that pumps it.</summary>
public sealed class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> work = new();
    Thread thread;
    int pending, stuck;
    /// <summary>The app's operations that wait on an alert that the phone shows.</summary>
    public int Dialogs;

    public bool IsDispatchRequired => Thread.CurrentThread != thread;
    public bool Dispatch(Action action) { work.Add(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => work.Add(action)); return true; }
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("No timers on the phone stand-in");
    public IDispatcher GetForCurrentThread() => this;
    public override void Post(SendOrPostCallback d, object state) => work.Add(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => d(state);
    // The app's async void handlers: a step lasts until they have all finished, but for those that
    // wait on an alert, and those that wait on what the stand-in does not give: after 10 s they are
    // left waiting.
    public override void OperationStarted() => Interlocked.Increment(ref pending);
    public override void OperationCompleted() => Interlocked.Decrement(ref pending);

    /// <summary>Runs the action on this thread, then all work it starts, until the app is idle.</summary>
    public void Run(Action action)
    {
        thread = Thread.CurrentThread;
        SetSynchronizationContext(this);
        work.Add(action);
        var quiet = Stopwatch.StartNew();
        while (true)
        {
            if (work.TryTake(out var next, 50))
            {
                quiet.Restart();
                // An exception that the app lets through would end it on the phone; here it is told.
                try { next(); }
                catch (Exception e) { Console.Error.WriteLine("app crashed: " + e.Message); }
            }
            else
            {
                stuck = Math.Min(stuck, pending);
                if (pending <= stuck + Dialogs) return;
                if (quiet.Elapsed.TotalSeconds < 10) continue;
                Console.Error.WriteLine("the app waits on something that the phone stand-in does not give");
                stuck = pending;
                return;
            }
        }
    }
}

/// <summary>The handler of the phone's window: it holds the MauiContext that pages are created in.</summary>
public sealed class WindowHandler(IMauiContext context) : IElementHandler
{
    public IMauiContext MauiContext => context;
    public IElement VirtualView { get; private set; }
    public object PlatformView => null;
    public void SetMauiContext(IMauiContext mauiContext) { }
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object args = null) { }
    public void DisconnectHandler() { }
}

/// <summary>The app's services, with the phone's alert dialog where MAUI looks for a platform's.</summary>
public sealed class Services(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert) : IKeyedServiceProvider
{
    public object GetService(Type serviceType) => app.GetService(serviceType);
    public object GetKeyedService(Type serviceType, object serviceKey) =>
        Equals(serviceKey, "Microsoft.Maui.Controls.DisplayAlert") ? alert : ((IKeyedServiceProvider)app).GetKeyedService(serviceType, serviceKey);
    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("No service " + serviceType);
}

/// <summary>The device: preferences, secure storage, position and theme, in memory.</summary>
public sealed class Device : IPreferences, ISecureStorage, IGeolocation, IAppInfo
{
    readonly ConcurrentDictionary<string, object> preferences = new();
    readonly ConcurrentDictionary<string, string> secure = new();
    public Location Position { get; set; }
    public AppTheme RequestedTheme { get; set; } = AppTheme.Light;

    public void Install()
    {
        SetDefault(typeof(Preferences), "SetDefault", this);
        SetDefault(typeof(SecureStorage), "SetDefault", this);
        SetDefault(typeof(Geolocation), "SetDefault", this);
        SetDefault(typeof(AppInfo), "SetCurrent", this);
    }

    // Essentials keeps its defaults behind non-public setters.
    static void SetDefault(Type type, string setter, object value) =>
        type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, [value]);

    public bool ContainsKey(string key, string sharedName = null) => preferences.ContainsKey(key);
    public void Remove(string key, string sharedName = null) => preferences.TryRemove(key, out _);
    public void Clear(string sharedName = null) => preferences.Clear();
    public void Set<T>(string key, T value, string sharedName = null) => preferences[key] = value;
    public T Get<T>(string key, T defaultValue, string sharedName = null) =>
        preferences.TryGetValue(key, out var value) ? (T)value : defaultValue;

    public Task<string> GetAsync(string key) => Task.FromResult(secure.TryGetValue(key, out var value) ? value : null);
    public Task SetAsync(string key, string value) { secure[key] = value; return Task.CompletedTask; }
    public bool Remove(string key) => secure.TryRemove(key, out _);
    public void RemoveAll() => secure.Clear();

    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Position);
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Position);
    public bool IsListeningForeground => false;
    public bool IsEnabled => true;
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
    public void StopListeningForeground() { }

    public string PackageName => "MauiApp1";
    public string Name => "MauiApp1";
    public string VersionString => "1.0";
    public Version Version => new(1, 0);
    public string BuildString => "1";
    public void ShowSettingsUI() { }
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}
