namespace MauiApp1.Views;

public partial class Indstillinger : ContentPage
{
	public Indstillinger()
	{
		InitializeComponent();
	}
	protected override void OnAppearing()
	{
		base.OnAppearing();
		// The web service's base address that every page reads.
		Webservice.Text = Preferences.Default.Get("webservice", "");
	}
	public void Gem(object sender, EventArgs e)
	{
		Preferences.Default.Set("webservice", Webservice.Text);
	}
}
