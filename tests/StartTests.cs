/*
 * Runs the first-start consent flow from an empty app-data folder. Until the user agrees, the tabs
 * are disabled and the notice shows. Agreeing writes appdata.txt, and a second Start on the same
 * folder reads it and opens ungated. Declining only shows a reminder and writes no file, while the
 * notice's links still open their records.
 */
using System.IO;
using Xunit;

namespace red.teltavex.ar.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartGatesTheAppUntilAgreedAndARelaunchRemembers()
        {
            string folder = AppDevice.NewFolder();
            var device = AppDevice.Start(folder);
            string screen = device.Screen();
            Assert.Contains("activity: MainActivity", screen);
            Assert.Contains("tabs: AR体验 (current) (disabled) | AR视频 (disabled) | AR文章 (disabled)", screen);
            Assert.Contains("隐私政策告知书", screen);
            Assert.DoesNotContain("ic_settings.png", screen);
            // Commands on a disabled tab are refused, and the screen says so.
            Assert.Contains("tab AR视频 is disabled", device.Run("tab AR视频"));

            screen = device.Run("tap 同意");
            Assert.Contains("tabs: AR体验 (current) | AR视频 | AR文章", screen);
            Assert.Contains("sub-tabs: AR旅游 (current) | AR购物 | AR展览 | AR教育", screen);
            Assert.DoesNotContain("隐私政策告知书", screen);
            Assert.Contains("title view: 功能列表 | image ic_settings.png", screen);
            // The content is compared exactly, so the file holds just this one field.
            Assert.Equal("{\"AgreePrivacyPolicy\":\"yes\"}", File.ReadAllText(Path.Combine(folder, "appdata.txt")));

            // A new Start on the same folder acts as a relaunch.
            screen = AppDevice.Start(folder).Screen();
            Assert.Contains("sub-tabs: AR旅游 (current) | AR购物 | AR展览 | AR教育", screen);
            Assert.DoesNotContain("隐私政策告知书", screen);
        }

        [Fact]
        public void DoNotUseOnlyRemindsAndTheLinksOpenTheirRecordsWithoutShare()
        {
            string folder = AppDevice.NewFolder();
            var device = AppDevice.Start(folder);
            string screen = device.Run("tap 不使用");
            Assert.Contains("alert:  同意 [好的]", screen);
            screen = device.Run("tap 好的");
            Assert.Contains("tabs: AR体验 (current) (disabled)", screen);
            // Declining writes nothing, so there is no file here.
            Assert.False(File.Exists(Path.Combine(folder, "appdata.txt")));

            screen = device.Run("tap 服务协议");
            Assert.Contains("page: DetailsPage", screen);
            Assert.Contains("url: https://ar.example/articles/85c878c0338b11ea8eeb7d8260c489fa", screen);
            // Records opened from the notice show no share item.
            Assert.DoesNotContain("分享", screen);
            device.Run("back");
            // A one-second wait keeps the next tap from being dropped as a double tap.
            System.Threading.Thread.Sleep(1000);
            screen = device.Run("tap 隐私政策");
            Assert.Contains("url: https://ar.example/articles/9e671d50338b11ea8eeb7d8260c489fa", screen);
        }
    }
}
