/*
 * Picks the app's first page from a persisted flag. When the stored "enableWelcome" value is true,
 * the navigation stack starts on WelcomePage; otherwise it starts on MainPage. The flag is kept in
 * Application.Current.Properties, so it lasts across launches, and setting it to false changes
 * what the next start shows.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Kulturjakten_Projekt
{
    public partial class App : Application
    {

        public App()
        {
            // Loads the App.xaml resources before any page is built.
            InitializeComponent();

            bool enableWelcome = GetShowWelcomePage();
            System.Console.WriteLine("***** WELCOME PAGE SHOW: " + enableWelcome + " ******");
            if (enableWelcome)
            {
                // Wrapping the page in a NavigationPage gives it a stack to push further pages
                // onto.
                MainPage = new NavigationPage(new WelcomePage());
            }
            else
            {
                MainPage = new NavigationPage(new MainPage());
            }

        }

        async Task StartupCheck()
        {
            if (await Task.Run(() => GetShowWelcomePage())) {
                new WelcomePage();
                }
            else
            {
                new MainPage();

            }

        }



        bool GetShowWelcomePage()
        {
            // On a first launch the key is absent, so the welcome page defaults to shown.
            if (!App.Current.Properties.ContainsKey("enableWelcome"))
            {
                App.Current.Properties["enableWelcome"] = true;
            }
            object enableWelcome = App.Current.Properties["enableWelcome"];
            // A stored null is treated like a missing key and replaced with true.
            if (enableWelcome == null)
            {
                App.Current.Properties["enableWelcome"] = true;
                enableWelcome = App.Current.Properties["enableWelcome"];
            }
            App.Current.SavePropertiesAsync();

            // The stored value must be a bool for this cast to succeed.
            return (bool)enableWelcome;
        }
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
