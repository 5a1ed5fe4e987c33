/*
 * Shows a record in a web view: the unescaped recordId query value becomes the web view's URL each
 * time the page appears.
 */
using System;
using Xamarin.Forms;
using System.Web;



namespace red.teltavex.ar.Views {
    [QueryProperty("RecordId", "recordId")]
    public partial class MediaPreviewPage : BasePage {

        private string _recordId;
        

        public string RecordId {
            get { return _recordId; }
            // Percent-encoded query text is decoded, so "a%2Fb" is stored as "a/b".
            set { _recordId = Uri.UnescapeDataString(value); }
        }

        public MediaPreviewPage() {

            InitializeComponent();

            Appearing += MediaPreviewPage_Appearing;

        }

        private void MediaPreviewPage_Appearing(object sender, EventArgs e) {
            // The string converts to a URL source.
            webView.Source = RecordId;
        }
    }
}
