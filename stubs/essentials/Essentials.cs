// Stand-in for Xamarin.Essentials' platform side on the stand-in device: the browser, clipboard and
// share sheet the app calls show on the device's screen. It takes the place of the package's
// netstandard build, which only throws, at run time.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            StandIn.Device.Current.Show("browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            StandIn.Device.Current.Show("clipboard: " + text);
            return Task.CompletedTask;
        }
    }

    public class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            StandIn.Device.Current.Show("share sheet: " + request.Title + " " + request.Uri);
            return Task.CompletedTask;
        }
    }
}
