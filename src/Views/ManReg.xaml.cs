/*
 * Lets the user enter a manual work registration as a start and end date-time, with sick and
 * day-off flags, and sends it to the web service whose address is stored in Preferences. On a page
 * opened without a model, OnAppearing fills in default dates and times. If the user is marked as
 * working, it also loads the open start registration into the binding context. Gem combines the
 * pickers into two timestamps and remembers the chosen times. It then asks the service to delete
 * any earlier registration ids held by the bound model, submits the new pair, and returns to the
 * previous page on success. Preferences supply the token, username, service address, working flag
 * and last-used times.
 */
using MauiApp1.Models;
using System.Globalization;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using System.Text.Json;


namespace MauiApp1.Views;

public partial class ManReg : ContentPage
{
    /// <summary>
    /// True when the page was opened without a model, so OnAppearing must fill in default dates and
    /// times and may load an active start registration.
    /// </summary>
    private Boolean _setDefault;
    public ManReg()
    {
        InitializeComponent();
        Status.Text = "";
        _setDefault = true;

    }
    /// <summary>
    /// Opens the page for an existing registration; the model becomes the binding context and
    /// defaults are skipped so its values are kept.
    /// </summary>
    public ManReg(ManRegModel registrering)
    {
        InitializeComponent();
        Status.Text = "";
        BindingContext = registrering;
        _setDefault = false;
    }
    protected async override void OnAppearing()
    {
        base.OnAppearing();
        // An empty token marks the user as not logged in, both for the lookup below and for the
        // user label.
        string token = Preferences.Default.Get("token", "");
        if (_setDefault)
        {
            StartDato.Date = DateTime.Now;
            // The end date is taken from now plus eight hours, so an evening start rolls the end
            // date over to the next day.
            SlutDato.Date = System.DateTime.Now.AddHours(8);
            string STimeStr = Preferences.Default.Get("StartTid", "");
            string SlTimeStr = Preferences.Default.Get("SlutTid", "");

            // Times saved by an earlier Gem were written with TimeSpan.ToString, so TimeSpan.Parse
            // reads them back, e.g. "07:30:00".
            if (STimeStr != "") StartTid.Time = TimeSpan.Parse(STimeStr);
            if (SlTimeStr != "") SlutTid.Time = TimeSpan.Parse(SlTimeStr);
            // Hent aktive pålogning
            if (Preferences.Default.Get("Working", "0") == "1" && token != "")
            {
                try
                {
                    using HttpClient httpClient = new HttpClient();
                    httpClient.BaseAddress = new Uri(Preferences.Default.Get("webservice", "xcv"));
                    // The token goes as a query parameter; the JSON answer holds Message,
                    // ReturnVal and Id.
                    using (HttpResponseMessage response = await httpClient.GetAsync($"Work/GetWorkStart?token=" + token))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            using (var streamReader = new StreamReader(await response.Content.ReadAsStreamAsync()))
                            {
                                var json = JsonNode.Parse(streamReader.ReadToEnd());
                                // Only a Message of "ok", in any letter case, is used; any other
                                // answer leaves the binding context unchanged.
                                if (json.Root["Message"].ToString().ToLower() == "ok")
                                {
                                    string DatoTid = json.Root["ReturnVal"].ToString();
                                    ManRegModel m = new ManRegModel();
                                    m.StartId = Int32.Parse(json.Root["Id"].ToString());
                                    var format = "dd-MM-yyyy HH:mm"; 
                                    var culture = new CultureInfo("da-DK"); 
                                    // ReturnVal is read as day-month-year with a 24-hour time, so
                                    // "03-04-YYYY 07:30" means the 3rd of April at 07:30, which is
                                    // then split into the model's date and time.
                                    var dateTime = DateTime.ParseExact(DatoTid, format, culture);
                                
                                    m.StartDato = dateTime.Date;
                                    m.StartTid = dateTime.TimeOfDay;
                                    // Replacing the binding context lets Gem see this StartId and
                                    // delete that start registration before saving the new one.
                                    BindingContext = m;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Network, parsing and format errors are shown as an alert instead of ending
                    // the page.
                    await DisplayAlert("Fejl", ex.Message, "Ok");
                }
            }
        }
        Status.Text = "";
        // The user label shows the stored username when a token exists, or a red warning
        // otherwise.
        if (token != "")
        {
            user.Text = Preferences.Default.Get("username", "");
            user.BackgroundColor = Colors.Transparent;
        }
        else
        {
            user.Text = "Ikke logget ind!";
            user.BackgroundColor = Colors.Red;
        }
    }
  
    /// <summary>
    /// Sends a delete request for one registration id together with the token; errors are shown as
    /// an alert.
    /// </summary>
    private async void SletOldReg(int id)
    {
        string token = Preferences.Default.Get("token", "");
        try
        {
            using HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(Preferences.Default.Get("webservice", "xcv"));
            using (HttpResponseMessage response = await httpClient.GetAsync($"Work/DeleteWork?token=" + token+"&id=" + id.ToString()))
            {
                if (response.IsSuccessStatusCode)
                {
                    using (var streamReader = new StreamReader(await response.Content.ReadAsStreamAsync()))
                    {
                        var jsonString = streamReader.ReadToEnd();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Fejl", ex.Message, "Ok");
        }
     }
    public async void Gem(object sender, EventArgs e)
    { 
        DateTime Start = StartDato.Date.Value; 
        DateTime Slut  = SlutDato.Date.Value;
        TimeSpan StartT = StartTid.Time.Value;
        TimeSpan SlutT = SlutTid.Time.Value;
        // Each picker date is combined with its time, e.g. a start date plus 07:30 gives 07:30 on
        // that day.
        DateTime StartTot = Start.Add(StartT); 
        DateTime SlutTot = Slut.Add(SlutT);
        Boolean syg = Syg.IsChecked;
        Boolean fri = Fri.IsChecked;
        // The chosen times are stored so the next fresh page starts with them.
        Preferences.Default.Set("StartTid", StartT.ToString());
        Preferences.Default.Set("SlutTid", SlutT.ToString());
        // Slet først evt tidligere registrering udført på mobilen
        if (((ManRegModel)BindingContext).StartId > 0)
        {
            // Earlier start and end registrations are removed by their own ids before the new pair
            // is sent.
            SletOldReg(((ManRegModel)BindingContext).StartId);
            
        }
        if (((ManRegModel)BindingContext).SlutId > 0)
        {
            SletOldReg(((ManRegModel)BindingContext).SlutId);

        }

        try
        {
            string token = Preferences.Default.Get("token", "");
            if (token != "")
            {
                // Status first shows the start timestamp being sent; later messages are appended
                // to it.
                Status.Text = StartTot.ToString("dd-MM-yyyy-HH-mm");
                using HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(Preferences.Default.Get("webservice", "xcv"));
                // Both timestamps are sent as dd-MM-yyyy-HH-mm, e.g. 07:30 ends in "-07-30", and
                // the flags as True or False from bool.ToString.
                using (HttpResponseMessage response = await httpClient.GetAsync($"Work/SetManWork?token=" + token + "&Start=" + StartTot.ToString("dd-MM-yyyy-HH-mm") + "&Slut=" + SlutTot.ToString("dd-MM-yyyy-HH-mm") + "&syg=" + syg.ToString() + "&fri=" + fri.ToString()))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        Stream stream = await response.Content.ReadAsStreamAsync();
                        using (var streamReader = new StreamReader(stream))
                        {
                            var jsonString = streamReader.ReadToEnd();

                            // Convert to JSON object
                            JsonNode? json = JsonNode.Parse(jsonString);
                            if (json.Root["Message"].ToString().ToLower() == "ok")
                            {

                                Status.Text += "Registreringer gemt";
                                // Clearing the working flag stops the next fresh page from loading
                                // a start registration.
                                Preferences.Default.Set("Working", "0");
                                // The page returns to the previous one only after the server
                                // confirms the save.
                                await Navigation.PopAsync(true);
                            }

                        }
                    }
                    else
                    {
                        // On an HTTP error status, the response text is appended to the status
                        // line.
                        Status.Text += "Fejl under update. " + await response.Content.ReadAsStringAsync();

                    }
                }
            }
            else
            {
                Status.Text = "Token ikke fundet! Login ind igen.";

            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Fejl", ex.Message, "Ok");
        }
    }  
}
