/*
 * Dependency-service implementation that starts ARHostActivity from shared code. It passes the
 * page type as its enum name and the scene URL as intent extras.
 */
using Android.App;
using Android.Content;
using Xamarin.Forms;
using red.teltavex.ar.Models;

[assembly: Dependency(typeof(red.teltavex.ar.Droid.BaseAppImpl))]

namespace red.teltavex.ar.Droid
{
    public class BaseAppImpl : IBaseApp
    {
        public void Show(EnumPageType enumPageType, string sceneUrl)
        {
            // Needs MainActivity.Instance to have been set by MainActivity.OnCreate.
            Intent intent = new Intent(MainActivity.Instance, typeof(ARHostActivity));
            intent.PutExtra("PageType", enumPageType.ToString());
            intent.PutExtra("SceneUrl", sceneUrl);

            MainActivity.Instance.StartActivity(intent);
        }
    }
}
