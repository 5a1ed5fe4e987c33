/*
 * Custom renderer for every Xamarin.Forms WebView on Android. On each property change it turns on
 * JavaScript and pinch zoom while hiding the on-screen zoom buttons, then runs the base handling.
 */
using Android.Content;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using Android.Webkit;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(red.teltavex.ar.Droid.WebViewRendererImpl))]

namespace red.teltavex.ar.Droid
{
    public class WebViewRendererImpl : WebViewRenderer
    {

        public WebViewRendererImpl(Context context) : base(context) {}

        protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            if (Control != null) {

                // The check means the zoom settings are written only when built-in zoom is off.
                if(!Control.Settings.BuiltInZoomControls){
                    Control.Settings.BuiltInZoomControls = true;
                    Control.Settings.DisplayZoomControls = false;
                }
                Control.Settings.JavaScriptEnabled  = true;
            }

            base.OnElementPropertyChanged (sender, e);
        }

    }
}
