/*
 * First-run wizard page that moves the user through panels shown one at a time: licence agreement,
 * adapter detection, options such as fuel price and dashboard theme, and then profile selection.
 * Every input writes straight into the shared settings object, which is also the page's binding
 * context. Agreeing starts automatic adapter detection. Choosing a profile asks for ad consent
 * unless ads were purchased, then reloads the app through the language change. Dismissing the
 * selector returns to the options panel.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;
using CarScannerXamarinForms.Settings;
using CarScannerXamarinForms.OBD2;
using CarScannerXamarinForms.Droid;
using CarScannerXamarinForms.Common;

namespace CarScannerXamarinForms
{
	public partial class WelcomePage1 : ContentPage
	{
		#region constructor
		public WelcomePage1()
		{
			InitializeComponent();
			BindingContext = SharedSettings.Current;
			// Theme index 0, 1 and 2 map to the three radio buttons, and RbTheme_StateChanged maps
			// them back. Any other value leaves the buttons as the XAML sets them.
			switch (SharedSettings.Current.DashboardTheme)
			{
				case 0:
					btnDarkDash.IsChecked = true;
					btnLightDash.IsChecked = false;
					btnCarScannerDash.IsChecked = false;
					break;
				case 1:
					btnDarkDash.IsChecked = false;
					btnLightDash.IsChecked = true;
					btnCarScannerDash.IsChecked = false;
					break;
				case 2:
					btnDarkDash.IsChecked = false;
					btnLightDash.IsChecked = false;
					btnCarScannerDash.IsChecked = true;
					break;
			}
			// Only the Android adapter hint is shown.
			iosELMLabel.IsVisible = false;
			droidELMLabel.IsVisible = true;
		}
		#endregion
		#region events
		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the hardware back press, so the wizard can only be left
			// through its own buttons.
			return true;
		}

		private async void btnAgree_Clicked(object sender, EventArgs e)
		{
			panelEULA.IsVisible = false;
			panelAdapter.IsVisible = true;
			// Detection runs in the background once the adapter panel is visible. The flag is set
			// only when detection reports success.
			var detector = new ConnectionDetector();
			detector.FinishedWithSuccess += (object d, EventArgs args) =>
			{
				SharedSettings.Current.FirstConnectionAttempted = true;
			};
			detector.DetectAndSetSettings();
			
		}

		private void btnDisagree_Clicked(object sender, EventArgs e)
		{

			// Declining closes the task and then ends the process.
			Droid.MainActivity.Instance.FinishAndRemoveTask();
			Java.Lang.JavaSystem.Exit(0);
		}

		private void btnOBDAdapterNext_Clicked(object sender, EventArgs e)
		{
			panelAdapter.IsVisible = false;
			panelOptions.IsVisible = true;
		}

		private async void btnOptionsNext_Clicked(object sender, EventArgs e)
		{
			panelOptions.IsVisible = false;
			panelProfileSelector.IsVisible = true;
		}
		private void Handle_Appearing(object sender, EventArgs e)
		{
			Xamarin.Forms.DependencyService.Get<IStatusBar>().ShowStatusBar();
		}

		void Handle_SizeChanged(object sender, EventArgs e)
		{
		}
		#endregion

		async Task AskForPersonalyzedAds()
		{
			if (SharedSettings.Current.AdsProductPurchased)
			{
				SharedSettings.Current.GDPR_ShowPersonalyzed = false;
			}
			else
			{
				// DisplayAlert returns true for the accept button, which is the personalised
				// option, and false for the other.
				SharedSettings.Current.GDPR_ShowPersonalyzed = await DisplayAlert(Translate.GetString("GDPR_Consent_Title"), Translate.GetString("GDPR_Consent_Text"), Translate.GetString("GDPR_PersonalizedAds"), Translate.GetString("GDPR_NonPersonalizedAds"));
			}
		}

		/// <summary>
		/// Reloading the language rebuilds the app's pages, which leaves this wizard.
		/// </summary>
		static void CloseAndGoToMainPage()
		{
			App.Instance.ChangeLanguage();
		}

		void numericEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Both '.' and ',' become the current culture's decimal separator, so "3.5" and "3,5"
			// parse alike.
			var fixedString = e.NewTextValue.Replace(".", CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator)
				.Replace(",", CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator);
			var inputView = sender as Entry;
			if (inputView == entryL)
			{
				if (SharedSettings.Current.UseLitersForVolume)
				{
					decimal number;
					// Empty text or a lone minus sign counts as zero, so the user can clear the
					// field or begin a negative number.
					if (e.NewTextValue == "" || e.NewTextValue == "-")
					{
						SharedSettings.Current.FuelPriceForLitre = 0;
					}
					else if (decimal.TryParse(fixedString, out number))
					{
						SharedSettings.Current.FuelPriceForLitre = number;
					}
					else
					{
						// Unparsable input puts the previous text back and stores its value.
						// Setting Text raises this handler again with the old text.
						if (!decimal.TryParse(e.OldTextValue, out number))
						{
							number = 0;
						}
						SharedSettings.Current.FuelPriceForLitre = number;
						inputView.Text = e.OldTextValue;
					}
				}
			}
			// When volume is shown in gallons, the typed price is per gallon and is stored per
			// litre.
			if (inputView == entryL)
            {
				if (!SharedSettings.Current.UseLitersForVolume)
                {
					decimal number;
					if (e.NewTextValue == "" || e.NewTextValue == "-")
					{
						SharedSettings.Current.FuelPriceForLitre = 0;
						return;
					}
					if (decimal.TryParse(fixedString, out number))
					{
						// These are gallons per litre, US and imperial. A US price of 4 per gallon
						// becomes 4 × 0.264172 = 1.056688 per litre.
						decimal conversionRate = SharedSettings.Current.UseUSGallon ? 0.264172M : 0.2199692M;
						decimal litersVal = number * conversionRate;
						SharedSettings.Current.FuelPriceForLitre = litersVal;
					}
					else if(decimal.TryParse(e.OldTextValue, out number))
					{
						decimal conversionRate = SharedSettings.Current.UseUSGallon ? 0.264172M : 0.2199692M;
						decimal litersVal = number * conversionRate;
						SharedSettings.Current.FuelPriceForLitre = litersVal;
						inputView.Text = e.OldTextValue;
					}
					else
					{						
						number = 0;
						SharedSettings.Current.FuelPriceForLitre = number;
						// If the old text does not parse either, the field is cleared and the
						// price is set to zero.
						inputView.Text = "";
					}

				}
			}
		}

		void numericEntry_SizeChanged(object sender, EventArgs e)
		{
			var inputView = sender as Entry;
			if (inputView == entryL)
			{
				if (SharedSettings.Current.UseLitersForVolume)
				{
					entryL.Text = SharedSettings.Current.FuelPriceForLitre.ToString();
				}
                else
                {
					decimal conversionRate = SharedSettings.Current.UseUSGallon ? 0.264172M : 0.2199692M;
					// Dividing by the same rate undoes the conversion on display: 1.056688 /
					// 0.264172 shows as "4.00".
					var val = SharedSettings.Current.FuelPriceForLitre / conversionRate;
					entryL.Text = val.ToString("0.00");
				}
			}
		}
		void fuelEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			var fixedString = e.NewTextValue.Replace(".", CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator)
				.Replace(",", CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator);
			var inputView = sender as Entry;
			var settingsObject = SharedSettings.Current;
			// The entry's ClassId names the settings property it edits. That property must accept
			// a double, because only doubles are written.
			PropertyInfo property = settingsObject.GetType().GetProperty(inputView.ClassId);
			// Here only empty text is treated as zero. A lone "-" goes through parsing.
			if (e.NewTextValue == "")
			{
				property.SetValue(settingsObject, 0d);
				return;
			}
			double number = 0;
			if (double.TryParse(fixedString, out number))
			{
				property.SetValue(settingsObject, number);
			}
			else
			{
				if (!double.TryParse(e.OldTextValue, out number))
				{
					number = 0;
				}
				property.SetValue(settingsObject, number);
				inputView.Text = e.OldTextValue;
			}
		}

		void fuelEntry_SizeChanged(object sender, EventArgs e)
		{
			var inputView = sender as Entry;
			var settingsObject = SharedSettings.Current;
			// The entry's text is refreshed from the property named by its ClassId, using the
			// default ToString format.
			object value = settingsObject.GetType().GetProperty(inputView.ClassId).GetValue(settingsObject);
			inputView.Text = value.ToString();
		}

		void RbTheme_StateChanged(object sender, StateChangedEventArgs e)
		{
			// The first checked button in this order decides the theme. If none is checked, the
			// stored theme stays as it is.
			if (btnDarkDash.IsChecked == true)
			{
				SharedSettings.Current.DashboardTheme = 0;
			}
			else if (btnLightDash.IsChecked == true)
			{
				SharedSettings.Current.DashboardTheme = 1;
			}
			else if (btnCarScannerDash.IsChecked == true)
			{
				SharedSettings.Current.DashboardTheme = 2;
			}
		}

		private async void btnPermissions_Clicked(object sender, EventArgs e)
		{
			PermissionHelper.OpenPermissionsSettings();
		}

		private async void ProfileSelector_WindowCloseRequested(object sender, bool profileSelected)
	    {
		    // The selector's flag tells whether a profile was chosen. If it was not, the wizard
		    // steps back to the options panel.
		    if (profileSelected)
		    {
				// Consent is awaited before the app reloads, so the choice is stored first.
				await AskForPersonalyzedAds();
				CloseAndGoToMainPage();
			}
		    else
		    {
			    panelProfileSelector.IsVisible = false;
				panelOptions.IsVisible = true;
			}
	    }
    }
}
