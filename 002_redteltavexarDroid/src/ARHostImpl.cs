/*
 * Relays an ARCore session to a page in a WebView, in both directions. The render loop calls
 * update with each drawn frame. update turns the camera pose, the light estimate and any tracked
 * images and planes into calls on TeltavexRedClient in the page. The page calls back through
 * BridgeInterface to ask for hit tests and anchors. Those requests are queued onto the GL thread
 * and answered with more script calls. All script is posted to the main thread by
 * evaluateWebViewJavascript, and hit tests read the frame that update last stored.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

using Android.Webkit;
using Android.Util;
using Android.OS;

using Java.Interop;
using Java.Lang;

using Org.Json;

using Google.AR.Core;
using Google.AR.Core.Exceptions;

using XView = Android.Views.View;
using XGLSurfaceView = Android.Opengl.GLSurfaceView;

namespace red.teltavex.ar.Droid
{
    public class ARHostImpl
    {
        private static readonly string TAG = "ARHostImpl";

        /// <summary>
        /// Appended to the WebView's user agent in the constructor, so every page request carries
        /// it.
        /// </summary>
        static string AppVersion = "TeltavexRed/1.0.6";

        private WebView mWebView;
        /// <summary>
        /// Used on the GL thread: anchors are created on it, and a hit test calls Update on it when
        /// no frame has been stored yet.
        /// </summary>
        private Session mSession;
        private XGLSurfaceView mSurfaceView;
        // The frame the render loop last drew; hit tests run against it, so only the render loop
        // advances the session.
        private Frame mFrame;

        private readonly float[] mViewMatrix = new float[16];
        private readonly float[] mProjectionMatrix = new float[16];

        public ARHostImpl(WebView webView, Session session, XGLSurfaceView surfaceView)
        {

            mWebView = webView;
            mSession = session;
            mSurfaceView = surfaceView;

            WebSettings webSettings = mWebView.Settings;
            // Both the pushed update scripts and the bridge object registered below need
            // JavaScript to be on.
            webSettings.JavaScriptEnabled = true;
            // Lets the page start media playback without a tap.
            webSettings.MediaPlaybackRequiresUserGesture = false;
            webSettings.UserAgentString = webSettings.UserAgentString + " " + AppVersion;
            // Page script reaches BridgeInterface under this name to request hit tests and
            // anchors.
            mWebView.AddJavascriptInterface(new BridgeInterface(this), "sanyuered_server");
            mWebView.SetWebViewClient(new CustomWebViewClient());
        }

        public void loadUrl(string url)
        {
            mWebView.LoadUrl(url);
        }

        /// <summary>
        /// Sends the page what the frame the render loop drew holds. Without a camera there is no
        /// frame, and nothing is sent.
        /// </summary>
        public void update(Frame frame)
        {
            // Stored before the pause check, so hit tests still use this frame while tracking is
            // paused.
            mFrame = frame;
            var camera = frame.Camera;

            // While tracking is paused, none of the camera, light, image or plane updates are sent
            // for this frame.
            if (camera.TrackingState == TrackingState.Paused)
            {
                return;
            }
            var displayOrientedPose = camera.DisplayOrientedPose;
            // Translation x, y, z and then quaternion x, y, z, w, the same seven-value order used
            // in every message to the page.
            var cameraPose = new float[]{
                displayOrientedPose.Tx(),
                displayOrientedPose.Ty(),
                displayOrientedPose.Tz(),
                displayOrientedPose.Qx(),
                displayOrientedPose.Qy(),
                displayOrientedPose.Qz(),
                displayOrientedPose.Qw(),
            };
            // InvariantCulture keeps '.' as the decimal mark. Under a culture such as German, 1.5
            // would print as "1,5" and split into two JavaScript arguments.
            string updateString = string.Format(CultureInfo.InvariantCulture, "TeltavexRedClient.cameraUpdate({0},{1},{2},{3},{4},{5},{6});", cameraPose[0], cameraPose[1], cameraPose[2], cameraPose[3], cameraPose[4], cameraPose[5], cameraPose[6]);

            evaluateWebViewJavascript(updateString);


            // Light is reported only when the estimate is valid, as pixel intensity plus an
            // integer temperature from convertRgbaToTemperature.
            if (frame.LightEstimate.GetState() != LightEstimate.State.NotValid)
            {
                var colorCorrectionRgba = new float[4];
                frame.LightEstimate.GetColorCorrection(colorCorrectionRgba,0);
                string lightingString = string.Format(CultureInfo.InvariantCulture, "TeltavexRedClient.lightingUpdate({0},{1})",Convert.ToString(frame.LightEstimate.PixelIntensity, CultureInfo.InvariantCulture),convertRgbaToTemperature(colorCorrectionRgba));
                evaluateWebViewJavascript(lightingString);
            }

            // Only trackables that changed in this frame come back, and only those in the Tracking
            // state are sent, so the page hears about an image or plane again only when ARCore
            // updates it.
            var updatedAugmentedImages = frame.GetUpdatedTrackables(Java.Lang.Class.FromType(typeof(global::Google.AR.Core.AugmentedImage))).Cast<global::Google.AR.Core.AugmentedImage>();
            if (updatedAugmentedImages != null)
            {
                foreach (var augmentedImage in updatedAugmentedImages)
                {
                    if (augmentedImage.TrackingState == TrackingState.Tracking)
                    {
                        imageAnchorCreated(augmentedImage);
                    }
                }
            }

            var updatedPlanes = frame.GetUpdatedTrackables(Java.Lang.Class.FromType(typeof(global::Google.AR.Core.Plane))).Cast<global::Google.AR.Core.Plane>();
            if (updatedPlanes != null)
            {
                foreach (var plane in updatedPlanes)
                {
                    if (plane.TrackingState == TrackingState.Tracking)
                    {
                        planeAnchorCreated(plane);
                    }
                }
            }
        }

        private void imageAnchorCreated(AugmentedImage augmentedImage)
        {
            var anchorPose = augmentedImage.CenterPose;
            var anchorPoseArray = new float[]{
                anchorPose.Tx(),
                anchorPose.Ty(),
                anchorPose.Tz(),
                anchorPose.Qx(),
                anchorPose.Qy(),
                anchorPose.Qz(),
                anchorPose.Qw(),
            };
            // The name goes inside single quotes in the script, so it is escaped. Extent X and Z
            // come before the seven pose values.
            string updateString = string.Format(CultureInfo.InvariantCulture, "TeltavexRedClient.imageUpdate('{0}',{1},{2},{3},{4},{5},{6},{7},{8},{9});", escapeJavascriptString(augmentedImage.Name), augmentedImage.ExtentX, augmentedImage.ExtentZ, anchorPoseArray[0], anchorPoseArray[1], anchorPoseArray[2], anchorPoseArray[3], anchorPoseArray[4], anchorPoseArray[5], anchorPoseArray[6]);
            evaluateWebViewJavascript(updateString);
        }

        private void planeAnchorCreated(Plane plane)
        {
            var anchorPose = plane.CenterPose;
            var anchorPoseArray = new float[]{
                anchorPose.Tx(),
                anchorPose.Ty(),
                anchorPose.Tz(),
                anchorPose.Qx(),
                anchorPose.Qy(),
                anchorPose.Qz(),
                anchorPose.Qw(),
            };
            // If plane B has been merged into plane A, B's updates carry A's hash, so the page
            // keeps one id for the merged surface.
            int hash = plane.SubsumedBy == null ? plane.GetHashCode() : plane.SubsumedBy.GetHashCode();
            string updateString = string.Format(CultureInfo.InvariantCulture, "TeltavexRedClient.planeUpdate('{0}',{1},{2},{3},{4},{5},{6},{7},{8},{9});", hash, plane.ExtentX, plane.ExtentZ, anchorPoseArray[0], anchorPoseArray[1], anchorPoseArray[2], anchorPoseArray[3], anchorPoseArray[4], anchorPoseArray[5], anchorPoseArray[6]);
            evaluateWebViewJavascript(updateString);
        }

        /// <summary>
        /// Turns a JSONException from JSONArray into an empty string instead of letting it escape.
        /// </summary>
        private string serializeArray(float[] array) {
            try {
                return new JSONArray(array).ToString();
            } catch (JSONException) {
                return "";
            }
        }

        private void evaluateWebViewJavascript(string scriptString)
        {
            // WebView calls must run on the main thread. update comes from the render loop and the
            // bridge work runs on the GL thread, so both hand their scripts over here.
            var handler = new Handler(Looper.MainLooper);
            var runnable = new Java.Lang.Runnable(() => {
                mWebView.EvaluateJavascript(scriptString, null);
            });
            // Scripts run on the main thread in the order they were posted, so the page's last
            // update is the newest.
            handler.Post(runnable);
        }

        private static string escapeJavascriptString(string value)
        {
            // Backslashes are doubled first, so the backslashes added by the later replacements
            // are not doubled again. For example, it's becomes it\'s.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Converts the linear RGB correction to CIE XYZ with the sRGB matrix, then to chromaticity
        /// x and y, then applies McCamy's cubic to n. For (1,1,1): x≈0.3127, y≈0.3290, n≈0.1346,
        /// which gives ≈6503.4, and the int cast truncates it to 6503 kelvin.
        /// </summary>
        private int convertRgbaToTemperature(float[] colorCorrectionRgba)
        {
            //https://stackoverflow.com/questions/21576500/calculate-color-temperature-in-kelvins-from-rgb-w-phillips-hue-image
            float x = (float)(0.4124564*colorCorrectionRgba[0] + 0.3575761*colorCorrectionRgba[1] + 0.1804375*colorCorrectionRgba[2]);
            float y = (float)(0.2126729*colorCorrectionRgba[0] + 0.7151522*colorCorrectionRgba[1] + 0.0721750*colorCorrectionRgba[2]);
            float z = (float)(0.0193339*colorCorrectionRgba[0] + 0.1191920*colorCorrectionRgba[1] + 0.9503041*colorCorrectionRgba[2]);

            float mX = x / (x + y + z);
            var mY = y / (x + y + z);

            float n = (float)((mX - 0.3320) / (0.1858 - mY));
            var cct = (int)(449*System.Math.Pow(n,3) + 3525*System.Math.Pow(n,2) + 6823.3*n + 5520.33);

            return cct;
        }

        /// <summary>
        /// Exposed to page script. Its methods run off the GL thread, so each one queues its ARCore
        /// work onto the surface view's GL thread.
        /// </summary>
        private class BridgeInterface : global::Java.Lang.Object
        {
            private ARHostImpl parent;

            private float[] mHitTestResultPose = new float[16];

            public BridgeInterface(ARHostImpl arHostImpl)
            {
                parent = arHostImpl;
            }

            [Android.Webkit.JavascriptInterface]
            [Export]
            public void requestHitTest(string requestId, float screenX, float screenY) {
                if (requestId == null) {
                    return;
                }

                parent.mSurfaceView.QueueEvent(new Java.Lang.Runnable(() => {
                    float screenWidth = parent.mWebView.Width;
                    float screenHeight = parent.mWebView.Height;
                    // screenX and screenY are fractions of the WebView size. For example, 0.5 and
                    // 0.5 on a 1920×1080 view give the tap 960, 540.
                    float tapX = screenX * screenWidth;
                    float tapY = screenY * screenHeight;

                    IList<HitResult> hitResultList = null;
                    try {
                        // Uses the last drawn frame when there is one. Otherwise the session is
                        // advanced here to obtain a frame.
                        hitResultList = (parent.mFrame ?? parent.mSession.Update()).HitTest(tapX, tapY);
                    } catch (CameraNotAvailableException e) {
                        Log.Error(TAG, e.ToString());
                        return;
                    }

                    string safeRequestId = escapeJavascriptString(requestId);
                    string responseString;
                    // Only the first hit is reported. A response that carries just the id means
                    // nothing was hit.
                    if (hitResultList.Count > 0) {
                        var hitPose = hitResultList[0].HitPose;
                        var poseArray = new float[]{
                            hitPose.Tx(),
                            hitPose.Ty(),
                            hitPose.Tz(),
                            hitPose.Qx(),
                            hitPose.Qy(),
                            hitPose.Qz(),
                            hitPose.Qw(),
                        };
                        responseString = string.Format(CultureInfo.InvariantCulture, "TeltavexRedClient.hitTestResponse('{0}',{1},{2},{3},{4},{5},{6},{7});", safeRequestId, poseArray[0], poseArray[1], poseArray[2], poseArray[3], poseArray[4], poseArray[5], poseArray[6]);                        
                    } else {
                        responseString = "TeltavexRedClient.hitTestResponse('" + safeRequestId + "');";
                    }
                    parent.evaluateWebViewJavascript(responseString);

                }));
            }

            [Android.Webkit.JavascriptInterface]
            [Export]
            public void registerAnchor(string requestId, float x, float y, float z) {
                if (requestId == null) {
                    return;
                }

                parent.mSurfaceView.QueueEvent(new Java.Lang.Runnable(() => {
                    
                    // Translation only, with identity rotation.
                    var pose = Pose.MakeTranslation(x, y, z);
                    var anchor = parent.mSession.CreateAnchor(pose);

                    // The anchor's hash code is the only handle the page gets. It is returned as a
                    // string.
                    var hashCode = anchor.GetHashCode();

                    var responseString = string.Format("TeltavexRedClient.registerAnchorResponse('{0}', '{1}');", escapeJavascriptString(requestId), Convert.ToString(hashCode));
                    parent.evaluateWebViewJavascript(responseString);
                }));
            }
        }
    }
}
