// The start: launches the app's MainLauncher activity on the stand-in device, then reads typed
// commands, one a line, and prints the screen after each.
// Options: --fresh (a new install: the app's data is wiped), --ask-arcore-install (ARCore asks to
// be installed first), --camera-unavailable (the camera can't be opened).
using System;
using System.IO;
using System.Linq;
using StandIn;

string folder = Path.Combine(Path.GetTempPath(), "redteltavexar-device");
if (args.Contains("--fresh") && Directory.Exists(folder))
    Directory.Delete(folder, true);
var device = new Device(typeof(red.teltavex.ar.Droid.SplashActivity).Assembly, folder);
device.World.ArCoreInstalled = !args.Contains("--ask-arcore-install");
device.World.CameraAvailable = !args.Contains("--camera-unavailable");
Console.OutputEncoding = System.Text.Encoding.UTF8;
Console.Write(device.Launch());
Console.WriteLine("commands: tab TITLE, tap TEXT, select N, scroll, refresh, back, grant, deny, frame, js NAME ARGS, quit");
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim() == "")
        continue;
    Console.WriteLine("> " + line);
    Console.Write(device.Run(line));
}
