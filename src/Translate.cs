using System;
using System.Globalization;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CarScannerXamarinForms
{
    /// <summary>
    /// Gives the text for a key in the current language, from code (GetString) or from XAML
    /// ({local:Translate Text=key}). An unknown key gives the key itself.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class Translate : IMarkupExtension
    {
        static readonly ResourceManager Strings =
            new ResourceManager("CarScannerXamarinForms.Translation.AppResources", typeof(Translate).Assembly);

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetString(Text);
        }

        public static string GetString(string key)
        {
            if (string.IsNullOrEmpty(key))
                return "";
            return Strings.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
