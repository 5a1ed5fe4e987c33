// Stand-in for the Java side of Mono.Android: the Java.Lang, Java.IO, Java.Interop, Org.Json and
// Khronos types the app names. Java objects are plain .NET objects here.
using System;
using System.Globalization;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Empty in this stub; Mono.Android's Object.Dispose releases the object's Java peer.
        /// </summary>
        public void Dispose() { }
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action action;
        public Runnable(Action action) { this.action = action; }
        public void Run() => action();
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Class : Object
    {
        public Type Type { get; private set; }
        public static Class FromType(Type type) => new Class { Type = type };
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Throwable
    {
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute { }
}

namespace Org.Json
{
    public class JSONException : Java.Lang.Throwable { }

    public class JSONArray : Java.Lang.Object
    {
        private readonly float[] values;
        public JSONArray(float[] values) { this.values = values; }
        public override string ToString() => "[" + string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture))) + "]";
    }
}

namespace Javax.Microedition.Khronos.Opengles
{
    public interface IGL10 { }
}

namespace Javax.Microedition.Khronos.Egl
{
    public class EGLConfig : Java.Lang.Object { }
}
