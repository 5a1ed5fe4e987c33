// Stand-in for Mono.Android's views: the widgets, WebView, GLSurfaceView, GLES20, graphics, toasts
// and log that the app uses. They draw nothing: the device prints their state.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public int Id { get; set; }
        public string IdName { get; internal set; }
        /// <summary>
        /// Every view starts at the full screen size here, whereas an Android view measures 0 by 0
        /// until it is laid out.
        /// </summary>
        public int Width { get; internal set; } = StandIn.Device.ScreenWidth;
        public int Height { get; internal set; } = StandIn.Device.ScreenHeight;
        public event EventHandler Click;
        public View(Context context) { }
        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
        internal virtual string Describe() => GetType().Name;
    }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Always Rotation0 here, whatever the orientation; Android reports the display's current
        /// rotation.
        /// </summary>
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }
}

namespace Android.Widget
{
    public class ImageButton : Android.Views.View
    {
        public ImageButton(Context context) : base(context) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        private string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => StandIn.Device.Current.Show("toast: " + text);
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback { }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 10) AppleWebKit/537.36 Chrome/80.0 Mobile";
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    /// <summary>Records what it is asked to load and run; the page calls its JavaScript interfaces
    /// through the device's js command.</summary>
    public class WebView : Android.Views.View
    {
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Html { get; private set; }
        public int BackgroundColor { get; private set; } = Color.White.ToArgb();
        public Dictionary<string, object> JavascriptInterfaces { get; } = new Dictionary<string, object>();
        private WebViewClient client = new WebViewClient();

        public WebView(Context context) : base(context) { }

        public void SetWebViewClient(WebViewClient client) => this.client = client;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;
        public void SetBackgroundColor(Color color) => BackgroundColor = color.ToArgb();

        public void LoadUrl(string url)
        {
            Url = url;
            Html = null;
            // OnPageFinished runs at once inside this call; Android loads the page asynchronously
            // and calls it later.
            client.OnPageFinished(this, url);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl;
            Html = data;
            client.OnPageFinished(this, baseUrl);
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            // The callback is never called here; Android passes it the script's result.
            StandIn.Device.Current.Show("js: " + script);
        }

        internal override string Describe() =>
            "WebView " + (Html != null ? "html: " + Html : "url: " + Url) +
            (BackgroundColor == Color.Transparent.ToArgb() ? " (transparent)" : "") +
            (Settings.JavaScriptEnabled ? " javascript" : "") + (Settings.BuiltInZoomControls ? (Settings.DisplayZoomControls ? " zoom with buttons" : " zoom without buttons") : "") +
            (JavascriptInterfaces.Count > 0 ? " js interfaces: " + string.Join(",", JavascriptInterfaces.Keys) : "");
    }
}

namespace Android.Opengl
{
    public enum Rendermode { WhenDirty = 0, Continuously = 1 }

    /// <summary>Calls its renderer on resume and on each frame the device draws, running the
    /// events queued before it.</summary>
    public class GLSurfaceView : Android.Views.View
    {
        public interface IRenderer
        {
            void OnSurfaceCreated(Javax.Microedition.Khronos.Opengles.IGL10 gl, Javax.Microedition.Khronos.Egl.EGLConfig config);
            void OnSurfaceChanged(Javax.Microedition.Khronos.Opengles.IGL10 gl, int width, int height);
            void OnDrawFrame(Javax.Microedition.Khronos.Opengles.IGL10 gl);
        }

        private readonly Queue<Java.Lang.IRunnable> events = new Queue<Java.Lang.IRunnable>();
        private IRenderer renderer;
        public bool PreserveEGLContextOnPause { get; set; }
        public Rendermode RenderMode { get; set; }
        public bool Running { get; private set; }

        public GLSurfaceView(Context context) : base(context) { }
        public void SetEGLContextClientVersion(int version) { }
        public void SetEGLConfigChooser(int redSize, int greenSize, int blueSize, int alphaSize, int depthSize, int stencilSize) { }
        public void SetRenderer(IRenderer renderer) => this.renderer = renderer;
        public void QueueEvent(Java.Lang.IRunnable runnable) => events.Enqueue(runnable);

        public void OnResume()
        {
            Running = true;
            // The surface callbacks run at once on the caller's thread with a null GL; Android
            // calls them on its own GL thread once the surface exists.
            renderer.OnSurfaceCreated(null, new Javax.Microedition.Khronos.Egl.EGLConfig());
            renderer.OnSurfaceChanged(null, Width, Height);
        }

        public void OnPause() => Running = false;

        internal void DrawFrame()
        {
            while (events.Count > 0)
                events.Dequeue().Run();
            renderer.OnDrawFrame(null);
        }

        internal override string Describe() => "GLSurfaceView " + (Running ? "running" : "paused");
    }

    public static class GLES20
    {
        public const int GlDepthBufferBit = 256;
        public const int GlColorBufferBit = 16384;
        public static void GlClearColor(float red, float green, float blue, float alpha) { }
        public static void GlViewport(int x, int y, int width, int height) { }
        public static void GlClear(int mask) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;
        private Color(int argb) { this.argb = argb; }
        public static Color Transparent => new Color(0);
        public static Color White => new Color(-1);
        public int ToArgb() => argb;
    }

    public class Bitmap : Java.Lang.Object
    {
        public byte[] Data { get; internal set; }
    }

    public static class BitmapFactory
    {
        /// <summary>Takes a JPEG or PNG file's bytes; anything else decodes to null, as on Android.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            byte[] data = memory.ToArray();
            bool image = data.Length > 3 && ((data[0] == 0xFF && data[1] == 0xD8) || (data[0] == 0x89 && data[1] == (byte)'P'));
            return image ? new Bitmap { Data = data } : null;
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg) => Show(tag, msg);
        public static int Error(string tag, string msg, Java.Lang.Throwable tr) => Show(tag, msg + ": " + tr.Message);
        private static int Show(string tag, string msg)
        {
            StandIn.Device.Current.Show("log E/" + tag + ": " + msg);
            return 0;
        }
    }
}
