/*
 * Base ContentPage that gives each page its own ArticleViewModel as binding context and provides
 * navigation helpers. The modal push and the shell push share `lastClickTime`, so a second push
 * within one second is dropped silently; pops are not throttled. The tap handlers open fixed
 * documents through the throttled shell push.
 */
using red.teltavex.ar.ViewModels;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace red.teltavex.ar
{
    public class BasePage : ContentPage
    {
        //页面数据上下文
        protected ArticleViewModel viewModel;
        //当前pageName
        protected string pageName;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first push always passes the one-second check.
        /// </summary>
        private DateTime lastClickTime;

        /// <summary>
        /// Resolved on every access instead of being cached.
        /// </summary>
        protected IBaseApp commonApp => DependencyService.Get<IBaseApp>();

        public BasePage()
        {
            // Assigned in the base constructor, so derived constructors can already use
            // `viewModel`.
            BindingContext = viewModel = new ArticleViewModel();
        }

        public async Task NavigationPushModalAsync(ContentPage page)
        {
            DateTime currentClickTime = DateTime.Now;
            // For example, a push at 10.0 s followed by one at 10.6 s gives 0.6 < 1, so the second
            // returns without navigating.
            if ((currentClickTime - lastClickTime).TotalSeconds < 1)
                return;
            lastClickTime = currentClickTime;
            // The page is wrapped in a NavigationPage so the modal has its own navigation stack.
            NavigationPage pagePack = new NavigationPage(page);
            await Navigation.PushModalAsync(pagePack, false);
        }
        public async Task NavigationPopModalAsync()
        {
            await Navigation.PopModalAsync(false);
        }

        public async Task ShellPushAsync(string routeName)
        {
            DateTime currentClickTime = DateTime.Now;
            if ((currentClickTime - lastClickTime).TotalSeconds < 1)
                return;
            lastClickTime = currentClickTime;
            await Shell.Current.GoToAsync(routeName);
        }
        public async Task ShellPopAsync()
        {
            // The ".." route goes back one level in the Shell stack.
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Handle the TapGestureRecognizer.Tapped event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        public async void BackBtn_Tapped(object sender, EventArgs e)
        {
            await ShellPopAsync();
        }

        public string GetCurrentUICultureName()
        {
            return CultureInfo.CurrentUICulture.Name;
        }
        public async void service_agreement_Tapped(object sender, EventArgs e)
        {
            // These fixed record ids open through ShellPushAsync with sharing turned off.
            string recordId = "85c878c0338b11ea8eeb7d8260c489fa";
            await ShellPushAsync($"detailsPage?recordId={recordId}&enableShare=false");
        }
        public async void privacy_policy_Tapped(object sender, EventArgs e)
        {
            string recordId = "9e671d50338b11ea8eeb7d8260c489fa";
            await ShellPushAsync($"detailsPage?recordId={recordId}&enableShare=false");
        }
    }
}
