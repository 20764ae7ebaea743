// Stand-ins for two plug-ins whose Android halves can't be had here: Sounds.FormsPlugin (the
// notification sounds, listed from the Notifications folder of the stand-in external storage) and
// Xamarin.Essentials' MainThread (the served build throws on net10.0; every thread is the main
// thread here, so the action runs at once).
using System;
using System.IO;

namespace Sounds.FormsPlugin.Abstractions
{
    public interface ISoundManager
    {
    }
}

namespace Sounds.FormsPlugin.Android
{
    public static class CrossSoundManager
    {
        class SoundManager : Abstractions.ISoundManager
        {
        }

        public static Abstractions.ISoundManager Current { get; } = new SoundManager();

        /// <summary>The sound files in Notifications under external storage.</summary>
        public static string[] GetAvailableSounds()
        {
            string folder = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Notifications");
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }
    }
}

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => action();
    }
}
