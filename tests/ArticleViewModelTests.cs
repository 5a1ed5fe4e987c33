/*
 * Drives ArticleViewModel's load commands directly against the local content server and checks the
 * lists, detail, page config and status flags they leave behind. The constructor starts the server
 * once and points the view model's static ServerUrl at it, so each test talks to it over HTTP. The
 * failure test instead points ServerUrl at a closed port, and the Start run by the next test's
 * constructor points it back. Paging is checked by calling ExecuteLoadItemsCommand on one view
 * model with growing start positions.
 */
using System.Linq;
using System.Threading.Tasks;
using red.teltavex.ar.Models;
using red.teltavex.ar.ViewModels;
using Xunit;

namespace red.teltavex.ar.Tests
{
    public class ArticleViewModelTests
    {
        /// <summary>
        /// Constructors can't be async, so Start is waited on synchronously. It creates the server
        /// only the first time but always resets ServerUrl, which undoes any earlier Stop.
        /// </summary>
        public ArticleViewModelTests() => TestServer.Start().Wait();

        /// <summary>
        /// Every paged request asks for three items, and start is the zero-based offset, so start 3
        /// fetches the second page.
        /// </summary>
        private static LoadItemsCommandParameter Page(string pageName, int start, string categoryId) =>
            new LoadItemsCommandParameter { PageName = pageName, StartPosition = start, PageSize = 3, CategoryId = categoryId };

        [Fact]
        public async Task CategoryListComesThreeAtATimeFirstPageReplacing()
        {
            var vm = new ArticleViewModel();
            await vm.ExecuteLoadItemsCommand(Page("FeatureListPage", 0, "41"));
            Assert.Equal(new[] { "f410", "f411", "f412" }, vm.ArticleList.Select(i => i.id));
            // A nonzero start appends the next three items to the existing list, giving six here.
            await vm.ExecuteLoadItemsCommand(Page("FeatureListPage", 3, "41"));
            Assert.Equal(new[] { "f410", "f411", "f412", "f413", "f414", "f415" }, vm.ArticleList.Select(i => i.id));
            // Start 0 replaces the list rather than appending, so after six items the list drops
            // back to f410 to f412.
            await vm.ExecuteLoadItemsCommand(Page("FeatureListPage", 0, "41"));
            Assert.Equal(new[] { "f410", "f411", "f412" }, vm.ArticleList.Select(i => i.id));
            Assert.False(vm.IsBusy);
            Assert.False(vm.TipsFlagVisible);
        }

        [Fact]
        public async Task PageWithoutCategoryGetsItsPagesList()
        {
            var vm = new ArticleViewModel();
            // With a null category, the page name alone selects which list comes back.
            await vm.ExecuteLoadItemsCommand(Page("SolutionPage", 0, null));
            Assert.Equal(new[] { "s210", "s211", "s212" }, vm.ArticleList.Select(i => i.id));
        }

        [Fact]
        public async Task CompanyPageGetsThreeListsWithHeightsToFit()
        {
            var vm = new ArticleViewModel();
            Assert.Null(vm.ProductList);
            // CompanyPage fills three separate lists instead of ArticleList. The height assertion
            // pins only their order: product tallest, then blog, then solution.
            await vm.ExecuteLoadItemsCommand(new LoadItemsCommandParameter { PageName = "CompanyPage", StartPosition = 0 });
            Assert.Equal(new[] { "p110", "p111", "p112" }, vm.ProductList.Select(i => i.id));
            Assert.Equal(new[] { "s210", "s211", "s212" }, vm.SolutionList.Select(i => i.id));
            Assert.Equal(new[] { "b310", "b311", "b312" }, vm.BlogList.Select(i => i.id));
            Assert.True(vm.HomeProductHeight > vm.HomeBlogHeight && vm.HomeBlogHeight > vm.HomeSolutionHeight);
            Assert.Empty(vm.ArticleList);
        }

        [Fact]
        public async Task DetailAndPageConfigLoad()
        {
            var vm = new ArticleViewModel();
            // Details load by id, and the id may be a long key or a short item id such as b310.
            await vm.ExecuteLoadDetailCommand("85c878c0338b11ea8eeb7d8260c489fa");
            Assert.Equal("服务协议", vm.ArticleDetail.title);
            await vm.ExecuteLoadDetailCommand("b310");
            Assert.Equal(31, vm.ArticleDetail.category_value);
            Assert.Contains("<h1>", vm.ArticleDetail.content);
            await vm.ExecuteLoadConfigCommand(new LoadItemsCommandParameter { PageName = "IndexPage" });
            Assert.Equal(9, vm.PageConfig.pics.Length);
            Assert.Equal("https://ar.example/videos/shop.mp4", vm.PageConfig.videoUrl);
        }

        [Fact]
        public async Task FailedLoadShowsTipsAndThrowsNothing()
        {
            // Requests to the closed port fail. The command must catch the failure, clear IsBusy
            // and set a tip text instead of throwing.
            TestServer.Stop();
            var vm = new ArticleViewModel();
            await vm.ExecuteLoadItemsCommand(Page("ProductPage", 0, "11"));
            Assert.True(vm.TipsFlagVisible);
            Assert.False(string.IsNullOrEmpty(vm.TipsFlag));
            Assert.False(vm.IsBusy);
            // With a fresh view model, a failed config load leaves PageConfig null, and the tip is
            // still visible after a failed detail load.
            vm = new ArticleViewModel();
            await vm.ExecuteLoadConfigCommand(new LoadItemsCommandParameter { PageName = "IndexPage" });
            await vm.ExecuteLoadDetailCommand("b310");
            Assert.True(vm.TipsFlagVisible);
            Assert.Null(vm.PageConfig);
        }
    }
}
