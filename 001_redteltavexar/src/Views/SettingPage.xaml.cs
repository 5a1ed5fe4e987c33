/*
 * Settings screen that loads its XAML and hands its list controls to the base list-page setup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace red.teltavex.ar.Views
{
	public partial class SettingPage : BaseListPage
	{
		public SettingPage ()
		{
			InitializeComponent ();
			pageName = "SettingPage";
			AutomationId = "6";
			// Must follow InitializeComponent, which assigns listView and refreshView.
			InitCollectionPage (listView,refreshView);
		}
	}
}
