// Launcher: plays Android's part at the start. It creates the app's MainActivity, runs its
// OnCreate as Android would, and prints the page the app shows.
using System;
using CarScannerXamarinForms;
using CarScannerXamarinForms.Droid;

var activity = new MainActivity();
activity.PerformCreate(null);

var page = App.GetCurrentPage();
Console.WriteLine($"Showing {page.GetType().Name}");
