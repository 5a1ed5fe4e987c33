/*
 * Checks Android-side behaviour: the WebView settings shown on screen, how MainActivity completes
 * an image pick, and how the stored consent file decides whether the app opens gated. For each
 * pick, a fresh TaskCompletionSource is set on MainActivity.Instance before the activity result is
 * delivered, so each result completes its own task.
 */
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using red.teltavex.ar.Droid;
using Xunit;

namespace red.teltavex.ar.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void FormsWebViewsGetZoomWithoutButtonsAndJavaScriptFromTheRegisteredRenderer()
        {
            var device = AppDevice.Agreed();
            device.Run("tab AR视频");
            // The webview line reports JavaScript enabled and zoom on with the zoom buttons
            // hidden.
            Assert.Contains("webview: WebView url: https://ar.example/articles/p110 javascript zoom without buttons", device.Run("select 0"));
        }

        [Fact]
        public void APickedFileCompletesWithItsStreamACancelOrNoDataWithNullAndUnreadableContentFails()
        {
            var device = AppDevice.Agreed();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "picked");
            // The source is set before the result is delivered, and the stream read back is the
            // temp file's content.
            var picked = MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            device.DeliverActivityResult(MainActivity.PickImageId, Result.Ok, new Intent().SetData(Android.Net.Uri.Parse("file://" + file)));
            using (var reader = new StreamReader(picked.Task.Result))
                Assert.Equal("picked", reader.ReadToEnd());

            var cancelled = MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            // A cancel completes the task with null rather than cancelling it.
            device.DeliverActivityResult(MainActivity.PickImageId, Result.Canceled, null);
            Assert.Null(cancelled.Task.Result);

            var noData = MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            // An Ok result whose intent carries no data also completes successfully, with null.
            device.DeliverActivityResult(MainActivity.PickImageId, Result.Ok, new Intent());
            Assert.True(noData.Task.IsCompletedSuccessfully && noData.Task.Result == null);
            var unreadable = MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            device.DeliverActivityResult(MainActivity.PickImageId, Result.Ok, new Intent().SetData(Android.Net.Uri.Parse("file://" + file + ".gone")));
            // A missing file makes opening the stream fail, so the task faults instead of
            // returning null.
            Assert.True(unreadable.Task.IsFaulted);
        }

        [Theory]
        [InlineData("{\"AgreePrivacyPolicy\":\"no\"}", true)]
        [InlineData("{}", false)]
        [InlineData("not json", false)]
        public void ConsentCountsWhenTheStoredFieldIsPresentAtAll(string appData, bool enabled)
        {
            string folder = AppDevice.NewFolder();
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "appdata.txt"), appData);
            string screen = AppDevice.Start(folder).Screen();
            Assert.Equal(enabled, screen.Contains("tabs: AR体验 (current) | AR视频 | AR文章"));
            Assert.Equal(!enabled, screen.Contains("隐私政策告知书"));
        }
    }
}
