// Stand-in for Xamarin.Essentials: its served netstandard build throws for every call the app makes
// (AppInfo, MainThread, Launcher, Connectivity), so these do that work on this machine.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>The version of the app (the assembly of the running Application).</summary>
        public static string VersionString => Application.Current?.GetType().Assembly.GetName().Version?.ToString();
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>This machine counts as a connected device.</summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>Shows which file the device would open in its viewer app.</summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine("[Datei öffnen] " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}
