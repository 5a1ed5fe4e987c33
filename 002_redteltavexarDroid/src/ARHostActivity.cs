/*
 * Hosts an ARCore session in an Android activity, drawing the camera feed on a GLSurfaceView and
 * handing a WebView, the session and the surface to an ARHostImpl. OnCreate sets up the surface
 * view and reads the page type and scene URL from the launching intent. OnResume then builds the
 * session once: it checks camera permission, requests ARCore installation, configures tracking by
 * page type and loads the scene. The activity is also the GL renderer, so its surface callbacks
 * pass the texture and display geometry to the session. Each frame it updates the session and
 * forwards the frame to the background renderer and the AR host.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Opengl;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Widget;
using Android.OS;
using Android.Webkit;
using Google.AR.Core;
using Google.AR.Core.Exceptions;
using Android.Views;
using Javax.Microedition.Khronos.Opengles;
using Javax.Microedition.Khronos.Egl;

using Android.Content;
using Android.Graphics;
using red.teltavex.ar.Models;

namespace red.teltavex.ar.Droid
{
    [Activity (Label = "@string/app_name",Theme="@style/AppCompatFullScreenTheme",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ARHostActivity : AppCompatActivity, GLSurfaceView.IRenderer, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        static readonly string TAG = "ARHostActivity";
        static readonly String IMAGE_FILENAME = "earth.jpg";
        /// <summary>
        /// Physical width in meters given with the reference image, so ARCore can judge its scale
        /// when detected: 0.18 means 18 cm.
        /// </summary>
        static readonly float IMAGE_WIDTH_IN_METERS = 0.18f;
        /// <summary>
        /// Filled in OnCreate from intent extras and read in OnResume only when the session is
        /// first built.
        /// </summary>
        private static string SceneUrl;
        private static string PageType;
        /// <summary>
        /// Passed to RequestInstall and cleared once a request returns InstallRequested, so the
        /// retry on the next OnResume is not treated as a new user request.
        /// </summary>
        bool mUserRequestedInstall = true;

        GLSurfaceView mSurfaceView;
        /// <summary>
        /// Stays null until OnResume creates it; the GL callbacks skip session work while it is
        /// null.
        /// </summary>
        Session mSession;
        private ARHostImpl arHost;
        private readonly BackgroundRenderer mBackgroundRenderer = new  BackgroundRenderer();

        /// <summary>
        /// Builds an augmented-image database holding the one asset image, decoded from the app
        /// assets, with its physical width; an IOException while reading is rethrown to OnResume.
        /// </summary>
        private AugmentedImageDatabase createImageDatabase(Session mSession)
        {
            AugmentedImageDatabase augmentedImageDatabase = new AugmentedImageDatabase(mSession);
            Bitmap augmentedImageBitmap = null;
            try
            {
                // The asset stream is disposed right after decoding, before the bitmap is added to
                // the database.
                using (var imageStream = Assets.Open(IMAGE_FILENAME))
                    augmentedImageBitmap = BitmapFactory.DecodeStream(imageStream);
                augmentedImageDatabase.AddImage(IMAGE_FILENAME, augmentedImageBitmap, IMAGE_WIDTH_IN_METERS);
            }
            catch (Java.IO.IOException e)
            {
                throw e;
            }
            return augmentedImageDatabase;
        }

        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            SetContentView(Resource.Layout.activity_ar);

            mSurfaceView = FindViewById<GLSurfaceView>(Resource.Id.OpenGL);
            // Keeping the EGL context across pauses keeps GL resources such as the camera
            // background texture alive.
            mSurfaceView.PreserveEGLContextOnPause = true;
            mSurfaceView.SetEGLContextClientVersion(2);
            mSurfaceView.SetEGLConfigChooser(8, 8, 8, 8, 16, 0); // Alpha used for plane blending.
            mSurfaceView.SetRenderer(this);
            // Continuous rendering makes OnDrawFrame poll the session every frame rather than only
            // on request.
            mSurfaceView.RenderMode = Rendermode.Continuously;

            FindViewById<ImageButton>(Resource.Id.btn_close).Click += Btn_close_Click;

            // Both extras are set by BaseAppImpl.Show; the page type is an enum name that is
            // compared in OnResume.
            PageType = this.Intent.Extras.GetString("PageType");
            SceneUrl = this.Intent.Extras.GetString("SceneUrl");
        }

        private void Btn_close_Click(object sender, EventArgs e)
        {
            this.Finish();
        }

        /// <summary>
        /// Shows a message whose single button finishes the activity; it is used for unrecoverable
        /// ARCore and camera errors.
        /// </summary>
        void ShowAlert(string msg)
        {
            var alertDialogBuilder = new Android.App.AlertDialog.Builder(this);
            alertDialogBuilder.SetMessage(msg);
            alertDialogBuilder.SetPositiveButton("确定", (obj, arg) => {
                //断开
                this.Finish();
            });
            alertDialogBuilder.Show();
        }

        protected override void OnResume ()
        {
            base.OnResume ();
            // The session is built only once; later resumes skip straight to resuming the existing
            // session and surface.
            if (mSession == null)
            {
                if (!CameraPermissionHelper.hasCameraPermission(this))
                {
                    // Returns without a session; if permission is granted, the activity resumes
                    // again and this branch is retried.
                    CameraPermissionHelper.requestCameraPermission(this);
                    return;
                }
                try
                {
                    // InstallRequested means ARCore has started its install flow; the activity
                    // pauses and the next OnResume repeats this call.
                    ArCoreApk.InstallStatus installStatus = Google.AR.Core.ArCoreApk.Instance.RequestInstall(this, mUserRequestedInstall);
                    if (installStatus == ArCoreApk.InstallStatus.Installed)
                    {
                        mSession = new Session(this);
                    }
                    else if (installStatus == ArCoreApk.InstallStatus.InstallRequested)
                    {
                        mUserRequestedInstall = false;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ShowAlert("没法使用Google ARCore，请联系技术支持。[1]");
                    return;
                }

                WebView arWebview = FindViewById<WebView>(Resource.Id.ar_webview);

                arHost = new ARHostImpl(arWebview, mSession, mSurfaceView);

                Config config = new Config(mSession);
                config.SetUpdateMode(Config.UpdateMode.LatestCameraImage); // 模式: 最近的图像.

                //不开启亮度模式
                config.SetLightEstimationMode(Config.LightEstimationMode.Disabled);

                // An unmatched page type leaves the plane finding mode at the Config default.
                if (PageType == EnumPageType.TrackPoint.ToString())
                {
                    //关闭平面侦测
                    config.SetPlaneFindingMode(Config.PlaneFindingMode.Disabled);
                }
                else if (PageType == EnumPageType.TrackImage.ToString())
                {
                    AugmentedImageDatabase imgDb = createImageDatabase(mSession);
                    //关闭平面侦测
                    config.SetPlaneFindingMode(Config.PlaneFindingMode.Disabled);

                    //添加图像模式
                    config.SetAugmentedImageDatabase(imgDb);
                }
                else if (PageType == EnumPageType.TrackPlane.ToString())
                {
                    //开启平面侦测
                    config.SetPlaneFindingMode(Config.PlaneFindingMode.Horizontal);
                }
                // The configuration must be applied before Resume below starts the session.
                mSession.Configure(config);
                //加载文件场景
                arHost.loadUrl(SceneUrl);
            }
            try
            {
                //开启
                mSession.Resume();
            }
            catch (CameraNotAvailableException e)
            {
                ShowAlert("没法打开相机，请联系技术支持。[2]");
                return;
            }
            catch (Exception e)
            {
                ShowAlert("没有相机权限，请联系技术支持。[3]");
                return;
            }
            // Reached only after the session resumed without error.
            mSurfaceView.OnResume();

        }

        protected override void OnPause ()
        {
            base.OnPause ();
            // The surface view is paused before the session, so the GL thread stops calling Update
            // before the session is paused.
            mSurfaceView.OnPause();
            if (mSession != null)
            {
                mSession.Pause();
            }
        }

        // Permission result.
        public override void OnRequestPermissionsResult(int requestCode, String[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Checks the current permission state rather than grantResults. On denial it may open
            // app settings if no rationale should be shown, and it always finishes the activity.
            if (!CameraPermissionHelper.hasCameraPermission(this))
            {
                Toast.MakeText(this, "没有相机权限，请在“应用信息-权限-相机”中打开。[4]", ToastLength.Long).Show();
                if (!CameraPermissionHelper.shouldShowRequestPermissionRationale(this))
                {
                    CameraPermissionHelper.launchPermissionSettings(this);
                }
                Finish();
            }
        }

        public void OnSurfaceCreated(IGL10 gl, EGLConfig config)
        {
            GLES20.GlClearColor(0.1f, 0.1f, 0.1f, 1.0f);

            // Create the texture and pass it to ARCore session to be filled during update().
            mBackgroundRenderer.createOnGlThread(/*context=*/this);

            // The surface can be created before OnResume builds the session; the texture name is
            // then not passed on here.
            if (mSession == null)
            {
                return;
            }
            // The session writes each camera image into this texture during Update.
            mSession.SetCameraTextureName(mBackgroundRenderer.getTextureId());

        }

        public void OnSurfaceChanged(IGL10 gl, int width, int height)
        {
            GLES20.GlViewport(0, 0, width, height);

            if (mSession == null)
            {
                return;
            }
            // Notify ARCore session that the view size changed so that the perspective matrix and
            // the video background can be properly adjusted.
            mSession.SetDisplayGeometry(
                (int)this.GetSystemService("window").JavaCast<IWindowManager>().DefaultDisplay.Rotation, width, height);

        }

        public void OnDrawFrame(IGL10 gl)
        {
            // Clear screen to notify driver it should not load any pixels from previous frame.
            GLES20.GlClear(GLES20.GlDepthBufferBit | GLES20.GlColorBufferBit);

            if (mSession == null)
            {
                return;
            }
            try
            {
                // In LatestCameraImage mode Update returns the newest frame without waiting for a
                // new camera image.
                Frame frame = mSession.Update();
                // Draw background.
                mBackgroundRenderer.draw(frame);
                // The AR host gets the frame after the camera background has been drawn.
                arHost.update(frame);
            }
            catch (Java.Lang.Throwable t)
            {
                // Errors are logged and swallowed so the render loop goes on with the next frame.
                Android.Util.Log.Error(TAG, "Exception on the OpenGL thread", t);
            }
        }
    }

    // Create custom implementation of WebViewClient
    public class CustomWebViewClient : WebViewClient
    {
        /// <summary>
        /// Makes the page background transparent once loading finishes, so anything drawn beneath
        /// the WebView shows where the page paints nothing.
        /// </summary>
        public override void OnPageFinished (WebView view, string url)
        {
            base.OnPageFinished (view, url);
            view.SetBackgroundColor(Color.Transparent);
        }
    }
}
