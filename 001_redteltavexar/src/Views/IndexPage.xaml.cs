/*
 * Loads the page configuration through the view model the first time the page appears, and turns
 * taps on section titles, photos and videos into Shell navigation. Each tap handler reads a record
 * id from the tapped element's AutomationId and passes it as a query parameter in the route.
 */
using System;
using red.teltavex.ar.Models;
using red.teltavex.ar.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace red.teltavex.ar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndexPage : BasePage
    {
        public IndexPage()
        {
            InitializeComponent();
            // Set before Appearing can fire, because the load command sends this name.
            this.pageName = "IndexPage";
            this.Appearing += IndexPage_Appearing;
        }

        private void IndexPage_Appearing(object sender, EventArgs e)
        {
            // Once PageConfig is set, returning to this page does not load it again.
            if (viewModel.PageConfig != null)
            {
                return;
            }
            viewModel.LoadConfigCommand.Execute(new LoadItemsCommandParameter
            {
                PageName = pageName
            });
        }

        async void SectionTitle_Tapped(object sender, EventArgs e)
        {
            if (!(sender is StackLayout view))
            {
                return;
            }
            string recordId = view.AutomationId;
            // Only section titles open the details route, and they enable sharing there.
            await ShellPushAsync($"detailsPage?recordId={recordId}&enableShare=true");
        }

        async void Photo_Tapped(object sender, EventArgs e)
        {
            // Taps from anything other than an Image are ignored.
            if (!(sender is Image view))
            {
                return;
            }
            string recordId = view.AutomationId;
            await ShellPushAsync($"mediaPreviewPage?recordId={recordId}");
        }

        async void Video_Tapped(object sender, EventArgs e)
        {
            if (!(sender is Grid view))
            {
                return;
            }
            string recordId = view.AutomationId;
            await ShellPushAsync($"mediaPreviewPage?recordId={recordId}");
        }
    }
}
