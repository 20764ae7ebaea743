// Stand-in for Syncfusion's SfListView (a paid licence), with only the members the app uses. It
// draws nothing: a tap comes in through NotifyItemTapped, as its renderer would send it, and
// ScrollTo has no screen to scroll.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public enum ScrollToPosition
    {
        MakeVisible,
        Start,
        Center,
        End
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class SfListView : View
    {
        public IEnumerable ItemsSource { get; set; }

        public object SelectedItem { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        public void NotifyItemTapped(object itemData)
        {
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(itemData));
        }
    }
}
