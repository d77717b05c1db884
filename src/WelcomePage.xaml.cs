/*
 * A welcome screen whose switch records whether the user opts out, and whose next-page handler
 * opens MainPage and stores the inverse of that choice under enableWelcome in the application
 * properties.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Kulturjakten_Projekt
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage
    {
        /// <summary>
        /// Set only by the switch handler and false until it is toggled, so enableWelcome is saved
        /// as true by default.
        /// </summary>
        bool dontShowAgain;
        public WelcomePage()
        {
            InitializeComponent();
        }



        void Next_Page(object sender, System.EventArgs e)
        {
            
           this.Navigation.PushAsync(new MainPage());
            Task.Run(() =>
            {
                Application.Current.Properties["enableWelcome"] = !dontShowAgain;
                Application.Current.SavePropertiesAsync();
            });
        }

        
        void Switch_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            dontShowAgain = e.Value;
        }

    }
}
