using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CarScannerXamarinForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleMainPage : ContentPage
    {
        public static SimpleMainPage Instance { get; private set; }

        public SimpleMainPage()
        {
            InitializeComponent();
            Instance = this;
        }
    }
}
