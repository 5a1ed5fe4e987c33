// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init installs
// the platform services, system resources and the registrations; FormsAppCompatActivity shows the
// application's pages on the device; WebViewRenderer puts a Forms WebView on an Android WebView.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(Xamarin.Forms.Platform.Android.WebViewRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            IsInitialized = true;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            // The idiom is always Phone in this stub, whereas Xamarin.Forms picks Phone or Tablet
            // from the device's screen size.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new Platform.Android.ScreenInfo();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
        global::Android.Views.View View { get; }
    }

    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application) => StandIn.Device.Current.Forms.Load(this, application);

        /// <summary>The back button goes to the top modal page, else to the main page; what they
        /// leave unhandled pops the modal or closes the activity.</summary>
        public override void OnBackPressed()
        {
            if (StandIn.Device.Current.Forms.BackButtonPressed())
                return;
            base.OnBackPressed();
        }
    }

    public class WebViewRenderer : IVisualElementRenderer
    {
        public global::Android.Webkit.WebView Control { get; private set; }
        public Xamarin.Forms.WebView Element { get; private set; }
        public global::Android.Views.View View => Control;
        private readonly Context context;

        public WebViewRenderer(Context context) { this.context = context; }

        public void SetElement(VisualElement element)
        {
            Element = (Xamarin.Forms.WebView)element;
            Control = new global::Android.Webkit.WebView(context);
            Load();
            Element.PropertyChanged += (sender, e) => OnElementPropertyChanged(sender, e);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Xamarin.Forms.WebView.SourceProperty.PropertyName)
                Load();
        }

        private void Load()
        {
            if (Element.Source is HtmlWebViewSource html)
                Control.LoadDataWithBaseURL(html.BaseUrl, html.Html, "text/html", "UTF-8", null);
            else if (Element.Source is UrlWebViewSource url)
                Control.LoadUrl(url.Url);
        }
    }

    internal class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(StandIn.Device.ScreenWidth, StandIn.Device.ScreenHeight);
        public override Size ScaledScreenSize => new Size(StandIn.Device.ScreenWidth / ScalingFactor, StandIn.Device.ScreenHeight / ScalingFactor);
        /// <summary>
        /// Fixed at 3 in this stub, where Xamarin.Forms reads the display density; with the 1080 by
        /// 1920 screen that gives 360 by 640 scaled units.
        /// </summary>
        public override double ScalingFactor => 3;
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary in this stub, whereas Xamarin.Forms fills it with the Device.Styles
        /// entries such as the title and body styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    internal class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient client = new HttpClient();
        public bool IsInvokeRequired => Thread.CurrentThread != StandIn.Device.Current.MainThread.Thread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light in this stub, where Xamarin.Forms reads the system's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => StandIn.Device.Current.MainThread.Post(action);
        public Ticker CreateTicker() => new DeviceTicker();
        /// <summary>All the app's assemblies, as an Android app has them all loaded from the start.</summary>
        public Assembly[] GetAssemblies()
        {
            var pending = new System.Collections.Generic.Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var seen = new System.Collections.Generic.HashSet<string>(pending.Select(a => a.GetName().Name));
            while (pending.Count > 0)
                foreach (var name in pending.Dequeue().GetReferencedAssemblies().Where(n => seen.Add(n.Name)))
                    try { pending.Enqueue(Assembly.Load(name)); } catch (IOException) { }
            return AppDomain.CurrentDomain.GetAssemblies();
        }
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, _ => 14
        };
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => client.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();
        /// <summary>
        /// Only notes the address among the device's events, where Xamarin.Forms starts a view
        /// intent that opens the browser.
        /// </summary>
        public void OpenUriAction(Uri uri) => StandIn.Device.Current.Show("browser: " + uri);
        public void QuitApplication() => StandIn.Device.Current.Top?.Finish();
        /// <summary>
        /// A fixed 100 by 20 whatever the view and constraints, where Xamarin.Forms measures the
        /// native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        /// <summary>The app's private storage, in the device's data folder.</summary>
        private class AppStorage : IIsolatedStorageFile
        {
            private static string Full(string path) => Path.Combine(StandIn.Device.Current.DataFolder, "isolated", path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }

        private class DeviceTicker : Ticker
        {
            private Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => StandIn.Device.Current.MainThread.Post(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }
    }
}
