/*
 * Loads this page's item list through the view model inherited from BasePage, and opens modal
 * pages from section-header taps and list selections. The load runs only while ProductList is
 * still null, and section headers pick their target page by a number stored in AutomationId.
 */
using red.teltavex.ar.ViewModels;
using red.teltavex.ar.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace red.teltavex.ar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyPage : BasePage
    {
        public CompanyPage()
        {
            InitializeComponent();
            pageName = "CompanyPage";
            Appearing += CompanyPage_Appearing;
        }
        void CompanyPage_Appearing(object sender, EventArgs e)
        {
            // Appearing fires each time the page is shown, so this null check keeps later
            // appearances from reloading data that is already there.
            if (viewModel.ProductList == null) {
                viewModel.LoadItemsCommand.Execute(new LoadItemsCommandParameter() { PageName = pageName, StartPosition = 0 });
            }
        }


        void SectionTitle_Tapped(object sender, EventArgs e)
        {
            StackLayout btn = sender as StackLayout;
            if (btn == null) {
                return;
            }
            int itemIndex = 0;
            // If AutomationId is not a number, TryParse leaves itemIndex at 0 and no page opens;
            // "3", for example, opens BlogPage.
            int.TryParse(btn.AutomationId, out itemIndex);
            if(itemIndex == 1) {
                NavigationPushModalAsync(new ProductPage());
            } else if (itemIndex == 2) {
                NavigationPushModalAsync(new SolutionPage());
            } else if (itemIndex == 3) {
                NavigationPushModalAsync(new BlogPage());
            }
        }
        async void OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ListView listView = sender as ListView;

            ArticleItemInfo itemInfo = e.SelectedItem as ArticleItemInfo;
            if (itemInfo == null) {
                return;
            }
            await NavigationPushModalAsync(new DetailsPage { RecordId = itemInfo.id, EnableShare = "true" });
            // Clearing the selection raises ItemSelected again with a null item, which the check
            // above ignores, and it lets the same row be tapped again.
            listView.SelectedItem = null;
        }
    }
}
