/*
 * Shows one article's details: Shell navigation fills RecordId and EnableShare from the query
 * string. Each time the page appears, it hides the share button unless sharing was requested, then
 * loads the record through the view model. Only some categories render their HTML content, and
 * sharing uses the detail most recently loaded.
 */
using System;

using Xamarin.Forms;

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using red.teltavex.ar.Models;
using Xamarin.Essentials;

namespace red.teltavex.ar.Views
{
    [QueryProperty(nameof(EnableShare), "enableShare")]
    [QueryProperty(nameof(RecordId), "recordId")]
    public partial class DetailsPage : BasePage
    {
        string _recordId;
        string _enableShare;

        public string RecordId
        {
            get { return _recordId; }
            // Query values arrive URL-encoded, so the setter decodes them; for example "a%20b"
            // becomes "a b".
            set { _recordId = Uri.UnescapeDataString(value); }
        }

        public string EnableShare
        {
            get { return _enableShare; }
            set { _enableShare = Uri.UnescapeDataString(value); }
        }

        public DetailsPage()
        {
            InitializeComponent();
            Appearing += Page_Appearing;
        }
        
        /// <summary>
        /// Because this is async void, the Appearing handler can start it without awaiting, and the
        /// detail is read only after the view model's load finishes.
        /// </summary>
        public async void LoadData()
        {
            await this.viewModel.ExecuteLoadDetailCommand(RecordId);

            var articleDetail = viewModel.ArticleDetail;

            var category = articleDetail.category_value;
            // Only these four category values render content and show the title; for any other
            // value the web view is left unchanged.
            if (category == 31 || category == 32 || category == 33 || category == 5)
            {
                webView.Source = new HtmlWebViewSource
                {
                    Html = articleDetail.content
                };
                lblArticleTitle.IsVisible = true;
                return;
            }
        }
        
        private void Page_Appearing(object sender, EventArgs e)
        {
            // Any value other than exactly "true", including one that was never set, hides the
            // share button.
            if (this.EnableShare != "true")
            {
                this.lblNavbarRightButton.IsVisible = false;
            }
            this.LoadData();
        }

        private async void ShareBtn_Tapped(object sender, EventArgs e)
        {
            var articleDetail = viewModel.ArticleDetail;
            // A tap before any detail has loaded does nothing.
            if (articleDetail == null)
            {
                return;
            }
            var title = articleDetail.title;
            var shareurl = articleDetail.shareurl;
            await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest
            {
                Uri = shareurl,
                Title = title
            });
        }
    }
}
