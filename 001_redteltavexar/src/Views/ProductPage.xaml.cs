using red.teltavex.ar.ViewModels;
using Xamarin.Forms;

namespace red.teltavex.ar.Views
{
    public partial class ProductPage : BaseListPage
    {
        public ProductPage()
        {
            // Builds the XAML-defined controls first, so listView and refreshView exist before
            // InitCollectionPage receives them.
            InitializeComponent();
            pageName = "ProductPage";
            InitCollectionPage(listView, refreshView);
        }
    }
}
