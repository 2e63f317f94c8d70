// Stand-in for the outside packages the app uses besides Android: Xamarin.Essentials (Platform.Init,
// FilePicker), ZXing.Net.Mobile (MobileBarcodeScanner: the phone's camera) and AppCenter
// (Analytics, Crashes: nothing is sent anywhere).
// Xamarin.Essentials 1.8.1 is served, but its net10.0 build already declares Platform, FilePicker,
// PickOptions and FileResult, so standing in two of them beside it clashes in src (CS0433); these
// four are therefore stood in here and the package is not referenced.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.StandIn;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { CurrentActivity = activity; }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
    }

    public class FileBase
    {
        internal FileBase(string fullPath) { FullPath = fullPath; FileName = Path.GetFileName(fullPath); }
        public string FullPath { get; }
        public string FileName { get; }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(new FileStream(FullPath, FileMode.Open, FileAccess.Read));
    }

    public class FileResult : FileBase
    {
        internal FileResult(string fullPath) : base(fullPath) { }
    }

    /// <summary>The system file picker: waits for the phone's answer (Phone.Pick), null when cancelled.</summary>
    public static class FilePicker
    {
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var source = new TaskCompletionSource<FileResult>();
            Android.App.Activity activity = Phone.CurrentActivity;
            activity?.PauseForResult();
            Phone.AwaitPick("file", path =>
            {
                Phone.Post(() => activity?.ResumeAfterResult());
                Phone.Post(() => source.SetResult(path == null ? null : new FileResult(path)));
            });
            return source.Task;
        }
    }
}

namespace ZXing
{
    /// <summary>A decoded barcode.</summary>
    public sealed class Result
    {
        public Result(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace ZXing.Mobile
{
    /// <summary>The camera scanner: waits for what the phone's camera sees (Phone.Camera), null when cancelled.</summary>
    public class MobileBarcodeScanner
    {
        public static void Initialize(Android.App.Application app) { }

        public Task<ZXing.Result> Scan()
        {
            var source = new TaskCompletionSource<ZXing.Result>();
            Android.App.Activity activity = Phone.CurrentActivity;
            activity?.PauseForResult();
            Phone.AwaitScan(text =>
            {
                Phone.Post(() => activity?.ResumeAfterResult());
                Phone.Post(() => source.SetResult(text == null ? null : new ZXing.Result(text)));
            });
            return source.Task;
        }
    }
}

namespace Microsoft.AppCenter
{
    public enum LogLevel { Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6, Assert = 7, None = 99 }

    public static class AppCenter
    {
        public static bool Configured { get; private set; }
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        public static void Start(string appSecret, params Type[] services) { Configured = true; }

        internal static void ResetProcess() { Configured = false; LogLevel = LogLevel.Assert; }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes { }
}
