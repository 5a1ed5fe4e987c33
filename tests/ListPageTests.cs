/*
 * Drives the whole app through AppDevice's text commands and reads each rendered screen back as
 * text. It checks list paging, tab switches, detail navigation, and the settings and index pages.
 * Run sends one command and returns the screen that follows it. Because a second push within a
 * second is dropped, tests call Pause after going back and before tapping again. The last test
 * points the server away midway, so only the loads after that point fail.
 */
using System.Threading;
using Xunit;

namespace red.teltavex.ar.Tests
{
    public class ListPageTests
    {
        // A push within a second of the last one is dropped, as a double tap would be.
        private static void Pause() => Thread.Sleep(1100);

        [Fact]
        public void FeatureListPagesByScrollAndRefreshStartsAgain()
        {
            var device = AppDevice.Agreed();
            // The first screen already holds a page of three items, matching the page size of
            // three.
            Assert.Contains("list (3 items):\n  [0] image https://ar.example/images/f410.jpg | 长城漫游 | 旅游 | AR旅游第1项", device.Screen());
            // Each scroll fetches the next three items, so after one scroll the indices run from 0
            // to 5.
            Assert.Contains("[5] image https://ar.example/images/f415.jpg | 黄山云海", device.Run("scroll"));
            // A second scroll yields seven items, not nine, so this category's last page is short.
            Assert.Contains("list (7 items)", device.Run("scroll"));
            // Refresh loads from position 0 again and replaces the list, bringing it back to three
            // items.
            Assert.Contains("list (3 items)", device.Run("refresh"));
            Assert.Contains("list (6 items)", device.Run("scroll"));
            // Switching sub-tab loads another category from the start, and this one has only two
            // items.
            Assert.Contains("list (2 items):\n  [0] image https://ar.example/images/f420.jpg | 试衣镜", device.Run("tab AR购物"));
        }

        [Fact]
        public void FeatureWithoutModeOpensDetailsWithoutShareAndTheFirstModeNamedWins()
        {
            var device = AppDevice.Agreed();
            device.Run("scroll");
            // Index 4 exists only because the scroll above loaded the second page.
            string screen = device.Run("select 4");
            Assert.Contains("page: DetailsPage", screen);
            Assert.Contains("url: https://ar.example/articles/f414", screen);
            Assert.DoesNotContain("分享", screen);
            device.Run("back");
            // Without this pause, the select would land inside the one-second window after back
            // and be ignored.
            Pause();
            device.Run("select 5");
            // The mode reaches the launched activity through its intent extras under the key
            // PageType.
            Assert.Equal("TrackImage", device.Top.Intent.Extras.GetString("PageType"));
        }

        [Fact]
        public void ArticlesOpenWithShareAndOnlyArticleCategoriesShowTheirHtml()
        {
            var device = AppDevice.Agreed();
            Assert.Contains("[0] image https://ar.example/images/p110.jpg | AR视频1 | 产品视频第1集", device.Run("tab AR视频"));
            // Items on this tab open a DetailsPage with the share item in the title view.
            string screen = device.Run("select 1");
            Assert.Contains("title view: 分享", screen);
            Assert.Contains("webview: WebView url: https://ar.example/articles/p111", screen);
            // Tapping share passes the item's title and article url to the share sheet.
            Assert.Contains("share sheet: AR视频2 https://ar.example/articles/p111", device.Run("tap 分享"));
            device.Run("back");
            // Rows on the article tab have no image column.
            Assert.Contains("[0] 行业动态1 | 行业动态第1篇 | 行业", device.Run("tab AR文章"));
            Assert.Contains("[0] 技术研发1 | 技术研发第1篇 | 研发", device.Run("tab 技术研发"));
            screen = device.Run("select 0");
            // An item in an article category opens its HTML inline under the title, instead of a
            // url.
            Assert.Contains("技术研发1\nwebview: WebView html: <h1>技术研发1</h1>", screen);
        }

        [Fact]
        public void SettingsKeysOpenTheStoreHelpAndIndexAndOtherItemsTheirDetails()
        {
            var device = AppDevice.Agreed();
            // Settings rows in order: the store link, the help page, and the index page.
            string screen = device.Run("tap ic_settings.png");
            Assert.Contains("list (3 items):\n  [0] 检查更新", screen);
            Assert.Contains("browser: market://details?id=red.teltavex.ar", device.Run("select 0"));

            screen = device.Run("select 1");
            Assert.Contains("page: HelpPage", screen);
            Assert.Contains("[1] 如何识别图片 | 对准图片即可看到模型", screen);
            screen = device.Run("select 0");
            Assert.Contains("title view: 分享", screen);
            Assert.Contains("如何开始体验\nwebview: WebView html: <h1>如何开始体验</h1>", screen);
            device.Run("back");
            // Two backs leave the help detail and then the help page, returning to settings.
            device.Run("back");

            Assert.Contains("page: IndexPage", device.Run("select 2"));
            device.Run("back");
            Pause();
            // A list without a footer pages on once its last item is in view.
            Assert.Contains("[3] 版本说明 | 本版本的变化", device.Run("scroll"));
            // A fourth row exists only after the scroll has paged on.
            screen = device.Run("select 3");
            Assert.Contains("url: https://ar.example/articles/set3", screen);
            Assert.DoesNotContain("分享", screen);
        }

        [Fact]
        public void IndexPageShowsItsConfigAndOpensRowsPhotosAndTheVideo()
        {
            var device = AppDevice.Agreed();
            device.Run("tap ic_settings.png");
            Pause();
            string screen = device.Run("select 2");
            // The config's text fields appear as consecutive lines at the top of the index page.
            Assert.Contains("AR体验馆\n示例市示例区示例路100号\n周一至周日 9:00-21:00\n010-00000000", screen);
            Assert.Contains("image https://ar.example/photos/8_s.jpg", screen);
            // Each video row shows its name, date and size, with empty columns between them.
            Assert.Contains("门店视频 | 2026-12-01 | | | 12.5M", screen);
            Pause();
            Assert.Contains("url: https://ar.example/articles/d8bef3104c7811e9b009fd338dea1047", device.Run("tap 周边环境"));
            device.Run("back");
            Pause();
            // Thumbnails use the _s image name, and the preview opens the name without _s.
            screen = device.Run("tap https://ar.example/photos/4_s.jpg");
            Assert.Contains("page: MediaPreviewPage\nwebview: WebView url: https://ar.example/photos/4.jpg", screen);
            device.Run("back");
            Pause();
            // Tapping the video's cover image opens the config's video url in a webview.
            Assert.Contains("webview: WebView url: https://ar.example/videos/shop.mp4", device.Run("tap https://ar.example/videos/shop.jpg"));
        }

        [Fact]
        public void ALoadFailureShowsTheWarningTip()
        {
            var device = AppDevice.Agreed();
            device.Run("tap ic_settings.png");
            Pause();
            // The server goes away only after settings has loaded, so only the next loads fail.
            TestServer.Stop();
            Assert.Contains("网络不给力，请稍后再试", device.Run("select 1"));
            device.Run("back");
            Pause();
            string screen = device.Run("select 2");
            Assert.Contains("page: IndexPage", screen);
            Assert.Contains("网络不给力，请稍后再试", screen);
            // The failure reaches the screen only as the tip text, never as an exception.
            Assert.DoesNotContain("exception", screen);
        }
    }
}
