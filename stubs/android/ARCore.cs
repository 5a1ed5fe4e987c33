// Stand-in for ARCore (Google.AR.Core): a session over the device's AR world (StandIn.ArWorld):
// a camera at a set pose, planes found only when plane finding is on, an image only when the
// image database holds it, a light estimate only when estimation is on. A frame's updated
// trackables are those first seen, or moved, since the session's previous update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Google.AR.Core.Exceptions;

namespace Google.AR.Core.Exceptions
{
    public class CameraNotAvailableException : Java.Lang.Throwable
    {
        public CameraNotAvailableException() : base("camera not available") { }
    }
}

namespace Google.AR.Core
{
    public enum TrackingState { Tracking, Paused, Stopped }

    public class Pose : Java.Lang.Object
    {
        private readonly float[] values;
        public Pose(float tx, float ty, float tz, float qx, float qy, float qz, float qw) { values = new[] { tx, ty, tz, qx, qy, qz, qw }; }
        public static Pose MakeTranslation(float tx, float ty, float tz) => new Pose(tx, ty, tz, 0, 0, 0, 1);
        public float Tx() => values[0];
        public float Ty() => values[1];
        public float Tz() => values[2];
        public float Qx() => values[3];
        public float Qy() => values[4];
        public float Qz() => values[5];
        public float Qw() => values[6];
    }

    public class ArCoreApk
    {
        public enum InstallStatus { Installed, InstallRequested }
        public static ArCoreApk Instance { get; } = new ArCoreApk();

        /// <summary>Installed, unless the device is set to ask first: then the install is requested
        /// once, and the activity resumes after it.</summary>
        public InstallStatus RequestInstall(Android.App.Activity activity, bool userRequestedInstall)
        {
            var device = StandIn.Device.Current;
            if (device.World.ArCoreInstalled)
                return InstallStatus.Installed;
            if (!userRequestedInstall)
                throw new Java.Lang.Throwable("ARCore install declined");
            device.World.ArCoreInstalled = true;
            device.Show("ARCore install requested");
            device.PauseAndResume(activity);
            return InstallStatus.InstallRequested;
        }
    }

    public class Config : Java.Lang.Object
    {
        public enum UpdateMode { Blocking, LatestCameraImage }
        public enum LightEstimationMode { Disabled, AmbientIntensity }
        public enum PlaneFindingMode { Disabled, Horizontal, HorizontalAndVertical }

        public UpdateMode Update { get; private set; } = UpdateMode.Blocking;
        public LightEstimationMode LightEstimation { get; private set; } = LightEstimationMode.AmbientIntensity;
        public PlaneFindingMode PlaneFinding { get; private set; } = PlaneFindingMode.Horizontal;
        public AugmentedImageDatabase AugmentedImageDatabase { get; private set; }

        public Config(Session session) { }
        public void SetUpdateMode(UpdateMode mode) => Update = mode;
        public void SetLightEstimationMode(LightEstimationMode mode) => LightEstimation = mode;
        public void SetPlaneFindingMode(PlaneFindingMode mode) => PlaneFinding = mode;
        public void SetAugmentedImageDatabase(AugmentedImageDatabase database) => AugmentedImageDatabase = database;

        public override string ToString() =>
            $"update {Update}, light {LightEstimation}, planes {PlaneFinding}, images " +
            (AugmentedImageDatabase == null ? "none" : string.Join(",", AugmentedImageDatabase.Images.Select(i => i.Key + "@" + i.Value + "m")));
    }

    public class AugmentedImageDatabase : Java.Lang.Object
    {
        internal readonly Dictionary<string, float> Images = new Dictionary<string, float>();
        public AugmentedImageDatabase(Session session) { }

        public int AddImage(string name, Bitmap bitmap, float widthInMeters)
        {
            if (bitmap == null)
                throw new Java.Lang.Throwable("no image to add");
            // A name added twice keeps one entry with the newer width and returns the last index,
            // whereas ARCore adds each image as a new entry with its own index.
            Images[name] = widthInMeters;
            return Images.Count - 1;
        }
    }

    public class Session : Java.Lang.Object
    {
        private readonly StandIn.ArWorld world = StandIn.Device.Current.World;
        private readonly Dictionary<StandIn.ArWorld.PlaneInWorld, Plane> planes = new Dictionary<StandIn.ArWorld.PlaneInWorld, Plane>();
        private AugmentedImage image;
        public Config Config { get; private set; }
        public bool Running { get; private set; }

        public Session(Android.Content.Context context) => StandIn.Device.Current.Session = this;

        public void Configure(Config config) => Config = config;
        /// <summary>
        /// Texture and display geometry are ignored here, while ARCore draws the camera image into
        /// that texture and fits its projection to that geometry.
        /// </summary>
        public void SetCameraTextureName(int textureId) { }
        public void SetDisplayGeometry(int rotation, int widthPx, int heightPx) { }
        public void Pause() => Running = false;

        public void Resume()
        {
            if (!world.CameraAvailable)
                throw new CameraNotAvailableException();
            Running = true;
        }

        public Anchor CreateAnchor(Pose pose) => new Anchor(pose);

        public Frame Update()
        {
            // A paused session throws CameraNotAvailableException here, whereas ARCore throws
            // SessionPausedException.
            if (!Running || !world.CameraAvailable)
                throw new CameraNotAvailableException();
            var config = Config ?? new Config(this);
            var updated = new List<object>();
            // Horizontal and HorizontalAndVertical both report every plane of the world here;
            // ARCore finds only horizontal planes in Horizontal mode.
            var found = config.PlaneFinding == Config.PlaneFindingMode.Disabled ? new List<Plane>() : world.Planes.Select(p => GetPlane(p, updated)).ToList();
            if (world.ImageInView != null && config.AugmentedImageDatabase != null &&
                config.AugmentedImageDatabase.Images.TryGetValue(world.ImageInView, out float width) &&
                image?.CenterPose != world.ImagePose)
            {
                image = new AugmentedImage(world.ImageInView, width, width * world.ImageAspect, world.ImagePose);
                updated.Add(image);
            }
            return new Frame(new Camera(world.CameraTracking, world.CameraPose),
                new LightEstimate(config.LightEstimation != Config.LightEstimationMode.Disabled), updated, found);
        }

        private Plane GetPlane(StandIn.ArWorld.PlaneInWorld worldPlane, List<object> updated)
        {
            if (!planes.TryGetValue(worldPlane, out var plane))
                planes[worldPlane] = plane = new Plane();
            var subsumedBy = worldPlane.SubsumedBy == null ? null : GetPlane(worldPlane.SubsumedBy, updated);
            if (plane.CenterPose != worldPlane.Pose || plane.ExtentX != worldPlane.ExtentX || plane.ExtentZ != worldPlane.ExtentZ || plane.SubsumedBy != subsumedBy)
            {
                (plane.CenterPose, plane.ExtentX, plane.ExtentZ, plane.SubsumedBy) = (worldPlane.Pose, worldPlane.ExtentX, worldPlane.ExtentZ, subsumedBy);
                if (!updated.Contains(plane))
                    updated.Add(plane);
            }
            return plane;
        }
    }

    public class Frame : Java.Lang.Object
    {
        private readonly List<object> updated;
        private readonly List<Plane> planes;
        public Camera Camera { get; }
        public LightEstimate LightEstimate { get; }

        internal Frame(Camera camera, LightEstimate lightEstimate, List<object> updated, List<Plane> planes)
        {
            Camera = camera;
            LightEstimate = lightEstimate;
            this.updated = updated;
            this.planes = planes;
        }

        public ICollection GetUpdatedTrackables(Java.Lang.Class type) => updated.Where(t => type.Type.IsInstanceOfType(t)).ToList();

        /// <summary>Hits the first tracked plane found, at its centre.</summary>
        public IList<HitResult> HitTest(float xPx, float yPx) =>
            planes.Where(p => p.TrackingState == TrackingState.Tracking).Take(1)
                .Select(p => new HitResult(p.CenterPose)).ToList();
    }

    public class Camera : Java.Lang.Object
    {
        public TrackingState TrackingState { get; }
        public Pose DisplayOrientedPose { get; }
        internal Camera(TrackingState state, Pose pose) { TrackingState = state; DisplayOrientedPose = pose; }
    }

    public class LightEstimate : Java.Lang.Object
    {
        public enum State { NotValid, Valid }
        private readonly bool valid;
        internal LightEstimate(bool valid) { this.valid = valid; }
        public State GetState() => valid ? State.Valid : State.NotValid;
        /// <summary>
        /// A fixed 0.5, whatever the light, while ARCore measures it from the camera image.
        /// </summary>
        public float PixelIntensity => 0.5f;
        public void GetColorCorrection(float[] colorCorrection, int offset)
        {
            // Always four ones, which means no correction; ARCore computes these values from the
            // camera image.
            for (int i = 0; i < 4; i++)
                colorCorrection[offset + i] = 1f;
        }
    }

    public class Plane : Java.Lang.Object
    {
        /// <summary>
        /// Always Tracking here, as at AugmentedImage; ARCore's planes and images can also be
        /// Paused or Stopped.
        /// </summary>
        public TrackingState TrackingState => TrackingState.Tracking;
        public float ExtentX { get; internal set; }
        public float ExtentZ { get; internal set; }
        public Pose CenterPose { get; internal set; }
        public Plane SubsumedBy { get; internal set; }
    }

    public class AugmentedImage : Java.Lang.Object
    {
        public TrackingState TrackingState => TrackingState.Tracking;
        public string Name { get; }
        public float ExtentX { get; }
        public float ExtentZ { get; }
        public Pose CenterPose { get; }
        internal AugmentedImage(string name, float extentX, float extentZ, Pose pose) { Name = name; ExtentX = extentX; ExtentZ = extentZ; CenterPose = pose; }
    }

    public class HitResult : Java.Lang.Object
    {
        public Pose HitPose { get; }
        internal HitResult(Pose pose) { HitPose = pose; }
    }

    public class Anchor : Java.Lang.Object
    {
        /// <summary>
        /// The pose is dropped, so this anchor has no pose or tracking state, unlike ARCore's.
        /// </summary>
        internal Anchor(Pose pose) { }
    }
}
