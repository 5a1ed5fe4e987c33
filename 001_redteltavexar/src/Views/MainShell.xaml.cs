/*
 * Acts as the app's shell. At construction it registers navigation routes, loads a JSON settings
 * file from the local application data folder, and unlocks the tabs only when that file holds a
 * recorded privacy agreement. WriteAppData and ReadAppData share the single path from
 * GetAppDataFileName, so data written by one is read back by the other on the next start.
 * OpenMarket picks a store link by platform and hands it to the system browser.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using red.teltavex.ar.Models;

namespace red.teltavex.ar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainShell : Shell
    {
        /// <summary>
        /// Set to the most recently constructed shell, so other code can reach it without holding a
        /// reference.
        /// </summary>
        public static MainShell Instance;
        private const string AppDataFileName = "appdata.txt";

        /// <summary>
        /// Maps route names to page types and is filled once by RegisterRoutes; a repeated key
        /// would make Add throw.
        /// </summary>
        private readonly Dictionary<string, Type> routes = new Dictionary<string, Type>();

        public Dictionary<string, Type> Routes => routes;
        public bool AgreePrivacyPolicy { set; get; }

        /// <summary>
        /// Android应用下载地址
        /// </summary>
        private const string androidPackage = "market://details?id=red.teltavex.ar";
        /// <summary>
        /// iOS应用下载地址
        /// </summary>
        private const string iOSPackage = "https://apps.apple.com/cn/app/id0000000000";

        public MainShell()
        {
            InitializeComponent();
            Instance = this;
            RegisterRoutes();
            BindingContext = this;

            // A missing or unreadable file yields null, which leaves the tabs locked; any non-null
            // stored agreement value, whatever it is, unlocks them.
            LocalAppDataInfo info = ReadAppData();
            if (info == null || info.AgreePrivacyPolicy == null)
            {
                AgreePrivacyPolicy = false;
            }
            else
            {
                AgreePrivacyPolicy = true;
            }

            if (AgreePrivacyPolicy)
            {
                EnableAllPage();
            }
        }

        /// <summary>
        /// 获得应用数据的整体路径
        /// </summary>
        /// <returns></returns>
        public string GetAppDataFileName()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDataFileName);
        }

        public void WriteAppData(LocalAppDataInfo info)
        {
            // Serialization happens outside the try, so only errors from writing the file are
            // silently dropped.
            string settings = JsonConvert.SerializeObject(info);

            try
            {
                File.WriteAllText(GetAppDataFileName(), settings);
            }
            catch
            { }
        }

        public LocalAppDataInfo ReadAppData()
        {
            LocalAppDataInfo info = null;
            string filePath = GetAppDataFileName();
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                // Unparseable content leaves info null, the same result the caller gets for a
                // missing file.
                info = JsonConvert.DeserializeObject<LocalAppDataInfo>(File.ReadAllText(filePath));
            }
            catch
            {
            }

            return info;
        }

        /// <summary>
        /// Each call appends three more feature tabs, so calling it twice shows duplicate entries.
        /// </summary>
        public void EnableAllPage()
        {
            tabFeatureList.IsEnabled = true;
            tabFeatureList.Items.Add(AddShellContent("AR购物", "42"));
            tabFeatureList.Items.Add(AddShellContent("AR展览", "43"));
            tabFeatureList.Items.Add(AddShellContent("AR教育", "44"));
            tabBlog.IsEnabled = true;
            tabIndex.IsEnabled = true;
        }

        /// <summary>
        /// 动态菜单
        /// </summary>
        /// <param name="title"></param>
        /// <param name="tag"></param>
        private ShellContent AddShellContent(string title, string tag)
        {
            ShellContent content = new ShellContent();
            content.Title = title;
            // The tag is kept only as the AutomationId, and all three entries use the same
            // FeatureListPage template.
            content.AutomationId = tag;
            content.ContentTemplate = new DataTemplate(typeof(FeatureListPage));
            return content;
        }

        private void RegisterRoutes()
        {
            routes.Add("detailsPage", typeof(DetailsPage));
            routes.Add("helpPage", typeof(HelpPage));
            routes.Add("settingPage", typeof(SettingPage));
            routes.Add("indexPage", typeof(IndexPage));
            routes.Add("mediaPreviewPage", typeof(MediaPreviewPage));

            foreach (var item in routes)
            {
                Routing.RegisterRoute(item.Key, item.Value);
            }
        }

        /// <summary>
        /// 打开应用商店
        /// </summary>
        public async Task OpenMarket()
        {
            string url = "";
            // Any platform other than Android, not only iOS, gets the App Store link.
            if (Device.RuntimePlatform == "Android")
            {
                url = androidPackage;
            }
            else
            {
                url = iOSPackage;
            }

            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }
    }
}
