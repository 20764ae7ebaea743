/*
 * Builds this page's visual tree from its XAML at runtime and then caches references to the named
 * elements in fields, so the page's other code can use them directly. The XAML load has to happen
 * first, because every later lookup searches the name scope that the load creates. The elements
 * are the page's panels, its text entries, its Syncfusion radio groups and buttons, and a profile
 * selector.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CarScannerXamarinForms;
using CarScannerXamarinForms.Settings;

namespace CarScannerXamarinForms {
    public partial class WelcomePage1 : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Sets up the page by loading its XAML and then filling each element field by its x:Name,
        /// one lookup per field.
        /// </summary>
        private void __InitComponentRuntime () {
            // Must come before any FindByName call, because until the XAML is loaded the page has
            // no named elements for the lookups to find.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(global::CarScannerXamarinForms.WelcomePage1));
            // Each lookup searches by the exact name string, so renaming an element in the XAML
            // without changing the string here leaves the field unset.
            panelEULA = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ScrollView> (this, "panelEULA");
            panelAdapter = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ScrollView> (this, "panelAdapter");
            iosELMLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "iosELMLabel");
            droidELMLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "droidELMLabel");
            panelOptions = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ScrollView> (this, "panelOptions");
            panelCustomFuel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "panelCustomFuel");
            entryFuelAFRatio = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryFuelAFRatio");
            entryFuelDensity = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryFuelDensity");
            // The Syncfusion groups are cast to their Syncfusion types, so a group and the buttons
            // looked up inside it must keep those control types in the XAML.
            interfaceThemeGroup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfRadioGroup> (this, "interfaceThemeGroup");
            btnLight = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfRadioButton> (this, "btnLight");
            btnDark = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfRadioButton> (this, "btnDark");
            dashThemeGroup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfRadioGroup> (this, "dashThemeGroup");
            btnLightDash = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfRadioButton> (this, "btnLightDash");
            btnDarkDash = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfRadioButton> (this, "btnDarkDash");
            btnCarScannerDash = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfRadioButton> (this, "btnCarScannerDash");
            alwaysRecordFuelGroup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfRadioGroup> (this, "alwaysRecordFuelGroup");
            entryL = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryL");
            panelProfileSelector = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "panelProfileSelector");
            // Typed as the app's own ProfileSelectorV2 control from the Settings namespace, so the
            // XAML element named profileSelector has to be that control.
            profileSelector = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::CarScannerXamarinForms.Settings.ProfileSelectorV2> (this, "profileSelector");
        }
    }
}
