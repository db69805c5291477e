/*
 * Handles sign-in and sign-out against a web service, remembering the last user name and password
 * between runs. The constructor fills the fields from Preferences and SecureStorage. If a token is
 * already stored, it locks the fields and puts the single button into logout mode. DoLogin reads
 * the button's CommandParameter to either post the credentials and store the returned token, or
 * send the stored token to logout and remove it. The stored token and the CommandParameter
 * together hold the page's logged-in state.
 */
using MauiApp1.Models;
using System.Text.Json.Nodes;

namespace MauiApp1.Views;

public partial class Login : ContentPage
{

	public Login()
	{
		InitializeComponent();
        if (Preferences.Default.ContainsKey("username"))
        {
			Bruger.Text = Preferences.Default.Get<string>("username", "");
        }
        // LoadPassword is async void, so the constructor continues before the password field is
        // filled.
        LoadPassword();
        if (Preferences.Default.ContainsKey("token"))
        {
            Bruger.IsEnabled = false;
            Kode.IsEnabled = false;
            btnLogin.Text = "Logout";
            btnLogin.CommandParameter = "logout";
        }

    }

    private async void LoadPassword()
    {
        try
        {
            // A password still held in plain Preferences is moved into SecureStorage once and the
            // old key is removed, so later runs read it only from SecureStorage.
            if (Preferences.Default.ContainsKey("password"))
            {
                await SecureStorage.Default.SetAsync("password", Preferences.Default.Get<string>("password", "") ?? "");
                Preferences.Default.Remove("password");
            }
            // A null result leaves the field untouched, and any storage exception is caught and
            // ignored.
            string? stored = await SecureStorage.Default.GetAsync("password");
            if (stored != null)
            {
                Kode.Text = stored;
            }
        }
        catch (Exception)
        {
        }
    }

    private static async Task SavePassword(string pass)
    {
        try
        {
            await SecureStorage.Default.SetAsync("password", pass ?? "");
        }
        catch (Exception)
        {
        }
    }

    public async void DoLogin(object sender, EventArgs e)
    {
        string user = Bruger.Text, pass = Kode.Text;
        // Credentials are saved before the request, so they are remembered even when the login
        // fails.
        Preferences.Default.Set("username", user);
        await SavePassword(pass);

		Button btn = (Button)sender;

		try
		{
            // If the webservice preference is unset, "urlnotset" is not an absolute URI, so the
            // Uri constructor throws and the catch shows the alert.
            using var httpClient = new HttpClient
            {
                BaseAddress = new Uri(Preferences.Default.Get<string>("webservice","urlnotset")),
            };
            // Only "login" takes this branch; any other parameter is treated as logout.
            if ((string)btn.CommandParameter == "login")
            {
                // The user name and password go in the request body, so they stay out of the address.
                using (var response = await httpClient.PostAsync("login/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = user ?? "", ["password"] = pass ?? "" })))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (var data = new StreamReader(await response.Content.ReadAsStreamAsync()))
                        {
                            JsonNode? json = JsonNode.Parse(data.ReadToEnd());
                            // Only a result of "Ok" stores the token and switches the page to
                            // logout mode.
                            if (json.Root["result"].ToString() == "Ok")
                            {
                                Preferences.Default.Set("token", json.Root["token"].ToString());
                                Bruger.IsEnabled = false;
                                Kode.IsEnabled = false;
                                Message.Text = "";
                                btnLogin.Text = "Logout";
                                btnLogin.CommandParameter = "logout";
                                Shell.Current.GoToAsync("MainPage");
                            }
                            else
                            {
                                Message.Text = "Fejl under login";
                            }
                        }
                    }
                }
            }
            else
            {
                string token = Preferences.Default.Get<string>("token", "");
                using (var response = await httpClient.GetAsync("login/logout?token=" + token))
                {
                    // A failing status leaves the token and fields unchanged, so logout can be
                    // tried again.
                    if (response.IsSuccessStatusCode)
                    {
                        Bruger.IsEnabled = true;
                        Kode.IsEnabled = true;
                        btnLogin.Text = "Login";
                        btnLogin.CommandParameter = "login";
                        Preferences.Default.Remove("token");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Fejl", ex.Message, "Ok");
        }
    }
}
