/*
 * Launcher activity shown in landscape with the splash theme; it starts MainActivity at once and,
 * with NoHistory, is not kept on the back stack.
 */
using Android.App;
using Android.Content;

namespace red.teltavex.ar.Droid
{
    [Activity(Label = "@string/app_name", Theme = "@style/SplashTheme", MainLauncher = true, NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(new Intent(this, typeof(MainActivity)));
        }
    }
}
