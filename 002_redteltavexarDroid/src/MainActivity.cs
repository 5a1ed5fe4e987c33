/*
 * Starts Xamarin.Forms and exposes the running activity through a static Instance, so other
 * platform code can start activities from it. It also completes a pending image-pick task. When a
 * result with request code PickImageId arrives, OnActivityResult completes
 * PickImageTaskCompletionSource, which must have been assigned before the pick was started.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace red.teltavex.ar.Droid
{
    [Activity (Label = "@string/app_name", Theme = "@style/MainTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Assigned in OnCreate and null until the first MainActivity is created.
        /// </summary>
        public static MainActivity Instance;

        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { set; get; }
        public static readonly int PickImageId = 1000;

        protected override void OnCreate (Bundle savedInstanceState)
        {
            // The tab bar and toolbar layouts must be set before base.OnCreate, which inflates
            // them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate (savedInstanceState);



            // Set before LoadApplication, so shared code that runs during startup can already
            // reach this activity.
            Instance = this;
            Xamarin.Forms.Forms.Init (this, savedInstanceState);

            LoadApplication (new App());
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            if (requestCode == PickImageId)
            {
                // A cancelled pick or missing data completes with null. Otherwise the awaiting
                // caller receives the open stream, or the error that opening it raised.
                if ((resultCode == Android.App.Result.Ok) && (intent?.Data != null))
                {
                    Android.Net.Uri uri = intent.Data;
                    try
                    {
                        Stream stream = ContentResolver.OpenInputStream(uri);

                        // Set the Stream as the completion of the Task
                        PickImageTaskCompletionSource.SetResult(stream);
                    }
                    catch (Exception e)
                    {
                        PickImageTaskCompletionSource.SetException(e);
                    }
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }
    }
}
