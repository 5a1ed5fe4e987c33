using System;
using System.IO;
using red.teltavex.ar.Droid;
using StandIn;

namespace red.teltavex.ar.Tests
{
    /// <summary>
    /// A stand-in device with the app installed, started from its launcher against the test server.
    /// </summary>
    public static class AppDevice
    {
        public static string NewFolder() => Path.Combine(Path.GetTempPath(), "redteltavexar-test-" + Guid.NewGuid().ToString("N"));

        public static Device Start(string folder = null, Action<Device> setUp = null)
        {
            TestServer.Start().Wait();
            var device = new Device(typeof(SplashActivity).Assembly, folder ?? NewFolder());
            setUp?.Invoke(device);
            device.Launch();
            return device;
        }

        /// <summary>A started device whose user has agreed to the privacy policy.</summary>
        public static Device Agreed(Action<Device> setUp = null)
        {
            var device = Start(null, setUp);
            device.Run("tap 同意");
            return device;
        }
    }
}
