/*
 * Hosts AboutPage and CompanyPage by setting the Forms MainPage on the main thread, then drives
 * them with the same text commands as the app tests. CompanyPage is wrapped in a NavigationPage,
 * and the lists and details it opens appear as modal pages. The sleeps of 1100 ms keep a select
 * made right after back from being dropped as a double tap.
 */
using System.Threading;
using red.teltavex.ar.Views;
using Xamarin.Forms;
using Xunit;

namespace red.teltavex.ar.Tests
{
    /// <summary>
    /// Screens of another version, shown as that version's MainPage would host them.
    /// </summary>
    public class OtherVersionTests
    {
        [Fact]
        public void AboutPageCopiesATappedEmailAndSaysSo()
        {
            var device = AppDevice.Agreed();
            // MainPage has to be replaced on the main thread, and RunOnMainThread returns the
            // screen after the change.
            string screen = device.RunOnMainThread(() => device.Forms.Application.MainPage = new AboutPage());
            Assert.Contains("page: AboutPage", screen);
            screen = device.Run("tap service@company.example");
            Assert.Contains("clipboard: service@company.example", screen);
            // The alert has an empty title, the copy message and a single button.
            Assert.Contains("alert:  已拷贝service@company.example到剪贴板 [确定]", screen);
        }

        [Fact]
        public void CompanyPageListsThreeOfEachAndOpensListsAndDetailsModally()
        {
            var device = AppDevice.Agreed();
            string screen = device.RunOnMainThread(() => device.Forms.Application.MainPage = new NavigationPage(new CompanyPage()));
            Assert.Contains("title view: 企业展示", screen);
            // Each of the three lists shows indices 0 to 2, the three items the view model loads
            // for CompanyPage.
            Assert.Contains("[2] image https://ar.example/images/p112.jpg | AR视频3", screen);
            Assert.Contains("[2] image https://ar.example/images/s212.jpg | 解决方案3", screen);
            Assert.Contains("[2] 行业动态3 | 行业动态第3篇 | 行业", screen);
            Assert.Contains("了解更多产品", screen);

            screen = device.Run("tap 查看更多文章");
            Assert.Contains("page: BlogPage (modal)", screen);
            Assert.Contains("[0] 行业动态1", screen);
            device.Run("back");
            Thread.Sleep(1100);
            // The detail expected is the second product, p111, opened modally with the share item.
            screen = device.Run("select 1");
            Assert.Contains("page: DetailsPage (modal)", screen);
            Assert.Contains("title view: 分享", screen);
            Assert.Contains("url: https://ar.example/articles/p111", screen);
        }

        [Fact]
        public void SolutionPageListsPagesAndOpensAnItemModally()
        {
            var device = AppDevice.Agreed();
            device.RunOnMainThread(() => device.Forms.Application.MainPage = new NavigationPage(new CompanyPage()));
            string screen = device.Run("tap 了解更多方案");
            Assert.Contains("page: SolutionPage (modal)", screen);
            Assert.Contains("list (3 items):\n  [0] image https://ar.example/images/s210.jpg | 解决方案1", screen);
            // Scrolling appends the next page of three, and index 3 is its first item.
            Assert.Contains("[3] image https://ar.example/images/s213.jpg | 解决方案4", device.Run("scroll"));
            Thread.Sleep(1100);
            screen = device.Run("select 3");
            Assert.Contains("page: DetailsPage (modal)", screen);
            Assert.Contains("url: https://ar.example/articles/s213", screen);
            // Back first pops the modal detail and then the modal solution list, ending on
            // CompanyPage.
            Assert.Contains("page: SolutionPage (modal)", device.Run("back"));
            Assert.Contains("page: CompanyPage", device.Run("back"));
        }
    }
}
