// Stand-in for Mono.Android's activities, contexts and intents, and the support libraries' activity
// helpers, run by the stand-in device (StandIn.Device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        private readonly Dictionary<int, View> views = new Dictionary<int, View>();
        public Intent Intent { get; internal set; }
        public bool IsFinishing { get; private set; }
        internal bool Resumed;
        internal IEnumerable<View> Views => views.Values;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { Resumed = true; }
        protected virtual void OnPause() { Resumed = false; }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            IsFinishing = true;
            StandIn.Device.Current.Finished(this);
        }

        /// <summary>Inflates the app's layout file named by the Resource.Layout field of that id.</summary>
        public void SetContentView(int layoutResId)
        {
            views.Clear();
            foreach (var view in StandIn.Device.Current.Inflate(this, layoutResId))
                views[view.Id] = view;
        }

        public T FindViewById<T>(int id) where T : View => views.TryGetValue(id, out var view) ? (T)view : null;

        public Permission CheckSelfPermission(string permission) => StandIn.Device.Current.CheckPermission(permission);
        public void RequestPermissions(string[] permissions, int requestCode) => StandIn.Device.Current.RequestPermissions(this, permissions, requestCode);
        public bool ShouldShowRequestPermissionRationale(string permission) => StandIn.Device.Current.ShouldShowRationale(permission);

        internal void Create(Bundle bundle) => OnCreate(bundle);
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class AlertDialog
    {
        public string Message { get; private set; }
        public string PositiveText { get; private set; }
        private EventHandler<DialogClickEventArgs> positive;

        internal void ClickPositive() => positive?.Invoke(this, new DialogClickEventArgs());

        public class Builder
        {
            private readonly AlertDialog dialog = new AlertDialog();
            public Builder(Context context) { }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.PositiveText = text;
                dialog.positive = handler;
                return this;
            }
            public AlertDialog Show()
            {
                StandIn.Device.Current.ShowDialog(dialog);
                return dialog;
            }
        }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs { }

    public class Context : Java.Lang.Object
    {
        public string PackageName => StandIn.Device.Current.PackageName;
        public Res.AssetManager Assets { get; } = new Res.AssetManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public void StartActivity(Intent intent) => StandIn.Device.Current.StartActivity(intent);

        /// <summary>Only the window service: it tells the display's rotation.</summary>
        public Java.Lang.Object GetSystemService(string name) => name == "window" ? new WindowManager() : null;

        private class WindowManager : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public class Intent : Java.Lang.Object
    {
        public Type Component { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; set; }
        /// <summary>
        /// Never null here, whereas Android's Intent.Extras is null until an extra is put.
        /// </summary>
        public Bundle Extras { get; } = new Bundle();

        public Intent(Context context, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent() { }

        public Intent PutExtra(string name, string value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }
    }

    public class ContentResolver
    {
        /// <summary>Opens the file a file: Uri names.</summary>
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(new System.Uri(uri.ToString()).LocalPath);
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        /// <summary>Reads the app's Assets/ folder.</summary>
        public Stream Open(string fileName)
        {
            string path = Path.Combine(StandIn.Device.Current.AppFolder, "Assets", fileName);
            if (!File.Exists(path))
                throw new Java.IO.IOException(fileName);
            return File.OpenRead(path);
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;
        private Uri(string text) { this.text = text; }
        public static Uri Parse(string text) => new Uri(text);
        /// <summary>
        /// Joins the parts as given; Android's Uri.FromParts encodes the scheme-specific part and
        /// the fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;
    }

    public class Looper
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Posts to the device's one main thread.</summary>
    public class Handler
    {
        /// <summary>
        /// The looper is ignored, so every handler posts to the device's main thread; Android posts
        /// to the given looper's thread.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Java.Lang.IRunnable runnable) { StandIn.Device.Current.MainThread.Post(runnable.Run); return true; }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public static class JavaObjectExtensions
    {
        /// <summary>
        /// A plain C# cast here, which throws InvalidCastException when the C# types don't match;
        /// Xamarin's JavaCast checks the Java type and can wrap the object as an interface that its
        /// C# class does not implement.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) => (T)(object)instance;
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }

        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => activity.ShouldShowRequestPermissionRationale(permission);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => StandIn.Device.Current.CheckPermission(permission);
    }
}
