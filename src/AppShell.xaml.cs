namespace MauiApp1;
public partial class AppShell : Shell
{
	public AppShell()
	{
		InitializeComponent();
		// Views/Login goes to "MainPage" after a good login; Shell takes only registered page routes.
		Routing.RegisterRoute("MainPage", typeof(MainPage));
	}
}
