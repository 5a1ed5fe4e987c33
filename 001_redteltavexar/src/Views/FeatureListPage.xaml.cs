/*
 * Gates the feature list behind privacy-policy consent: the constructor checks a flag on
 * MainShell.Instance and either reveals the page's controls or shows a dimmed consent panel.
 * Agreeing sets that flag, passes it to WriteAppData and unlocks this page and the rest of the
 * shell.
 */
using System;
using red.teltavex.ar.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace red.teltavex.ar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeatureListPage : BaseListPage
    {
        public FeatureListPage()
        {
            InitializeComponent();

            pageName = "FeatureListPage";
            InitCollectionPage(listView, refreshView);

            if (MainShell.Instance.AgreePrivacyPolicy)
            {
                EnableNavBarsButtons();
            }
            else
            {
                ShowPanelPrivacyPolicy();
            }
        }

        void ShowPanelPrivacyPolicy()
        {
            // Black at 0.3 alpha, so the page behind stays visible but dimmed.
            panel_privacy_policy.BackgroundColor = Color.FromRgba(0, 0, 0, 0.3);
            panel_privacy_policy.IsVisible = true;
        }

        async void SettingBtn_Tapped(object sender, EventArgs e)
        {
            await ShellPushAsync("settingPage");
        }

        async void disagree_Tapped(object sender, System.EventArgs e)
        {
            // Only shows an alert; the panel stays up until the user agrees.
            await DisplayAlert("", AppResources.PrivacyPolicyConfirm, AppResources.OK);
        }

        void agree_Tapped(object sender, System.EventArgs e)
        {
            // Sets the shared in-memory flag before handing a "yes" record to WriteAppData.
            MainShell.Instance.AgreePrivacyPolicy = true;
            MainShell.Instance.WriteAppData(new LocalAppDataInfo
            {
                AgreePrivacyPolicy = "yes"
            });

            EnableNavBarsButtons();

            MainShell.Instance.EnableAllPage();
        }

        void EnableNavBarsButtons()
        {
            panel_privacy_policy.IsVisible = false;
            // The settings button stays hidden until consent is given.
            btnSettings.IsVisible = true;
        }
    }
}
