/*
 * Drives a time-registration page whose buttons start and end work time and breaks through a web
 * service, keeping each state as a "0" or "1" string in Preferences. The constructor and
 * OnAppearing read the stored flags and login token to set the buttons and user label. DoWork and
 * DoBreak flip the stored flag, send it with the current coordinates, and store the new value only
 * when the reply's Message is "ok". GetWorkStart asks the service when the running work period
 * began. DoAutoReg starts a background loop that reads the position every minute and measures its
 * distance to a stored work location.
 */
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Threading;
using Microsoft.Maui.Networking;
using Microsoft.Maui;
using System.Drawing;
using Microsoft.Maui.Controls;
using static System.Formats.Asn1.AsnWriter;
using Microsoft.Maui.Devices.Sensors;

namespace MauiApp1;
public partial class MainPage : ContentPage
{
    /// <summary>
    /// Kept between taps so that DoAutoReg can reach the running loop's source; ctoken is that
    /// source's token, which is handed to UpdateLocation.
    /// </summary>
    CancellationTokenSource tokenSource;
    CancellationToken ctoken;
    public MainPage()
    {
        InitializeComponent();
        // Both flags default to "0" (not working, not at break) when nothing has been stored yet.
        var working = Preferences.Default.Get("Working", "0");
        var atBreak = Preferences.Default.Get("atBreak", "0");
        // An empty token means the user is not logged in, so the user label is left unchanged
        // here.
        if (Preferences.Default.Get("token", "") != "")
        {
            user.Text = Preferences.Default.Get("username", "");
        }
        SetWorkBtn(working);
        SetBreakBtn(atBreak);
        // Only a running work period has a start time to fetch, and the call is not awaited.
        if (working == "1") { GetWorkStart(); }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // This runs each time the page appears, so it picks up token and work-state changes made
        // elsewhere; the break button is not refreshed here.
        if (Preferences.Default.Get("token", "") != "")
        {
            user.Text = Preferences.Default.Get("username", "");
            user.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
            SetWorkBtn(Preferences.Default.Get("Working", "0"));
        }
        else
        {
            user.Text = "Ikke logget ind!";
            user.BackgroundColor = Microsoft.Maui.Graphics.Colors.Red;
        }
    }

    /// <summary>
    /// Async void, so the constructor does not wait for it; the label fills in whenever the
    /// response arrives, and a failure, an exception included, shows in the output label.
    /// </summary>
    async void GetWorkStart()
    {
        var token = Preferences.Default.Get("token", "");
        if (token != "")
        {
            try
            {
                using HttpClient httpClient = new();
                // The base address comes from the "webservice" preference; a value that is not an
                // absolute URI makes the Uri constructor throw, which the catch below handles.
                httpClient.BaseAddress = new Uri(Preferences.Default.Get("webservice", "xcv"));
                using (HttpResponseMessage response = await httpClient.GetAsync($"Work/GetWorkStart?token={token}"))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (StreamReader reader = new(await response.Content.ReadAsStreamAsync()))
                        {
                            var content = reader.ReadToEnd();
                            var jsonObj = System.Text.Json.Nodes.JsonNode.Parse(content);
                            var returnVal = jsonObj.Root["Message"].ToString();
                            // The Message field is compared without regard to case, so "OK" also
                            // matches; ReturnVal holds the start-time text shown after the prefix.
                            if (returnVal.ToLower() == "ok")
                            {
                                Tid.Text = "Arbejdstid startet " + jsonObj.Root["ReturnVal"].ToString();
                            }
                            // This returns on any success status, so the error text below is
                            // written only for a non-success status.
                            return;
                        }
                    }
                    output.Text = "Fejl under GetWorkStart";
                }
            }
            catch (Exception)
            {
                output.Text = "Fejl under GetWorkStart";
            }
        }
    }
    void SetWorkBtn(string working)
    {
        // Any value other than "0" counts as working, and the break button is enabled only while
        // work runs.
        if (working == "0")
        {
            Work.BackgroundColor = Microsoft.Maui.Graphics.Color.Parse("Green");
            Work.Text = "Start arbejde";
            Break.IsEnabled = false;
        }
        else
        {
            Work.BackgroundColor = Microsoft.Maui.Graphics.Color.Parse("Red");
            Work.Text = "Arbejdstid slut";
            Break.IsEnabled = true;
        }
    }
    void SetBreakBtn(string atBreak)
    {
        // Uses the same rule as SetWorkBtn: any value other than "0" shows the at-break look.
        if (atBreak == "0")
        {
            Break.BackgroundColor = Microsoft.Maui.Graphics.Color.Parse("Green");
            Break.Text = "Start pause";
        }
        else
        {
            Break.BackgroundColor = Microsoft.Maui.Graphics.Color.Parse("Red");
            Break.Text = "Slut pause";
        }
    }
    string Flip(string status)
    {
        // Toggles a stored flag: Flip("0") gives "1", and Flip("1"), like any other value, gives
        // "0".
        if (status == "0")
        {
            return "1";
        }
        return "0";
    }
    async public void DoAutoReg(object sender, EventArgs e)
    {
        // A new tap ends the location loop that an earlier tap started.
        tokenSource?.Cancel();
        tokenSource = new CancellationTokenSource();
        ctoken = tokenSource.Token;
        // LocationAlways also asks for access in the background; any status other than Granted
        // starts no loop.
        var currentPermissionStatus = await Permissions.RequestAsync<Permissions.LocationAlways>();
        if (currentPermissionStatus == PermissionStatus.Granted)
        {
            // The loop runs on the thread pool and is not awaited; passing ctoken to Task.Run also
            // stops it from starting if the token is already cancelled.
            Task.Run(() => UpdateLocation(ctoken), ctoken);
        }       
    }
    async Task UpdateLocation(CancellationToken ct)
    {
        while (true)
        {
            // Cancellation is checked once per pass, before each reading.
            if (ct.IsCancellationRequested)
            {
                return;
            }
            // Each reading asks for the best accuracy and gives up after 5 seconds.
            var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(5));
            CancellationTokenSource cts = new CancellationTokenSource();
            var location = await Geolocation.Default.GetLocationAsync(request, cts.Token);
            // Without a fix, ask again on the next pass.
            if (location == null)
            {
                Thread.Sleep(100);
                continue;
            }
            // The work coordinates are stored as text and default to "0", which gives the point
            // 0,0 when none are stored.
            var workLat = Double.Parse(Preferences.Default.Get("workLatitude", "0"));
            var workLong = Double.Parse(Preferences.Default.Get("workLongititude", "0"));
            Location workLocation = new Location(workLat, workLong);            
            // Great-circle distance in kilometres from the current position to the work location.
            var d = Location.CalculateDistance(location, workLocation, DistanceUnits.Kilometers);
            // One reading is taken per minute; the delay does not take ct, so a cancel is noticed
            // only when the minute ends.
            await Task.Delay(60000);
        }
    }
    async public void DoWork(object sender, EventArgs e)
    {
        // The button stays disabled while the request runs, so a second tap can't send a second
        // toggle.
        Work.IsEnabled = false;
        Work.Text = "... arbejder ...";
        try
        {

            // Make request to server, pass token
            string token = Preferences.Default.Get("token", "");
            // The requested state is the opposite of the stored one: a stored "0" sends
            // StartStop=1, and a stored "1" sends StartStop=0.
            string working = Flip(Preferences.Default.Get("Working", "0"));
            Location location = await Geolocation.GetLocationAsync();
            var latitude = 0.0;
            var longitude = 0.0;
            // Without a position fix the request is still sent, with 0.0 for both coordinates.
            if (location != null)
            {
                latitude = location.Latitude;
                longitude = location.Longitude;
            }

            using HttpClient httpClient = new();
            httpClient.BaseAddress = new Uri(Preferences.Default.Get("webservice", "xcv"));
            using (HttpResponseMessage response = await httpClient.GetAsync($"Work/SetWork?token={token}&StartStop={working}" +
                $"&latitude={latitude.ToString()}&longitude={longitude.ToString()}"))
            {
                if (response.IsSuccessStatusCode)
                {
                    using (StreamReader reader = new(await response.Content.ReadAsStreamAsync()))
                    {
                        var content = reader.ReadToEnd();
                        var jsonObj = System.Text.Json.Nodes.JsonNode.Parse(content);
                        var returnVal = jsonObj.Root["Message"].ToString();
                        // The flag is stored only when the service answers "ok"; any other message
                        // leaves it as it was, and the reset below restores the button.
                        if (returnVal.ToLower() == "ok")
                        {
                            Preferences.Default.Set("Working", working);
                            SetWorkBtn(working);
                            if (working == "1")
                            {
                                // The start is shown as the phone's local time in day-month-year
                                // hours:minutes form.
                                Tid.Text = "Arbejdstid startet " + DateTime.Now.ToString("dd-MM-yyyy HH:mm");
                            }
                            else
                            {
                                Tid.Text = "";
                            }
                        }
                    }
                }
                else
                {
                    output.Text = "Fejl under update";
                }
            }

        }
        catch (Exception ex)
        {
            // Any failure, including network or JSON errors, is shown in an alert, and the button
            // shows the stored state and is enabled again below.
            await DisplayAlert("Fejl", ex.Message, "Ok");
        }
        SetWorkBtn(Preferences.Default.Get("Working", "0"));
        Work.IsEnabled = true;
    }

    async public void DoBreak(object sender, EventArgs e)
    {
        // The button stays locked, as in DoWork, until the request ends.
        Break.IsEnabled = false;
        Break.Text = " .... vent et øjeblik";
        try
        {
            // Make request to server, pass token
            string token = Preferences.Default.Get("token", "");
            // Uses the same toggle as DoWork, applied to the break flag.
            string atBreak = Flip(Preferences.Default.Get("atBreak", "0"));
            Location location = await Geolocation.GetLocationAsync();
            var latitude = 0.0;
            var longitude = 0.0;
            if (location != null)
            {
                latitude = location.Latitude;
                longitude = location.Longitude;
            }
            using HttpClient httpClient = new();
            httpClient.BaseAddress = new Uri(Preferences.Default.Get("webservice", "xcv"));
            using HttpResponseMessage response = await httpClient.GetAsync($"Work/SetBreak?token={token}&StartStop={atBreak}" +
                $"&latitude={latitude.ToString()}&longitude={longitude.ToString()}");
            if (response.IsSuccessStatusCode)
            {
                using (StreamReader reader = new(await response.Content.ReadAsStreamAsync()))
                {
                    var content = reader.ReadToEnd();
                    var jsonObj = System.Text.Json.Nodes.JsonNode.Parse(content);
                    var returnVal = jsonObj.Root["Message"].ToString();
                    // Only an "ok" reply stores the new break flag; SetBreakBtn below then shows
                    // either the new state or the unchanged one.
                    if (returnVal.ToLower() == "ok")
                    {
                        Preferences.Default.Set("atBreak", atBreak);
                        SetBreakBtn(atBreak);
                    }
                }
            }
            else
            {
                output.Text = "Fejl under opdatering af status";
            }
        }
        catch (Exception ex)
        {
            // As in DoWork, a failed call is shown in an alert, and the button shows the stored
            // state and is enabled again below.
            await DisplayAlert("Fejl", ex.Message, "Ok");
        }
        SetBreakBtn(Preferences.Default.Get("atBreak", "0"));
        Break.IsEnabled = true;

    }


    async public void ManReg(object sender, EventArgs e)
    {
        // Pushes a new Views.ManReg page onto this page's navigation stack.
        await Navigation.PushAsync(new Views.ManReg());
    }
}
