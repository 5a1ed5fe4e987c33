/*
 * Xamarin.Forms page that builds its XAML, hands its list view and header to the shared list-page
 * setup, and closes itself as a modal when back is pressed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using red.teltavex.ar.Models;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Essentials;

namespace red.teltavex.ar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SolutionPage : BaseListPage
    {
        public SolutionPage()
        {
            InitializeComponent();
            pageName = "SolutionPage";
            // Runs after InitializeComponent, which creates listView and listHeader.
            InitListPage(listView, listHeader);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the default back navigation does not
            // also run.
            NavigationPopModalAsync();
            return true;
        }
    }
}
