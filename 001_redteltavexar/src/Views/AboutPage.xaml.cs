/*
 * Copies the AutomationId of a tapped label to the clipboard and then shows an alert confirming
 * the copy.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace red.teltavex.ar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : BasePage
    {
        public AboutPage()
        {
            InitializeComponent();
            pageName = "AboutPage";
        }
        /// <summary>
        /// The alert only appears after the clipboard write finishes; callers do not wait for
        /// either step.
        /// </summary>
        private async void SetClipboard(string msg)
        {
            await Xamarin.Essentials.Clipboard.SetTextAsync(msg);
            await this.DisplayAlert("", "已拷贝" + msg + "到剪贴板", "确定");
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var view = sender as Label;
            // Taps whose sender is not a Label are ignored.
            if (view == null)
            {
                return;
            }
            SetClipboard(view.AutomationId);
        }
    }
}
