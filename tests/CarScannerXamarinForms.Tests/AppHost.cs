/*
 * Sets up one host shared by every test in the process. The module initializer runs before any
 * test. It points the app's data folder and external storage at one temp folder and sends console
 * output to an in-memory buffer. Each Start therefore reuses the folders and settings of earlier
 * tests, and only the captured text and standard input are renewed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using CarScannerXamarinForms;
using CarScannerXamarinForms.Droid;
using Xamarin.Forms;
using Xunit;

// Xamarin.Forms keeps global state (Application.Current, Device.PlatformServices).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CarScannerXamarinForms.Tests
{
    /// <summary>
    /// Starts the app as the launcher does, with its storage in a temp folder, what it prints
    /// captured and the answers to its prompts given on standard input.
    /// </summary>
    static class AppHost
    {
        /// <summary>
        /// A new GUID per test run keeps runs apart, while the tests of one run share this folder
        /// and whatever the app stored in it.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "carscanner-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string ExternalStorage = Path.Combine(Root, "sdcard");
        static readonly StringWriter output = new StringWriter();
        static readonly TextWriter syncOutput = TextWriter.Synchronized(output);

        [ModuleInitializer]
        internal static void SetUp()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "app"));
            Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE", ExternalStorage);
            Console.SetOut(syncOutput);
        }

        public static App Start(params string[] answers)
        {
            Answer(answers);
            // Clears only the captured text, under the writer's lock, so what a test reads begins
            // with this start.
            lock (syncOutput)
                output.GetStringBuilder().Clear();
            new MainActivity().PerformCreate(null);
            return App.Instance;
        }

        public static void Answer(params string[] answers)
        {
            // Each answer becomes one line of input, and once they are used up, further reads hit
            // the end of input.
            Console.SetIn(new StringReader(string.Join("\n", answers)));
        }

        public static string Output
        {
            get { lock (syncOutput) return output.ToString(); }
        }

        public static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Polls every 20 ms and gives up after 20 seconds, putting the captured output
                // into the exception.
                if (watch.Elapsed > TimeSpan.FromSeconds(20))
                    throw new TimeoutException("Output so far:\n" + Output);
                Thread.Sleep(20);
            }
        }

        public static INavigation Navigation => App.Instance.MainPage.Navigation;

        public static T Find<T>(Element page, string name) => page.FindByName<T>(name);
    }
}
