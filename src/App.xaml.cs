/*
 * Starts the app with AppShell as its main page and sizes each new window to 320 by 850.
 */
namespace MauiApp1;
public partial class App : Application
{
	public App()
	{
		InitializeComponent();
		MainPage = new AppShell();
        
        
    }	
	protected override Window CreateWindow(IActivationState activationState)
	{
		var window = base.CreateWindow(activationState);
		const int newWidth = 320;
		const int newHeight = 850;

		window.Width = newWidth;
		window.Height = newHeight;

		return window;
	}

}
