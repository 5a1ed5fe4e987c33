/*
 * Builds the help page from its markup, then gives its list and refresh views to the shared
 * list-page setup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace red.teltavex.ar.Views
{
    public partial class HelpPage: BaseListPage
    {
        public HelpPage()
        {
            InitializeComponent();
            pageName = "HelpPage";
            AutomationId = "5";
            // This must follow InitializeComponent, which assigns listView and refreshView from
            // the markup.
            InitCollectionPage(listView, refreshView);
        }       
    }
}
