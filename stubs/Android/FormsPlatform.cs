// Stand-in for Xamarin.Forms.Platform.Android, the renderer half of Xamarin.Forms that needs
// Android: Forms.Init and FormsAppCompatActivity.LoadApplication. It draws nothing. It makes each
// shown or pushed page live (IsPlatformEnabled, layout on a 360 x 640 screen, Appearing,
// Disappearing) and answers alerts at the console: each alert is printed; a two-button alert reads
// its answer (y/n) from standard input, and at the end of input takes the cancel button.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object alertSubscriber = new object();

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, args) =>
            {
                Console.WriteLine($"[Alert] {args.Title}: {args.Message}");
                if (args.Accept == null)
                {
                    Console.WriteLine($"[Alert] ({args.Cancel})");
                    args.SetResult(false);
                }
                else
                {
                    args.SetResult(global::Android.HostConsole.Ask($"[Alert] {args.Accept} / {args.Cancel}?"));
                }
            });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        static readonly Rectangle Screen = new Rectangle(Point.Zero, AndroidDeviceInfo.Screen);

        Application application;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(application.MainPage);
            };
            Show(application.MainPage);
        }

        static void Show(Page page)
        {
            Enable(page);
            if (page is NavigationPage navigationPage)
            {
                foreach (var child in navigationPage.Navigation.NavigationStack)
                    Enable(child);
                navigationPage.Pushed += (sender, e) =>
                {
                    var stack = navigationPage.Navigation.NavigationStack;
                    Enable(e.Page);
                    stack[stack.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                navigationPage.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    navigationPage.CurrentPage.SendAppearing();
                };
            }
            page.SendAppearing();
        }

        /// <summary>Makes the page and its views live and lays it out on the screen, as their renderers would.</summary>
        static void Enable(Page page)
        {
            EnableTree(page);
            page.Layout(Screen);
        }

        static void EnableTree(Element element)
        {
            if (element is VisualElement visualElement)
                ((IVisualElementController)visualElement).IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                EnableTree(child);
        }

        Page CurrentPage => (application?.MainPage as NavigationPage)?.CurrentPage ?? application?.MainPage;

        protected override void OnPause() => CurrentPage?.SendDisappearing();

        protected override void OnResume() => CurrentPage?.SendAppearing();
    }

    /// <summary>The stand-in device: a phone whose screen is 360 x 640 device-independent units, one pixel each.</summary>
    class AndroidDeviceInfo : DeviceInfo
    {
        internal static readonly Size Screen = new Size(360, 640);

        public override Size PixelScreenSize => Screen;

        public override Size ScaledScreenSize => Screen;

        public override double ScalingFactor => 1;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class AndroidPlatformServices : IPlatformServices
    {
        class TimerTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Runs the action at once on the calling thread, unlike Xamarin.Forms on Android, which
        /// posts it to the main thread's looper; IsInvokeRequired is fixed at false to match.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>Android's text sizes in device-independent units.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small:
                case NamedSize.Caption: return 12;
                case NamedSize.Medium:
                case NamedSize.Body: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Header:
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws, unlike Xamarin.Forms on Android, which returns the application's isolated
        /// storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Only prints the address, unlike Android, where an intent opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[Android] Open " + uri);

        /// <summary>
        /// The callback runs on a thread-pool timer thread rather than Android's main thread,
        /// repeats every interval and stops the first time it returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Always an empty size request, unlike Android, where the native view is measured against
        /// the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }
}
