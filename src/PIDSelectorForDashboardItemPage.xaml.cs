/*
 * Shows a searchable, sortable list of PIDs so the user can pick one for the DashboardItem that is
 * set as the page's binding context. Typing in the search bar is debounced, then assigned to
 * Filter, whose setter rebuilds FilteredPids from LiveDataPIDModel._PIDCollection via UpdateFilter
 * and Sort. The list is limited to custom action PIDs or to sensor PIDs, depending on the
 * constructor flag. Tapping a row copies that PID into the dashboard item, starts it, queues its
 * OBD requests and pops the page.
 */
using CarScannerXamarinForms.Dashboard;
using CarScannerXamarinForms.OBD2;
using CarScannerXamarinForms.OBD2.PIDS;
using CarScannerXamarinForms.Settings;
using CarScannerXamarinForms.UserControls;
using CarScannerXamarinForms.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CarScannerXamarinForms
{
  public partial class PIDSelectorForDashboardItemPage : ContentPage
  {
    /// <summary>
    /// Fixed at construction; decides which half of the PID collection UpdateFilter offers.
    /// </summary>
    private bool SearchForActionPids;
    private SmartCollection<PID> _FilteredPids = new SmartCollection<PID>();
    public SmartCollection<PID> FilteredPids => _FilteredPids;
    private string _Filter = "";
    public string Filter
    {
      get => _Filter;
      set
      {
        _Filter = value;
        OnPropertyChanged("Filter");
        UpdateFilter();
      }
    }
    private string filtertext = "";
    private int oldItem = PID.Empty.Id;

    /// <summary>
    /// The list view is bound to the one FilteredPids instance here, so later filtering only resets
    /// its contents. The initial UpdateFilter call fills it before the page is shown.
    /// </summary>
    public PIDSelectorForDashboardItemPage(bool SearchForActionPids)
    {
      this.SearchForActionPids = SearchForActionPids;
      InitializeComponent();
      lvPids.ItemsSource = FilteredPids;
      searchBar.BindingContext = this;
      UpdateFilter();
    }

    private void Page_Disappearing(object sender, EventArgs e)
    {
    }

    private void btnSort_Clicked(object sender, EventArgs e)
    {
      // Cycles Id, NameAsc, NameDesc, back to Id; any other mode (None, which Sort treats as Id)
      // goes on to NameAsc.
      if (SharedSettings.Current.PIDSortingMode == SharedSettings.PIDSortingModes.Id) SharedSettings.Current.PIDSortingMode = SharedSettings.PIDSortingModes.NameAsc;
      else if (SharedSettings.Current.PIDSortingMode == SharedSettings.PIDSortingModes.NameAsc) SharedSettings.Current.PIDSortingMode = SharedSettings.PIDSortingModes.NameDesc;
      else if (SharedSettings.Current.PIDSortingMode == SharedSettings.PIDSortingModes.NameDesc) SharedSettings.Current.PIDSortingMode = SharedSettings.PIDSortingModes.Id;
      else SharedSettings.Current.PIDSortingMode = SharedSettings.PIDSortingModes.NameAsc;
      // Rebuilds the list so the new sort order shows at once.
      UpdateFilter();
    }

    /// <summary>
    /// Returns a deferred LINQ query, so ordering is only done when the result is enumerated.
    /// </summary>
    private IEnumerable<PID> Sort(IEnumerable<PID> collection)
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

    private void UpdateFilter()
    {
      if (string.IsNullOrEmpty(Filter))
      {
        var newLst = Sort(LiveDataPIDModel._PIDCollection.Where(x => x != null));
        if (SearchForActionPids) newLst = newLst.Where(x => (x != null) && (x == PID.Empty || x is CustomPID && ((x as CustomPID).IsAction)));
        else newLst = newLst.Where(x => x != null && (!(x is CustomPID) || !(x as CustomPID).IsAction));
        FilteredPids.Reset(newLst);
      }
      else
      {
        var SearchText = Filter.Trim();

        IEnumerable<PID> ToSearch = LiveDataPIDModel._PIDCollection.Where(x => x != null);
        // Action mode keeps PID.Empty plus custom action PIDs; sensor mode keeps everything except
        // custom action PIDs. The empty-filter branch applies the same rule, and both drop null
        // entries.
        if (SearchForActionPids) ToSearch = ToSearch.Where(x => x == PID.Empty || x is CustomPID && ((x as CustomPID).IsAction));
        else ToSearch = ToSearch.Where(x => !(x is CustomPID) || !(x as CustomPID).IsAction);

        if (!string.IsNullOrEmpty(SearchText))
        {
          // Every word must match, each in Name or ShortName, case-insensitively; "coolant temp"
          // keeps a PID named "Coolant Temperature". A double space yields an empty word, which
          // IndexOf finds at 0 in any non-empty name.
          var words = SearchText.Split(' ');
          foreach (var word in words)
          {
            ToSearch = ToSearch.Where(x =>
                            (!string.IsNullOrEmpty(x.Name) && x.Name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0) ||
                            (!string.IsNullOrEmpty(x.ShortName) && x.ShortName.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));
          }
        }
        var newLst = Sort(ToSearch);
        FilteredPids.Reset(newLst);
      }
    }

    private async void searchBar_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Debounce: each keystroke records the text, and after 500 ms only the handler whose text is
      // still current applies it. Typing "rpm" quickly raises three events, but only the last sets
      // Filter.
      filtertext = searchBar.Text;
      await Task.Delay(500);
      if (filtertext == searchBar.Text)
      {
        try
        {
          Filter = filtertext;
          // Keeps the selected PID in view after refiltering, or else scrolls to the top of the
          // new list.
          if (lvPids.SelectedItem != null) lvPids.ScrollTo(lvPids.SelectedItem, Syncfusion.ListView.XForms.ScrollToPosition.MakeVisible, true);
          else lvPids.ScrollTo(FilteredPids.FirstOrDefault(), Syncfusion.ListView.XForms.ScrollToPosition.Start, true);
        }
        catch { }
      }
    }
    private void Handle_SizeChanged(object sender, EventArgs e)
    {
    }

    private void Handle_Appearing(object sender, EventArgs e)
    {
      // Uses the selection made in Page_BindingContextChanged. Errors from ScrollTo are swallowed,
      // for example when no item is selected.
      try { lvPids.ScrollTo(lvPids.SelectedItem, Syncfusion.ListView.XForms.ScrollToPosition.End, false); }
      catch { }
      //Wird nur einmal aufgerufen, wenn die Seite erzeugt wird...
      Appearing -= Handle_Appearing;
    }

    public PID SelectedPID { get; private set; }

    private void Page_BindingContextChanged(object sender, EventArgs e)
    {
      var dashboardItem = BindingContext as DashboardItem; //hier ist noch keine ScrollPosition gesetzt. Das muss im Handle_appearing passieren.
      // Preselects the PID the dashboard item already shows, matched by Id.
      lvPids.SelectedItem = LiveDataPIDModel._PIDCollection.FirstOrDefault(x => x.Id == dashboardItem.PID_Id);
    }

    //Auswählvorgang
    private async void Handle_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
    {
      // Disabling the page blocks a second tap while the item is updated and the page pops.
      IsEnabled = false;
      var dashboardItem = BindingContext as DashboardItem;
      var pid = e.ItemData as PID;
      dashboardItem.PID_Id = pid.Id;
      // The dashboard item takes its range and display name from the chosen PID.
      dashboardItem.Minimum = pid.Minimum;
      dashboardItem.Maximum = pid.Maximum;
      dashboardItem.CustomName = pid.ShortName;
      dashboardItem.Start();

      var Requests = new List<OBDRequest>();
      // The item's model lists the OBD requests it needs, and each is queued on the shared reader
      // so live values start to arrive.
      dashboardItem.Model.GetRequests(Requests);
      foreach (var request in Requests)
      {
        App.OBDReader.AddRequestToQueue(request);
      }

      await Navigation.PopAsync(true);
      IsEnabled = true;
    }

    private async void btnCancel_Clicked(object sender, EventArgs e)
    {
      (sender as VisualElement).IsEnabled = false;
      await Navigation.PopAsync(true);
      (sender as VisualElement).IsEnabled = true;
    }

    protected override bool OnBackButtonPressed()
    {
      // Passes the page as sender, so the whole page is disabled during the pop. Returning true
      // stops the default back navigation from popping a second time.
      btnCancel_Clicked(this, null);
      return true;
    }

    private async void Info_Clicked(object sender, EventArgs e)
    {
      // Each row's info button carries its PID as its binding context.
      var pid = (sender as Button).BindingContext as PID;
      await DisplayAlert(pid.Name, pid.GetAnnotation(), "OK");
    }
  }
}
