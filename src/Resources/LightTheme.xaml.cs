/*
 * Code-behind that loads this partial class's XAML markup, compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Kulturjakten_Projekt.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme
    {
        public LightTheme()
        {
            // Creates the content declared in the paired XAML; without this call the instance
            // stays empty.
            InitializeComponent();
        }
    }
}
