using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CarScannerXamarinForms.Common;
using CarScannerXamarinForms.ViewModels;
using Xamarin.Forms;

namespace CarScannerXamarinForms.Settings
{
    /// <summary>
    /// Lists the built-in generic profile and the profile files in the app's folder. A tap makes
    /// that profile the one in use; WindowCloseRequested then tells true, and the close button
    /// tells false.
    /// </summary>
    public class ProfileSelectorV2 : ContentView
    {
        public event EventHandler<bool> WindowCloseRequested;

        public ProfileSelectorV2()
        {
            // Key: the file name ("" for the generic profile); value: the profile's name.
            var profiles = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", Translate.GetString("profile_Generic")) };
            foreach (string path in Directory.GetFiles(FileSystemHelper.LocalStoragePath, "*" + CustomPIDViewModel.ProfileExtension).OrderBy(x => x))
            {
                string fileName = Path.GetFileName(path);
                profiles.Add(new KeyValuePair<string, string>(fileName, CustomPIDViewModel.Read(fileName).Name));
            }

            var list = new ListView
            {
                ItemsSource = profiles,
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, "Value");
                    return cell;
                })
            };
            list.ItemTapped += (sender, e) =>
            {
                CustomPIDViewModel.LoadProfile(((KeyValuePair<string, string>)e.Item).Key);
                WindowCloseRequested?.Invoke(this, true);
            };

            var close = new Button { Text = Translate.GetString("ios_Close") };
            close.Clicked += (sender, e) => WindowCloseRequested?.Invoke(this, false);

            Content = new StackLayout
            {
                Children = { new Label { Text = Translate.GetString("profile_Choose"), FontAttributes = FontAttributes.Bold }, list, close }
            };
        }
    }
}
