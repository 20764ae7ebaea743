/*
 * Shows the live-data PID list as a searchable, sortable picker and writes the chosen PID back
 * into the page's LiveDataPIDModel binding context before leaving the page. The search bar feeds
 * Filter after a short pause, and Filter rebuilds FilteredPids from
 * LiveDataPIDModel._PIDCollection, narrowing by search words and sorting by the shared sort mode.
 * When the binding context arrives, its current selection is remembered so that Cancel or the back
 * button can restore it, while OK or tapping a row commits the new choice.
 */
using CarScannerXamarinForms.OBD2.PIDS;
using CarScannerXamarinForms.Settings;
using CarScannerXamarinForms.UserControls;
using CarScannerXamarinForms.ViewModels;

using MoreLinq;

using Syncfusion.ListView.XForms;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CarScannerXamarinForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PIDSelectorPage : ContentPage
	{
		/// <summary>
		/// Set when the binding context arrives, and written back by cancel and back navigation.
		/// </summary>
		private IPID oldItem;

		private SmartCollection<PID> _FilteredPids = new SmartCollection<PID>();
		private string _Filter = "";
		/// <summary>
		/// Latest search text, compared after the delay so only the last keystroke in a burst
		/// applies the filter.
		/// </summary>
		private string filtertext = "";

		public PIDSelectorPage()
		{
			InitializeComponent();

			// The list keeps this one collection instance, so UpdateFilter refills it with Reset
			// instead of replacing it.
			lvPids.ItemsSource = FilteredPids;

			searchBar.BindingContext = this;

			UpdateFilter();
		}

		private void PIDSelectorPage_Disappearing(object sender, EventArgs e)
		{
		}

		public SmartCollection<PID> FilteredPids { get { return _FilteredPids; } }

		public string Filter
		{
			get { return _Filter; }
			// Every assignment re-runs the filter, even if the value is unchanged.
			set
			{
				_Filter = value;
				OnPropertyChanged("Filter");
				UpdateFilter();
			}
		}

		private void btnSort_Clicked(object sender, EventArgs e)
		{
			// Cycles None → NameAsc → NameDesc → Id, and from Id back to NameAsc.
			if (SharedSettings.Current.PIDSortingMode == SharedSettings.PIDSortingModes.None) SharedSettings.Current.PIDSortingMode = SharedSettings.PIDSortingModes.NameAsc;
			else if (SharedSettings.Current.PIDSortingMode == SharedSettings.PIDSortingModes.NameAsc) SharedSettings.Current.PIDSortingMode = SharedSettings.PIDSortingModes.NameDesc;
			else if (SharedSettings.Current.PIDSortingMode == SharedSettings.PIDSortingModes.NameDesc) SharedSettings.Current.PIDSortingMode = SharedSettings.PIDSortingModes.Id;
			else SharedSettings.Current.PIDSortingMode = SharedSettings.PIDSortingModes.NameAsc;

			UpdateFilter();
		}

		/// <summary>
		/// Both None and Id order by Id, because None falls through to the default branch.
		/// </summary>
		IEnumerable<PID> Sort(IEnumerable<PID> collection)
		{
			switch (SharedSettings.Current.PIDSortingMode)
			{
				case SharedSettings.PIDSortingModes.NameAsc:
					return collection.OrderBy(x => x.Name);
				case SharedSettings.PIDSortingModes.NameDesc:
					return collection.OrderByDescending(x => x.Name);
				case SharedSettings.PIDSortingModes.Id:
				default:
					return collection.OrderBy(x => x.Id);
			}
		}

		void UpdateFilter()
		{
			if (string.IsNullOrEmpty(Filter))
			{
				IEnumerable<PID> filterdPIDs = Sort(LiveDataPIDModel._PIDCollection.Where(x => x != null));
				FilteredPids.Reset(filterdPIDs);
			}
			else
			{
				// Text made only of spaces trims to empty, so it skips word matching and only
				// sorts.
				string filter = Filter.Trim();
				IEnumerable<PID> filterdPIDs = LiveDataPIDModel._PIDCollection.Where(x => x != null);
				if (!string.IsNullOrEmpty(filter))
				{
					// Each word must appear, case-insensitively, in Name or ShortName, and
					// different words may match different fields; "rpm eng" keeps a PID named
					// "Engine RPM". Double spaces yield empty words, which IndexOf matches
					// everywhere.
					var splittedFilter = filter.Split(' ');

					foreach (var word in splittedFilter)
					{
						filterdPIDs = filterdPIDs.Where(x => x != null && ((!string.IsNullOrEmpty(x.Name) && x.Name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0) ||
																														(!string.IsNullOrEmpty(x.ShortName) && x.ShortName.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)));
					}
				}

				filterdPIDs = Sort(filterdPIDs);
				FilteredPids.Reset(filterdPIDs);
			}
		}

		private async void searchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			filtertext = searchBar.Text;
			// Typing "abc" quickly starts three waits, but only the one whose captured text still
			// equals the search bar applies the filter.
			await Task.Delay(500);
			if (filtertext == searchBar.Text)
			{
				try
				{
					Filter = filtertext;

					// Keeps the selected row in view after refiltering, or otherwise brings the
					// first match into view.
					if (lvPids.SelectedItem != null) lvPids.ScrollTo(lvPids.SelectedItem, Syncfusion.ListView.XForms.ScrollToPosition.Start, true);
					else lvPids.ScrollTo(FilteredPids.FirstOrDefault(), Syncfusion.ListView.XForms.ScrollToPosition.MakeVisible, true);
				}
				catch {; }
			}
		}

		private void Handle_SizeChanged(object sender, EventArgs e)
		{

		}

		public IPID SelectedPID
		{
			get; 
			private set;
		}

		private void Page_BindingContextChanged(object sender, EventArgs e)
		{
			var bindingContext = BindingContext as LiveDataPIDModel;
			// Captured before any new selection, so Cancel can return the model to this PID.
			oldItem = bindingContext.SelectedPID;
			lvPids.SelectedItem = bindingContext.SelectedPID;
			lvPids.ScrollTo(lvPids.SelectedItem, Syncfusion.ListView.XForms.ScrollToPosition.Center, false);
		}

		private async void btnOK_Clicked(object sender, EventArgs e)
		{
			var bindingContext = this.BindingContext as LiveDataPIDModel;
			if (bindingContext != null) bindingContext.SelectedPID = lvPids.SelectedItem as PID;
			// SelectedPID is set even when the binding context is not a LiveDataPIDModel.
			SelectedPID = lvPids.SelectedItem as PID;
			await Navigation.PopAsync(animated: true);
		}

		private async void Handle_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			// The row list is disabled during the pop so that a second tap cannot start another
			// navigation.
			if (sender is View v) v.IsEnabled = false;
			(BindingContext as LiveDataPIDModel).SelectedPID = e.ItemData as PID;
			await Navigation.PopAsync(animated: true);
			if (sender is View v2) v2.IsEnabled = true;
		}

		private async void btnCancel_Clicked(object sender, EventArgs e)
		{
			(sender as VisualElement).IsEnabled = false;
			var bindingContext = this.BindingContext as LiveDataPIDModel;
			if (bindingContext != null) bindingContext.SelectedPID = oldItem;
			SelectedPID = oldItem;
			await Navigation.PopAsync(animated: true);
			(sender as VisualElement).IsEnabled = true;
		}

		protected override bool OnBackButtonPressed()
		{
			// Back runs the cancel path, and returning true stops the default pop, since
			// btnCancel_Clicked already pops the page.
			btnCancel_Clicked(this, EventArgs.Empty);
			return true;
		}

		private async void Info_Clicked(object sender, EventArgs e)
		{
			// The info button sits inside a row, so its BindingContext is that row's PID.
			PID item = (sender as Button).BindingContext as PID;
			await DisplayAlert(item.Name, item.GetAnnotation(), "OK");
		}
	}
}
