/*
 * Drives the app through Do commands and reads state via Text and Phone, checking that it starts
 * on the home page showing a red logged-out label, that each shell route opens its page type, and
 * that a saved server address is still shown later.
 */
using Microsoft.Maui.Controls;
using Xunit;

namespace MauiApp1.Tests;

public class StartTests(ServerFixture server) : AppTest(server)
{
    [Fact]
    public void AppStartsOnHomeAndEveryShellPageOpens()
    {
        Assert.IsType<MainPage>(Phone.Page);
        Assert.Equal("Ikke logget ind!", Text("user"));
        Assert.Equal(Microsoft.Maui.Graphics.Colors.Red, ((Label)Phone.Find("user")).BackgroundColor);

        // Home comes last, so the loop also checks navigation back to the start page.
        foreach (var (route, page) in new[] { ("Registreringer", typeof(Views.Registreringer)), ("Login", typeof(Views.Login)), ("Indstillinger", typeof(Views.Indstillinger)), ("Home", typeof(MainPage)) })
        {
            Do("go " + route);
            Assert.IsType(page, Phone.Page);
        }
    }

    [Fact]
    public void ServerAddressIsKeptOnTheSettingsPage()
    {
        // Going to Home and back makes the assertion read the field after leaving and reopening
        // the page, not just right after typing.
        Do("go Indstillinger", "type Webservice " + Server.Url, "tap Gem", "go Home", "go Indstillinger");
        Assert.Equal(Server.Url, Text("Webservice"));
    }
}
