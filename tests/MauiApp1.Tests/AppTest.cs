using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using WebService;
using Xunit;
using Record = WebService.Record;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MauiApp1.Tests;

/// <summary>The web service stand-in on 127.0.0.1 with a free port, one for all tests.</summary>
public sealed class ServerFixture : IAsyncLifetime
{
    public WebApplication App { get; } = Server.Build(["--urls", "http://127.0.0.1:0"]);
    public Store Store => App.Services.GetRequiredService<Store>();
    public string Url => App.Urls.First() + "/";
    public Task InitializeAsync() => App.StartAsync();
    public Task DisposeAsync() => App.StopAsync();
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<ServerFixture> { }

/// <summary>Each test starts the app on a phone with nothing stored, through MauiProgram, App and AppShell.</summary>
[Collection("App")]
public abstract class AppTest
{
    protected readonly ServerFixture Server;
    protected readonly Phone.Phone Phone;

    protected AppTest(ServerFixture server)
    {
        Server = server;
        Device.Clear();
        Device.RemoveAll();
        Device.Position = null;
        Phone = new Phone.Phone();
    }

    protected static Phone.Device Device => global::Phone.Phone.Device;

    /// <summary>Sets the server address on the settings page and logs in as the user.</summary>
    protected void LogIn(string user = "anna", string password = "hemmelig")
    {
        Do("go Indstillinger", "type Webservice " + Server.Url, "tap Gem", "go Login", "type Bruger " + user, "type Kode " + password, "tap Login");
        Server.Store.Of(user).Clear();
    }

    /// <summary>Points the app at an address where no service answers.</summary>
    protected void ServiceDown() => Do("go Indstillinger", "type Webservice http://127.0.0.1:1/", "tap Gem");

    protected void Do(params string[] lines)
    {
        foreach (var line in lines) Phone.Do(line);
    }

    protected string Text(string name) => Phone.Find(name) switch
    {
        Label l => l.Text,
        Button b => b.Text,
        Entry e => e.Text,
        var v => v?.ToString(),
    };

    protected List<Record> Records(string user = "anna") => Server.Store.Of(user).ToList();
}
