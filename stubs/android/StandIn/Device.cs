// The stand-in Android device: it launches the app's MainLauncher activity, keeps the activity
// stack, permissions, dialogs and the app's data folder, runs typed commands on its main thread and
// prints the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace StandIn
{
    public sealed class Device
    {
        public const int ScreenWidth = 1080;
        public const int ScreenHeight = 1920;
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public static Device Current { get; private set; }

        public MainThread MainThread { get; } = new MainThread();
        public ArWorld World { get; } = new ArWorld();
        public Google.AR.Core.Session Session { get; internal set; }
        public string DataFolder { get; }
        public string AppFolder { get; }
        public string PackageName { get; }
        public List<Activity> Activities { get; } = new List<Activity>();
        public Activity Top => Activities.LastOrDefault();
        public FormsScreen Forms { get; } = new FormsScreen();

        private readonly Assembly app;
        private readonly HashSet<string> declaredPermissions;
        private readonly HashSet<string> grantedPermissions = new HashSet<string>();
        private readonly Dictionary<string, int> denials = new Dictionary<string, int>();
        private readonly List<AlertDialog> dialogs = new List<AlertDialog>();
        private readonly List<string> events = new List<string>();
        private (Activity activity, string[] permissions, int requestCode)? permissionRequest;

        /// <summary>A device with the app of that assembly installed, its data kept in dataFolder.</summary>
        public Device(Assembly app, string dataFolder)
        {
            this.app = app;
            AppFolder = Path.GetDirectoryName(app.Location);
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            var manifest = XDocument.Load(Path.Combine(AppFolder, "Properties", "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            declaredPermissions = manifest.Elements("uses-permission").Select(e => (string)e.Attribute(AndroidNs + "name")).ToHashSet();
        }

        public bool WaitingOnUser => permissionRequest != null || dialogs.Count > 0 || Forms.Alerts.Count > 0;

        /// <summary>Starts the app from its launcher: the activity marked MainLauncher.</summary>
        public string Launch()
        {
            Current = this;
            // The app's files dir: Environment.SpecialFolder.LocalApplicationData reads it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(new Intent(null, launcher));
            return Settle();
        }

        public void Show(string line) => events.Add(line);

        /// <summary>Runs one typed command, then the main thread until it is idle, and returns the screen.</summary>
        public string Run(string command)
        {
            Current = this;
            string[] words = command.Trim().Split(' ', 2);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            MainThread.Post(() => Execute(words[0], argument));
            return Settle();
        }

        private void Execute(string verb, string argument)
        {
            switch (verb)
            {
                case "grant":
                case "deny":
                    AnswerPermission(verb == "grant");
                    break;
                case "frame":
                    foreach (var surface in Top?.Views.OfType<Android.Opengl.GLSurfaceView>().Where(s => s.Running) ?? Enumerable.Empty<Android.Opengl.GLSurfaceView>())
                        surface.DrawFrame();
                    break;
                case "js":
                    CallBridge(argument);
                    break;
                case "back" when permissionRequest != null:
                    // Backing out of the permission dialog denies.
                    AnswerPermission(false);
                    break;
                case "back":
                    Top?.OnBackPressed();
                    break;
                case "tap" when dialogs.Count > 0:
                    var dialog = dialogs.FirstOrDefault(d => d.PositiveText == argument);
                    if (dialog == null)
                        Show("no button " + argument);
                    else
                    {
                        dialogs.Remove(dialog);
                        dialog.ClickPositive();
                    }
                    break;
                case "tap" when !(Top is Xamarin.Forms.Platform.Android.FormsAppCompatActivity):
                    var view = Top?.Views.FirstOrDefault(v => v.IdName == argument);
                    if (view == null)
                        Show("nothing to tap: " + argument);
                    else
                        view.PerformClick();
                    break;
                default:
                    if (Top is Xamarin.Forms.Platform.Android.FormsAppCompatActivity)
                        Forms.Execute(verb, argument);
                    else
                        Show("unknown command here: " + verb);
                    break;
            }
        }

        /// <summary>The page calling a method of the WebView's JavaScript interface: js NAME ARGS.</summary>
        private void CallBridge(string argument)
        {
            var webView = Top?.Views.OfType<Android.Webkit.WebView>().FirstOrDefault(w => w.JavascriptInterfaces.Count > 0);
            if (webView == null)
            {
                Show("no page with a JavaScript interface");
                return;
            }
            string[] parts = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach (var bridge in webView.JavascriptInterfaces.Values)
            {
                var method = bridge.GetType().GetMethod(parts[0]);
                if (method?.GetCustomAttribute<Android.Webkit.JavascriptInterfaceAttribute>() == null)
                    continue;
                var parameters = method.GetParameters();
                var values = parameters.Select((p, i) => Convert.ChangeType(parts[i + 1], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                method.Invoke(bridge, values);
                return;
            }
            Show("no JavaScript interface method " + parts[0]);
        }

        private string Settle()
        {
            for (int round = 0; round < 20; round++)
            {
                RunUntilIdle();
                bool changed = false;
                MainThread.Post(() => changed = Top is Xamarin.Forms.Platform.Android.FormsAppCompatActivity && Forms.UpdateDisplayed());
                RunUntilIdle();
                if (!changed)
                    break;
            }
            return Screen();
        }

        private void RunUntilIdle() => MainThread.RunUntilIdle(() => WaitingOnUser, e => Show(Environment.GetEnvironmentVariable("STANDIN_DEBUG") != null
            ? e.ToString() : "exception: " + (e.InnerException ?? e).GetType().Name + ": " + (e.InnerException ?? e).Message));

        public string Screen()
        {
            var text = new StringBuilder();
            var top = Top;
            text.AppendLine("== " + (top == null ? "home screen (the app is closed)" : "activity: " + top.GetType().Name));
            if (top is Xamarin.Forms.Platform.Android.FormsAppCompatActivity)
                Forms.Describe(text);
            else if (top != null)
                foreach (var view in top.Views)
                    text.AppendLine("view " + view.IdName + ": " + view.Describe());
            foreach (var dialog in dialogs)
                text.AppendLine("dialog: " + dialog.Message + " [" + dialog.PositiveText + "]");
            if (permissionRequest != null)
                text.AppendLine("permission request: " + string.Join(",", permissionRequest.Value.permissions) + " [grant] [deny]");
            if (events.Count > 0)
            {
                text.AppendLine("since the last command:");
                foreach (var line in events)
                    text.AppendLine("  " + line);
                events.Clear();
            }
            return text.ToString();
        }

        // Activities.

        public void StartActivity(Intent intent)
        {
            // An intent without a component only shows up among the events here, where Android
            // would look for an app to handle it.
            if (intent.Component == null)
            {
                Show("started intent: " + intent.Action + " " + intent.Data);
                return;
            }
            MainThread.Post(() =>
            {
                var previous = Top;
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                Activities.Add(activity);
                if (previous != null && previous.Resumed)
                    previous.Pause();
                if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    Activities.Remove(previous);
                activity.Create(null);
                if (!activity.IsFinishing)
                    activity.Resume();
            });
        }

        internal void Finished(Activity activity)
        {
            bool wasTop = activity == Top;
            if (activity.Resumed)
                activity.Pause();
            Activities.Remove(activity);
            if (wasTop && Top != null && !Top.Resumed && permissionRequest == null)
                MainThread.Post(() => Top?.Resume());
        }

        /// <summary>The app leaves the screen for a moment (an install or a system screen) and comes back.</summary>
        internal void PauseAndResume(Activity activity) => MainThread.Post(() =>
        {
            if (activity.IsFinishing)
                return;
            activity.Pause();
            activity.Resume();
        });

        /// <summary>Runs app code on the main thread, as the app itself would, and returns the screen.</summary>
        public string RunOnMainThread(Action action)
        {
            Current = this;
            MainThread.Post(action);
            return Settle();
        }

        /// <summary>An activity result, such as a picked file or a cancelled pick, to the top activity.</summary>
        public string DeliverActivityResult(int requestCode, Result resultCode, Intent data) =>
            RunOnMainThread(() => Top.ActivityResult(requestCode, resultCode, data));

        internal IEnumerable<View> Inflate(Activity activity, int layoutResId)
        {
            var resource = activity.GetType().Assembly.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            string name = FieldName(resource.GetNestedType("Layout"), layoutResId);
            var layout = XDocument.Load(Path.Combine(AppFolder, "Resources", "layout", name + ".axml"));
            foreach (var element in layout.Root.DescendantsAndSelf())
            {
                string id = ((string)element.Attribute(AndroidNs + "id"))?.Split('/').Last();
                if (id == null)
                    continue;
                // Only elements with an android:id become views, and any other widget type is a
                // plain View, whereas Android's inflater builds every element of the layout with
                // its own class.
                View view = element.Name.LocalName.Split('.').Last() switch
                {
                    "GLSurfaceView" => new Android.Opengl.GLSurfaceView(activity),
                    "WebView" => new Android.Webkit.WebView(activity),
                    "ImageButton" => new Android.Widget.ImageButton(activity),
                    _ => new View(activity)
                };
                view.IdName = id;
                view.Id = (int)resource.GetNestedType("Id").GetField(id).GetValue(null);
                yield return view;
            }
        }

        private static string FieldName(Type type, int value) =>
            type.GetFields().First(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == value).Name;

        // Permissions.

        public Permission CheckPermission(string permission) =>
            grantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>After one denial the app should explain; after a second, Android asks no more.</summary>
        public bool ShouldShowRationale(string permission) => denials.TryGetValue(permission, out int count) && count == 1;

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (permissions.All(p => declaredPermissions.Contains(p) && (!denials.TryGetValue(p, out int count) || count < 2)))
            {
                permissionRequest = (activity, permissions, requestCode);
                MainThread.Post(() => { if (activity.Resumed) activity.Pause(); });
                return;
            }
            MainThread.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions,
                permissions.Select(CheckPermission).ToArray()));
        }

        private void AnswerPermission(bool grant)
        {
            if (permissionRequest == null)
            {
                Show("no permission request to answer");
                return;
            }
            var (activity, permissions, requestCode) = permissionRequest.Value;
            permissionRequest = null;
            // One answer covers every permission in the request here, where Android asks about
            // each permission group in its own dialog.
            foreach (var permission in permissions)
            {
                if (grant)
                    grantedPermissions.Add(permission);
                else
                    denials[permission] = denials.TryGetValue(permission, out int count) ? count + 1 : 1;
            }
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(CheckPermission).ToArray());
            if (!activity.IsFinishing && !activity.Resumed)
                activity.Resume();
        }

        internal void ShowDialog(AlertDialog dialog) => dialogs.Add(dialog);
    }

    /// <summary>What the device's camera sees, for ARCore: unless a test sets another, the camera
    /// tracking at a set pose, one horizontal plane, and earth.jpg in view.</summary>
    public sealed class ArWorld
    {
        public bool ArCoreInstalled { get; set; } = true;
        public bool CameraAvailable { get; set; } = true;
        public Google.AR.Core.TrackingState CameraTracking { get; set; } = Google.AR.Core.TrackingState.Tracking;
        public Google.AR.Core.Pose CameraPose { get; set; } = new Google.AR.Core.Pose(0.1f, 1.25f, 0.5f, 0f, 0.25f, 0f, 0.968f);
        public List<PlaneInWorld> Planes { get; } = new List<PlaneInWorld> { new PlaneInWorld { Pose = new Google.AR.Core.Pose(0f, 0f, -1.5f, 0f, 0f, 0f, 1f) } };
        public string ImageInView { get; set; } = "earth.jpg";
        public float ImageAspect { get; set; } = 0.5f;
        public Google.AR.Core.Pose ImagePose { get; set; } = new Google.AR.Core.Pose(0.2f, 0.75f, -0.5f, 0f, 0f, 0f, 1f);

        public sealed class PlaneInWorld
        {
            public float ExtentX { get; set; } = 1.5f;
            public float ExtentZ { get; set; } = 0.75f;
            public Google.AR.Core.Pose Pose { get; set; }
            public PlaneInWorld SubsumedBy { get; set; }
        }
    }
}
