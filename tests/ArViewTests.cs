using System.Globalization;
using System.Linq;
using StandIn;
using Xunit;

namespace red.teltavex.ar.Tests
{
    public class ArViewTests
    {
        // Features on the first list page: 0 trackpoint, 1 trackimage, 2 trackplane; after a
        // scroll, 3 trackobject.
        private static Device OpenFeature(int index, System.Action<Device> setUp = null)
        {
            // Each call gets a new temporary data folder, so no test sees another's permission
            // answers or settings.
            var device = AppDevice.Agreed(setUp);
            // Without the scroll, Select finds no item 3 and only reports that on the screen.
            if (index >= 3)
                device.Run("scroll");
            device.Run("select " + index);
            return device;
        }

        [Fact]
        public void SelectingAFeatureWithAModeStartsTheArViewWithItsExtras()
        {
            var device = OpenFeature(2);
            // Top is the activity in front after the select, and the extras checked are those on
            // the intent that started it.
            Assert.IsType<red.teltavex.ar.Droid.ARHostActivity>(device.Top);
            Assert.Equal("TrackPlane", device.Top.Intent.Extras.GetString("PageType"));
            Assert.Equal("https://ar.example/scenes/f412.html?mode=trackplane", device.Top.Intent.Extras.GetString("SceneUrl"));
        }

        [Theory]
        [InlineData(0, "planes Disabled, images none")]
        [InlineData(1, "planes Disabled, images earth.jpg@0.18m")]
        [InlineData(2, "planes Horizontal, images none")]
        [InlineData(3, "planes Horizontal, images none")]
        public void GrantedCameraOpensTheSessionConfiguredForTheMode(int feature, string configured)
        {
            // The session is configured only after the grant; the expected string joins parts that
            // are the same in every mode with the plane finding and image set of the mode, such as
            // earth.jpg at 0.18 m for trackimage.
            var device = OpenFeature(feature);
            Assert.Contains("permission request: android.permission.CAMERA", device.Screen());
            string screen = device.Run("grant");
            Assert.Equal("update LatestCameraImage, light Disabled, " + configured, device.Session.Config.ToString());
            Assert.True(device.Session.Running);
            Assert.Contains("?mode=", screen);
            Assert.Contains("(transparent) javascript js interfaces: sanyuered_server", screen);
        }

        [Fact]
        public void DeniedCameraFinishesAndOpensSettingsOnlyWithoutRationale()
        {
            var device = OpenFeature(2);
            // The first deny only toasts and returns to MainActivity; the second, after selecting
            // the same feature again, also opens the app's settings page.
            string screen = device.Run("deny");
            Assert.Contains("toast: 没有相机权限", screen);
            Assert.DoesNotContain("APPLICATION_DETAILS_SETTINGS", screen);
            Assert.Contains("activity: MainActivity", screen);

            device.Run("select 2");
            screen = device.Run("deny");
            Assert.Contains("started intent: android.settings.APPLICATION_DETAILS_SETTINGS package:red.teltavex.ar", screen);
            Assert.Contains("activity: MainActivity", screen);
        }

        [Fact]
        public void ArCoreInstallIsRequestedThenTheSessionStartsOnTheNextResume()
        {
            // Both the install request and a running session are expected after this one grant, so
            // the later resume happens within the same command.
            var device = OpenFeature(2, d => d.World.ArCoreInstalled = false);
            string screen = device.Run("grant");
            Assert.Contains("ARCore install requested", screen);
            Assert.True(device.Session.Running);
            Assert.Contains("GLSurfaceView running", screen);
        }

        [Fact]
        public void UnavailableCameraShowsAlertTwoWhoseButtonFinishes()
        {
            var device = OpenFeature(2, d => d.World.CameraAvailable = false);
            string screen = device.Run("grant");
            Assert.Contains("dialog: 没法打开相机，请联系技术支持。[2] [确定]", screen);
            // Tapping the dialog's only button ends the AR view and MainActivity is in front
            // again.
            Assert.Contains("activity: MainActivity", device.Run("tap 确定"));
        }

        [Fact]
        public void EachFrameSendsTheCameraAndTrackedPlanesAndTheCloseButtonFinishes()
        {
            var device = OpenFeature(2);
            device.Run("grant");
            string screen = device.Run("frame");
            Assert.Contains("js: TeltavexRedClient.cameraUpdate(0.1,1.25,0.5,0,0.25,0,0.968);", screen);
            // The last seven numbers of a planeUpdate follow the world plane's Pose arguments, as
            // the later move to -2 shows.
            Assert.Contains(",1.5,0.75,0,0,-1.5,0,0,0,1);", screen);
            // The page gets a frame's scripts in the order they were sent.
            Assert.True(screen.IndexOf("cameraUpdate") < screen.IndexOf("planeUpdate"));
            // Only trackimage sends imageUpdate, and lighting is disabled in every mode's config,
            // so neither appears here.
            Assert.DoesNotContain("imageUpdate", screen);
            Assert.DoesNotContain("lightingUpdate", screen);
            Assert.Contains("activity: MainActivity", device.Run("tap btn_close"));
        }

        [Fact]
        public void ImagesAreSentOnlyInTrackImageAndPlanesOnlyWhereFound()
        {
            var device = OpenFeature(1);
            device.Run("grant");
            string screen = device.Run("frame");
            // The 0.18 here matches the earth.jpg size in the config test; no planeUpdate is sent
            // because plane finding is disabled in this mode.
            Assert.Contains("js: TeltavexRedClient.imageUpdate('earth.jpg',0.18,0.09,0.2,0.75,-0.5,0,0,0,1);", screen);
            Assert.DoesNotContain("planeUpdate", screen);
        }

        [Fact]
        public void AMergedPlaneReportsTheSurvivorsId()
        {
            var device = OpenFeature(2, d => d.World.Planes.Add(new ArWorld.PlaneInWorld { Pose = new Google.AR.Core.Pose(1, 0, -1, 0, 0, 0, 1), SubsumedBy = d.World.Planes[0] }));
            device.Run("grant");
            // The id is the text between the first two quotes of each planeUpdate line, e.g.
            // planeUpdate('X',… gives X; two equal ids mean the subsumed plane reports its
            // survivor.
            var ids = device.Run("frame").Split('\n').Where(l => l.Contains("planeUpdate")).Select(l => l.Split('\'')[1]).ToList();
            Assert.Equal(2, ids.Count);
            Assert.Equal(ids[0], ids[1]);
        }

        [Fact]
        public void NumbersStayInvariantUnderADecimalCommaCulture()
        {
            var device = OpenFeature(2);
            device.Run("grant");
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, 0.1 formats as 0,1 and would split one argument into two, so the string
            // must match the one under the default culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Contains("cameraUpdate(0.1,1.25,0.5,0,0.25,0,0.968)", device.Run("frame"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TheBridgeAnswersHitTestsAndAnchorsOnTheNextFrameWithEscapedIds()
        {
            var device = OpenFeature(2);
            device.Run("grant");
            // Arguments are split on spaces; h'1 holds a quote and the C# a\\b is one backslash in
            // the typed text, which come back in the JavaScript as h\'1 and a\\b.
            device.Run("js requestHitTest h'1 0.5 0.5");
            device.Run("js registerAnchor a\\b 0.5 0.25 -1");
            string screen = device.Run("frame");
            Assert.Contains("js: TeltavexRedClient.hitTestResponse('h\\'1',0,0,-1.5,0,0,0,1);", screen);
            // The anchor's own id is matched as any whole number, negative allowed.
            Assert.Matches(@"registerAnchorResponse\('a\\\\b', '-?\d+'\);", screen);

            // A hit test uses the frame last drawn, so a plane that moved since is sent with the next frame.
            device.World.Planes[0].Pose = new Google.AR.Core.Pose(0, 0, -2, 0, 0, 0, 1);
            device.Run("js requestHitTest h2 0.5 0.5");
            screen = device.Run("frame");
            // The answer still has the old -1.5 while the planeUpdate in the same output already
            // has -2.
            Assert.Contains("hitTestResponse('h2',0,0,-1.5,0,0,0,1);", screen);
            Assert.Contains(",1.5,0.75,0,0,-2,0,0,0,1);", screen);
        }

        [Fact]
        public void AHitTestWithNoPlaneAnswersTheIdAlone()
        {
            var device = OpenFeature(0);
            device.Run("grant");
            device.Run("js requestHitTest h1 0.5 0.5");
            // Trackpoint mode does not find planes, so the hit test has nothing to hit and the
            // response carries only its id.
            Assert.Contains("js: TeltavexRedClient.hitTestResponse('h1');", device.Run("frame"));
        }
    }
}
