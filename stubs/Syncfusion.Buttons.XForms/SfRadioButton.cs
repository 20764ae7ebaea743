// Stand-in for Syncfusion's SfRadioButton and SfRadioGroup (a paid licence), with only the members
// the app uses. It draws nothing; a tap is IsChecked set to true. Checking one button of a group
// unchecks the others.
using System;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }

    public class SfRadioGroup : StackLayout
    {
    }

    public class SfRadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            nameof(IsChecked), typeof(bool?), typeof(SfRadioButton), false, BindingMode.TwoWay, propertyChanged: OnIsCheckedChanged);

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public string Text { get; set; }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (SfRadioButton)bindable;
            if ((bool?)newValue == true && button.Parent is SfRadioGroup group)
            {
                foreach (var other in group.Children.OfType<SfRadioButton>().Where(x => x != button))
                    other.IsChecked = false;
            }
            button.StateChanged?.Invoke(button, new StateChangedEventArgs((bool?)newValue));
        }
    }
}
