using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Xunit;

namespace MauiApp1.Tests;

public class HomeTests(ServerFixture server) : AppTest(server)
{
    [Fact]
    public void StartAndStopWorkAreRecordedWithThePosition()
    {
        LogIn();
        // "Start arbejde" is no x:Name, so Phone.Find falls back to the button with that text.
        Do("go Home", "tap Start arbejde");

        Assert.Equal("Arbejdstid slut", Text("Work"));
        Assert.Equal(Colors.Red, ((Button)Phone.Find("Work")).BackgroundColor);
        Assert.StartsWith("Arbejdstid startet " + DateTime.Now.ToString("dd-MM-yyyy"), Text("Tid"));
        Assert.True(((Button)Phone.Find("Break")).IsEnabled);
        Assert.Equal("1", Preferences.Default.Get("Working", "0"));

        Do("gps 55.5 12.25", "tap Arbejdstid slut");

        Assert.Equal("Start arbejde", Text("Work"));
        Assert.Equal("", Text("Tid"));
        Assert.False(((Button)Phone.Find("Break")).IsEnabled);
        // Without a position fix the start went out as 0,0.
        Assert.Equal([("Work", true, "0", "0"), ("Work", false, "55.5", "12.25")],
            Records().Select(r => (r.Kind, r.Start, r.Latitude, r.Longitude)));
    }

    [Fact]
    public void StartAndStopBreakAreRecorded()
    {
        LogIn();
        Do("go Home", "tap Start arbejde", "tap Start pause");

        Assert.Equal("Slut pause", Text("Break"));
        Assert.Equal("1", Preferences.Default.Get("atBreak", "0"));

        Do("tap Slut pause");

        Assert.Equal("Start pause", Text("Break"));
        Assert.Equal("0", Preferences.Default.Get("atBreak", "0"));
        Assert.Equal([true, false], Records().Where(r => r.Kind == "Break").Select(r => r.Start));
    }

    [Fact]
    public void AfterRestartWhileWorkingHomeShowsTheServersStartTime()
    {
        LogIn();
        Do("go Home", "tap Start arbejde");
        var start = Records().Single();
        // The with-copy keeps the record's Id and Start true. GetWorkStart returns the latest Id
        // that is a start, so its time comes back formatted as "01-12-2026 07:30".
        Server.Store.Of("anna")[0] = start with { Time = new DateTime(2026, 12, 1, 7, 30, 0) };

        // The static Device is not cleared, so the token and the "Working" preference survive the
        // restart.
        Do("restart");

        Assert.Equal("Arbejdstid startet 01-12-2026 07:30", Text("Tid"));
        Assert.Equal("Arbejdstid slut", Text("Work"));
    }

    [Fact]
    public void WhileTheServiceIsDownHomeShowsTheErrors()
    {
        LogIn();
        Do("go Home", "tap Start arbejde");
        ServiceDown();
        Do("go Home", "tap Start pause");

        Assert.Contains("Alert \"Fejl\"", Phone.Show());
        // While the alert is open, Touch refuses every other touch, so it has to be answered
        // first.
        Do("tap Ok");
        Assert.True(((Button)Phone.Find("Break")).IsEnabled);

        // Restarting on the dead address makes the app's start-time call fail, which shows in the
        // output label.
        Do("restart");
        Assert.Equal("Fejl under GetWorkStart", Text("output"));
    }
}
