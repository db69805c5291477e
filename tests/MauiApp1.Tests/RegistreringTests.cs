/*
 * Checks manual registration and the Registreringer list. Periods are seeded straight into the
 * server's Store and then read back through ListWork rows. Rows are driven by tap, swipe and edit,
 * and the tests assert both the rows the phone shows and the records the server holds.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Xunit;

namespace MauiApp1.Tests;

public class RegistreringTests(ServerFixture server) : AppTest(server)
{
    /// <summary>
    /// A fixed date, so rows print as 07-12-2026 and 08-12-2026.
    /// </summary>
    static readonly DateTime Monday = new(2026, 12, 7);

    // A period as Work/SetManWork records it.
    void Period(DateTime start, DateTime end, bool syg)
    {
        // Ids come from Store's shared counter, start before end; Fri stays false.
        Server.Store.Add("anna", "Work", true, start, "", "", syg);
        Server.Store.Add("anna", "Work", false, end, "", "", syg);
    }

    [Fact]
    public void ManualRegistrationWhileWorkingReplacesTheStartedPeriod()
    {
        LogIn();
        Do("go Home", "tap Start arbejde");
        // Single holds because LogIn cleared anna's records.
        var started = Records().Single();
        Do("tap Manuel registrering");

        Assert.Equal(started.Time.Date, ((DatePicker)Phone.Find("StartDato")).Date);
        Assert.Equal(new TimeSpan(started.Time.Hour, started.Time.Minute, 0), ((TimePicker)Phone.Find("StartTid")).Time);

        // Dates are typed dd-MM-yyyy, as Phone parses them; tapping a CheckBox flips it, so Syg
        // and Fri become true.
        Do("type SlutDato " + started.Time.ToString("dd-MM-yyyy"), "type SlutTid 23:59", "tap Syg", "tap Fri", "tap Gem");

        Assert.IsType<MainPage>(Phone.Page);
        Assert.Equal("0", Preferences.Default.Get("Working", "1"));
        // SetManWork's format has no seconds, so the new start is the started time cut to the
        // minute; ids +1 and +2 show that the started record is gone and two new ones follow it.
        var minute = started.Time.Date + new TimeSpan(started.Time.Hour, started.Time.Minute, 0);
        Assert.Equal([(started.Id + 1, true, minute, true, true), (started.Id + 2, false, started.Time.Date + new TimeSpan(23, 59, 0), true, true)],
            Records().Select(r => (r.Id, r.Start, r.Time, r.Syg, r.Fri)));

        // With no period started the page opens on today, at the times saved last.
        Do("tap Manuel registrering");
        Assert.Equal(DateTime.Today, ((DatePicker)Phone.Find("StartDato")).Date);
        Assert.Equal(minute.TimeOfDay, ((TimePicker)Phone.Find("StartTid")).Time);
        Assert.Equal(new TimeSpan(23, 59, 0), ((TimePicker)Phone.Find("SlutTid")).Time);
    }

    [Fact]
    public void ManualRegistrationShowsItsWarningsAndNeedsALogin()
    {
        // There is no LogIn here, so no token. 07-12 and 08-12 differ, and 16:00 lies after 08:00,
        // so both warnings show.
        Do("tap Manuel registrering", "type StartDato 07-12-2026", "type SlutDato 08-12-2026", "type StartTid 16:00", "type SlutTid 08:00");
        Assert.Contains("\"Start og slut dato har forskellige værdier\"", Phone.Show());
        Assert.Contains("\"Starttid er efter sluttid\"", Phone.Show());

        Do("tap Gem");
        Assert.Equal("Token ikke fundet! Login ind igen.", Text("Status"));
    }

    [Fact]
    public void ListShowsEachPeriodAndDarkThemeRows()
    {
        LogIn();
        Period(Monday.AddHours(8), Monday.AddHours(16), false);
        Period(Monday.AddDays(1).AddHours(7.5), Monday.AddDays(1).AddHours(12), true);
        Do("go Registreringer");

        // The first line of Show is "== page type: title".
        Assert.Equal("== Registreringer: Registreringer", Phone.Show().Split('\n')[0]);
        // A row is its labels joined by " | " plus the grid's colour. A period that is not sick
        // leaves an empty Syg label, hence "|  |".
        Assert.Contains("row 0: 07-12-2026 |  | 08:00 | 16:00 [White]", Phone.Show());
        Assert.Contains("row 1: 08-12-2026 | Syg | 07:30 | 12:00 [White]", Phone.Show());

        // The server always sends "White", yet after the theme change and a reload the row is
        // Black.
        Do("theme dark", "tap Opdater");
        Assert.Contains("row 0: 07-12-2026 |  | 08:00 | 16:00 [Black]", Phone.Show());
        // The theme lives on the static Device, which AppTest does not reset, so it is set back
        // for later tests.
        Do("theme light");
    }

    [Fact]
    public void EditingARowReplacesItsPeriod()
    {
        LogIn();
        Period(Monday.AddHours(8), Monday.AddHours(16), true);
        var old = Records().Select(r => r.Id).ToList();
        // "row 0" taps the first row, which opens ManReg with that period filled in.
        Do("go Registreringer", "row 0");

        Assert.IsType<Views.ManReg>(Phone.Page);
        Assert.Equal(new TimeSpan(8, 0, 0), ((TimePicker)Phone.Find("StartTid")).Time);
        Assert.True(((CheckBox)Phone.Find("Syg")).IsChecked);

        // 09:15 is Monday.AddHours(9.25); unticking Syg leaves both new records not sick.
        Do("type StartTid 09:15", "tap Syg", "tap Gem");

        Assert.IsType<Views.Registreringer>(Phone.Page);
        Assert.Equal([(Monday.AddHours(9.25), false), (Monday.AddHours(16), false)], Records().Select(r => (r.Time, r.Syg)));
        Assert.DoesNotContain(Records(), r => old.Contains(r.Id));
        Assert.Contains("row 0: 07-12-2026 |  | 09:15 | 16:00", Phone.Show());
    }

    [Fact]
    public void DeletingARowDeletesBothRecords()
    {
        LogIn();
        Period(Monday.AddHours(8), Monday.AddHours(16), false);
        Period(Monday.AddDays(1).AddHours(8), Monday.AddDays(1).AddHours(12), false);
        // "swipe 0" invokes the first right swipe item of row 0; the later period then moves up to
        // row 0.
        Do("go Registreringer", "swipe 0");

        Assert.Equal([Monday.AddDays(1).AddHours(8), Monday.AddDays(1).AddHours(12)], Records().Select(r => r.Time));
        Assert.Contains("row 0: 08-12-2026 |  | 08:00 | 12:00", Phone.Show());
        Assert.DoesNotContain("row 1", Phone.Show());
    }

    [Fact]
    public void WhileTheServiceIsDownTheRegistrationPagesShowTheError()
    {
        LogIn();
        Do("go Home", "tap Start arbejde");
        ServiceDown();

        Do("go Registreringer");
        Assert.Contains("Alert \"Fejl\"", Phone.Show());

        // The first alert must be dismissed before the next touches are taken.
        Do("tap Ok", "go Home", "tap Manuel registrering");
        Assert.Contains("Alert \"Fejl\"", Phone.Show());
        Do("tap Ok");
        Assert.Equal("anna", Text("user"));
    }
}
