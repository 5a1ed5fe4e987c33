/*
 * Sets a new MainShell as the root page once the application's XAML is loaded; the start, sleep
 * and resume hooks do nothing.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using red.teltavex.ar.Views;

namespace red.teltavex.ar {
    public partial class App : Application {

        public App() {
            InitializeComponent();

            // Runs after InitializeComponent so application-level XAML resources exist when the
            // shell is built.
            MainPage = new MainShell();
        }

        protected override void OnStart() {
        }

        protected override void OnSleep() {
        }

        protected override void OnResume() {
        }
    }
}
