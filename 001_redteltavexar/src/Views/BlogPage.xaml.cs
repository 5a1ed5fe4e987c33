/*
 * Loads the XAML markup, names the page, then passes its list and refresh views to the base
 * class's setup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace red.teltavex.ar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlogPage : BaseListPage
    {
        public BlogPage()
        {
            InitializeComponent();
            pageName = "BlogPage";
            // Must follow InitializeComponent, which assigns listView and refreshView.
            InitCollectionPage(listView, refreshView);
        }
    }
}
