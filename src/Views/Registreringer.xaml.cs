using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using MauiApp1.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace MauiApp1.Views;

public partial class Registreringer : ContentPage
{
	public Registreringer() 
	{
		InitializeComponent();
	}
	protected override void OnAppearing()
	{
		base.OnAppearing();

		// Reloads on each appearance, so edits made on the pushed page show on return.
		GetWork();

		if (Preferences.Default.Get("token", "") != "")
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

	public async void DeleteReg(object sender, EventArgs e)
	{
		var menuItem = sender as SwipeItem;
        if (menuItem == null)
            return;

        // Get the registration this context menu relates to
        var obj = menuItem.BindingContext as Tider;
        if (obj == null)
            return;

		// An entry is two service records, start and end, with separate ids; a failed first delete
		// alerts and the second still runs.
		await SletOldReg(obj.StartId); // Delete StartId
		await SletOldReg(obj.EndId);   // Delete EndId
		
		GetWork();
	}
	
	private async Task SletOldReg(int id)
	{
		string token = Preferences.Get("token", "");
		try
		{
			using var client = new HttpClient();
			// With no stored address the Uri constructor throws, which the catch shows as an
			// alert.
			client.BaseAddress = new Uri(Preferences.Get("webservice", "xcv"));

			using (HttpResponseMessage response = await client.GetAsync("Work/DeleteWork" + "?token=" + token + "&id=" + id))
			{
				if (response.IsSuccessStatusCode)
				{
					using (StreamReader sr = new StreamReader(await response.Content.ReadAsStreamAsync()))
					{
						sr.ReadToEnd();
					}
				}
				else
				{
					await DisplayAlert("Fejl", "Fejl under sletning", "Ok");
				}
			}
		}
		catch (Exception ex)
		{
			await DisplayAlert("Fejl", ex.Message, "Ok");
		}
	}
	
	public async void Opdater(object sender, EventArgs e)
	{
		GetWork();
	}
	
	public async void GetWork()
	{
		List<Tider> timer = new List<Tider>();

		// Options to control the conversion between JSON and List<Tider>
		JsonSerializerOptions serializerOptions = new JsonSerializerOptions
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			WriteIndented = true
		};
		
		string token = Preferences.Get("token", "");
		
		// Without a token the list keeps what it showed before.
		if (token != "")
		{
			try
			{
				using var client = new HttpClient();
				client.BaseAddress = new Uri(Preferences.Get("webservice", "xcv"));

				using (HttpResponseMessage response = await client.GetAsync("Work/ListWork" + "?token=" + token))
				{
					if (response.IsSuccessStatusCode)
					{
						// Read the response as a string.
						// The body is a quoted JSON string, e.g. "[{\"startId\":4}]"; reading it as a
						// JSON string leaves the array, and camel case maps startId to StartId.
						string json = JsonSerializer.Deserialize<string>(await response.Content.ReadAsStringAsync());
						timer = JsonSerializer.Deserialize<List<Tider>>(json, serializerOptions);

						// Theme bug i farve i database
						if (timer != null && Application.Current.RequestedTheme == AppTheme.Dark)
						{
							foreach (Tider item in timer)
							{
								// Only the exact value "White" changes.
								if (item.Color == "White")
								{
									item.Color = "Black";
								}
							}
						}

						// Assign the list of Tider to the ListView control
						lstArbejde.ItemsSource = timer;
					}
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert("Fejl", ex.Message, "Ok");
			}
		}
	}

	void lstArbejde_ItemTapped(System.Object sender, Microsoft.Maui.Controls.ItemTappedEventArgs e)
	{
		// ItemsSource is always a List<Tider>, so the cast holds.
		Tider t = (Tider)e.Item;
		
		// Creates a ManRegModel object from the selected registration
		ManRegModel registrering = new ManRegModel()
		{
			StartDato = t.Start,
			StartTid = t.Start.TimeOfDay,
			SlutDato = t.End,
			SlutTid = t.End.TimeOfDay,
			StartId = t.StartId,
			SlutId = t.EndId,
			Syg = t.Syg
		};

		// Use PushAsync to display ManReg with the selected registration
		Navigation.PushAsync(new ManReg(registrering));
		
	}
}
