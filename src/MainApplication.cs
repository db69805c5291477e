/*
 * Android application entry point; the runtime creates it through the handle constructor, and it
 * gets the MAUI app from MauiProgram.
 */
using Android.App;
using Android.Runtime;
using Microsoft.Maui.Hosting;

namespace MauiApp1
{
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }
        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

    }
}
