using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace red.teltavex.ar.Droid
{
    /// <summary>
    /// Checks and asks for the camera permission the AR view needs.
    /// </summary>
    public static class CameraPermissionHelper
    {
        private const string CameraPermission = Manifest.Permission.Camera;
        private const int CameraPermissionCode = 0;

        public static bool hasCameraPermission(Activity activity)
        {
            return ContextCompat.CheckSelfPermission(activity, CameraPermission) == Permission.Granted;
        }

        public static void requestCameraPermission(Activity activity)
        {
            ActivityCompat.RequestPermissions(activity, new[] { CameraPermission }, CameraPermissionCode);
        }

        /// <summary>
        /// True when the user denied the permission before without asking not to be asked again.
        /// </summary>
        public static bool shouldShowRequestPermissionRationale(Activity activity)
        {
            return ActivityCompat.ShouldShowRequestPermissionRationale(activity, CameraPermission);
        }

        /// <summary>
        /// Opens the app's details in the system settings, where the permission can be turned on.
        /// </summary>
        public static void launchPermissionSettings(Activity activity)
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.SetData(Android.Net.Uri.FromParts("package", activity.PackageName, null));
            activity.StartActivity(intent);
        }
    }
}
