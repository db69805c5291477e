using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Xunit;

namespace MauiApp1.Tests;

public class LoginTests(ServerFixture server) : AppTest(server)
{
    [Fact]
    public void LogInStoresTheTokenAndShowsHomeWithTheUser()
    {
        LogIn();

        var token = Preferences.Default.Get("token", "");
        // Tokens[token] throws if the stored token is unknown to the server, which fails the test
        // too.
        Assert.Equal("anna", Server.Store.Tokens[token]);
        Assert.IsType<MainPage>(Phone.Page);
        Assert.Equal("anna", Text("user"));

        Do("go Home", "go Login");
        Assert.False(((Entry)Phone.Find("Bruger")).IsEnabled);
        Assert.False(((Entry)Phone.Find("Kode")).IsEnabled);
        Assert.Equal("Logout", Text("btnLogin"));

        // The password is kept and filled in when the app opens the Login page again.
        Do("restart", "go Login");
        Assert.Equal("hemmelig", Text("Kode"));
    }

    [Fact]
    public void WrongPasswordShowsAnErrorAndStoresNoToken()
    {
        // LogIn still runs every step; only the Login tap's result differs.
        LogIn(password: "forkert");

        Assert.IsType<Views.Login>(Phone.Page);
        Assert.Equal("Fejl under login", Text("Message"));
        Assert.False(Preferences.Default.ContainsKey("token"));
        Assert.True(((Entry)Phone.Find("Kode")).IsEnabled);
    }

    [Fact]
    public void LogOutEndsTheTokenAndEnablesTheFields()
    {
        LogIn();
        var token = Preferences.Default.Get("token", "");

        Do("go Home", "go Login", "tap Logout");

        Assert.False(Preferences.Default.ContainsKey("token"));
        Assert.DoesNotContain(token, Server.Store.Tokens.Keys);
        Assert.True(((Entry)Phone.Find("Bruger")).IsEnabled);
        Assert.True(((Entry)Phone.Find("Kode")).IsEnabled);
        Assert.Equal("Login", Text("btnLogin"));
    }

    [Fact]
    public void LogInBeforeAnAddressIsSetShowsTheError()
    {
        // The AppTest constructor cleared the preferences, so no "webservice" address is stored
        // for this login.
        Do("go Login", "type Bruger anna", "type Kode hemmelig", "tap Login");

        Assert.Contains("Alert \"Fejl\"", Phone.Show());
        Assert.False(Preferences.Default.ContainsKey("token"));
    }
}
