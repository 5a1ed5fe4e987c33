using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using red.teltavex.ar.Models;
using Xamarin.Forms;

namespace red.teltavex.ar.ViewModels
{
    /// <summary>
    /// The data of one page: its lists, its article and its settings, read from the content server.
    /// </summary>
    public class ArticleViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The content server's address, ending with a slash.
        /// </summary>
        public static string ServerUrl = "http://localhost:5000/";
        private const string LoadFailedTips = "网络不给力，请稍后再试";
        private const int CompanyListSize = 3;
        private static readonly HttpClient client = new HttpClient();

        private ObservableCollection<ArticleItemInfo> productList;
        private ObservableCollection<ArticleItemInfo> solutionList;
        private ObservableCollection<ArticleItemInfo> blogList;
        private double homeProductHeight;
        private double homeSolutionHeight;
        private double homeBlogHeight;
        private ArticleDetail articleDetail;
        private PageConfig pageConfig;
        private string tipsFlag;
        private bool tipsFlagVisible;
        private bool isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<ArticleItemInfo> ArticleList { get; } = new ObservableCollection<ArticleItemInfo>();
        public ObservableCollection<ArticleItemInfo> ProductList { get => productList; set => Set(ref productList, value); }
        public ObservableCollection<ArticleItemInfo> SolutionList { get => solutionList; set => Set(ref solutionList, value); }
        public ObservableCollection<ArticleItemInfo> BlogList { get => blogList; set => Set(ref blogList, value); }
        public double HomeProductHeight { get => homeProductHeight; set => Set(ref homeProductHeight, value); }
        public double HomeSolutionHeight { get => homeSolutionHeight; set => Set(ref homeSolutionHeight, value); }
        public double HomeBlogHeight { get => homeBlogHeight; set => Set(ref homeBlogHeight, value); }
        public ArticleDetail ArticleDetail { get => articleDetail; set => Set(ref articleDetail, value); }
        public PageConfig PageConfig { get => pageConfig; set => Set(ref pageConfig, value); }
        public string TipsFlag { get => tipsFlag; set => Set(ref tipsFlag, value); }
        public bool TipsFlagVisible { get => tipsFlagVisible; set => Set(ref tipsFlagVisible, value); }
        public bool IsBusy { get => isBusy; set => Set(ref isBusy, value); }

        public Command LoadItemsCommand { get; }
        public Command LoadConfigCommand { get; }

        public ArticleViewModel()
        {
            LoadItemsCommand = new Command<LoadItemsCommandParameter>(async parameter => await ExecuteLoadItemsCommand(parameter));
            LoadConfigCommand = new Command<LoadItemsCommandParameter>(async parameter => await ExecuteLoadConfigCommand(parameter));
        }

        /// <summary>
        /// CompanyPage gets its three lists; any other page a page of ArticleList, which the first
        /// page replaces and later pages extend.
        /// </summary>
        public async Task ExecuteLoadItemsCommand(LoadItemsCommandParameter parameter)
        {
            // IsBusy is the pull to refresh's own flag, set through the RefreshView's binding before
            // it asks for the load: there is no guard on it, and a load only clears it, since setting
            // it would make the RefreshView start a refresh from the first page.
            try
            {
                if (parameter.PageName == "CompanyPage")
                {
                    // Each list fits its items: a row of its height for each, plus the footer.
                    ProductList = await GetItems("ProductPage", parameter.StartPosition, CompanyListSize, null);
                    HomeProductHeight = ProductList.Count * 280 + 45;
                    SolutionList = await GetItems("SolutionPage", parameter.StartPosition, CompanyListSize, null);
                    HomeSolutionHeight = SolutionList.Count * 110 + 45;
                    BlogList = await GetItems("BlogPage", parameter.StartPosition, CompanyListSize, null);
                    HomeBlogHeight = BlogList.Count * 120 + 45;
                }
                else
                {
                    var items = await GetItems(parameter.PageName, parameter.StartPosition, parameter.PageSize, parameter.CategoryId);
                    if (parameter.StartPosition == 0)
                        ArticleList.Clear();
                    foreach (var item in items)
                        ArticleList.Add(item);
                }
                TipsFlagVisible = false;
            }
            catch (Exception)
            {
                ShowLoadFailed();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task ExecuteLoadConfigCommand(LoadItemsCommandParameter parameter)
        {
            try
            {
                PageConfig = await Get<PageConfig>("config/" + Uri.EscapeDataString(parameter.PageName));
            }
            catch (Exception)
            {
                ShowLoadFailed();
            }
        }

        /// <summary>
        /// Completes once ArticleDetail holds the record, or once the failure tip shows.
        /// </summary>
        public async Task ExecuteLoadDetailCommand(string recordId)
        {
            try
            {
                ArticleDetail = await Get<ArticleDetail>("articles/" + Uri.EscapeDataString(recordId));
            }
            catch (Exception)
            {
                ShowLoadFailed();
            }
        }

        private async Task<ObservableCollection<ArticleItemInfo>> GetItems(string pageName, int start, int size, string categoryId)
        {
            var items = await Get<List<ArticleItemInfo>>(string.Format("articles?pageName={0}&categoryId={1}&start={2}&size={3}",
                Uri.EscapeDataString(pageName ?? ""), Uri.EscapeDataString(categoryId ?? ""), start, size));
            return new ObservableCollection<ArticleItemInfo>(items);
        }

        private static async Task<T> Get<T>(string path)
        {
            string json = await client.GetStringAsync(ServerUrl + path);
            return JsonConvert.DeserializeObject<T>(json);
        }

        private void ShowLoadFailed()
        {
            TipsFlag = LoadFailedTips;
            TipsFlagVisible = true;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
