using System.Linq;
using CarScannerXamarinForms.Settings;
using Xamarin.Forms;

namespace CarScannerXamarinForms
{
    public class App : Application
    {
        public static App Instance { get; private set; }

        public static OBD2.OBDDataReader OBDReader { get; } = new OBD2.OBDDataReader();

        public App()
        {
            Instance = this;
            // The welcome wizard shows until the first connection was attempted.
            MainPage = new NavigationPage(SharedSettings.Current.FirstConnectionAttempted ? (Page)new SimpleMainPage() : new WelcomePage1());
        }

        /// <summary>
        /// Rebuilds the main page, so every text on it is read again in the current language.
        /// </summary>
        public void ChangeLanguage()
        {
            MainPage = new NavigationPage(new SimpleMainPage());
        }

        /// <summary>
        /// The page on top of the current navigation stack.
        /// </summary>
        public static Page GetCurrentPage()
        {
            return Instance.MainPage.Navigation.NavigationStack.LastOrDefault() ?? Instance.MainPage;
        }
    }
}
