/*
 * Builds the app's tabbed main page, publishes the latest instance through a static field, and on
 * Android puts tabs at the bottom without swipe paging.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

namespace red.teltavex.ar.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        public static MainPage Instance;
        public MainPage()
        {
            InitializeComponent();
            // Each new page overwrites this, so Instance refers to the last one constructed.
            Instance = this;
            // SetToolbarPlacement returns the Android configuration it changed, so the swipe
            // setting chains onto the same object.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetIsSwipePagingEnabled(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetToolbarPlacement(On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom), false);
        }
    }
}
