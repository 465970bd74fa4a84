// The host's stand-in for what the phone platform (Android with Xamarin.Forms' renderers) gives the
// app: a main thread with its synchronization context, timers, named sizes and colours, system
// resources and the stored application properties.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppHost
{
    /// <summary>The main (UI) thread: one loop that runs posted work in order.</summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int operations;
        int running;

        public MainLoop(Action<Exception> unhandled)
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var work in queue.GetConsumingEnumerable())
                {
                    Interlocked.Increment(ref running);
                    try { work(); }
                    catch (Exception ex) { unhandled(ex); }
                    finally { Interlocked.Decrement(ref running); }
                    AfterWork?.Invoke();
                }
            }) { IsBackground = true, Name = "Main" };
            thread.Start();
        }

        /// <summary>Runs after each piece of work, on the main thread.</summary>
        public Action AfterWork;

        public bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>No work queued or running, and no async void handler of the app still open.</summary>
        public bool Idle => queue.Count == 0 && Volatile.Read(ref running) == 0;
        public int OpenOperations => Volatile.Read(ref operations);

        public override void Post(SendOrPostCallback d, object state)
        {
            // Work posted after the app has quit (by a thread it left running) is dropped.
            try { queue.Add(() => d(state)); }
            catch (InvalidOperationException) { }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            Invoke(() => d(state));
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the work on the main thread and waits for it; its exception comes back here.</summary>
        public T Invoke<T>(Func<T> work)
        {
            var done = new TaskCompletionSource<T>();
            Post(_ => { try { done.SetResult(work()); } catch (Exception ex) { done.SetException(ex); } }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action work) => Invoke(() => { work(); return 0; });

        public void Stop() => queue.CompleteAdding();
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public PlatformServices(MainLoop loop) { this.loop = loop; }

        public bool IsInvokeRequired => !loop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light; on Android, Xamarin.Forms reads the system's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new LoopTicker(loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Every view measures 100 by 40 whatever its content or constraints, where Android
        /// measures the native view, so sizes computed here say nothing of real ones.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws, where Android gives the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Only prints the address; Android opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[Adresse öffnen] " + uri);
        public void QuitApplication() { }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 28;
                default: return 14;
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }
    }

    class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public LoopTicker(MainLoop loop) { this.loop = loop; }

        protected override void EnableTimer() => timer = new Timer(_ => loop.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    class TabletInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes and scaling; a device reports its real screen.
        /// </summary>
        public override Size PixelScreenSize => new Size(1920, 1200);
        public override Size ScaledScreenSize => new Size(1280, 800);
        public override double ScalingFactor => 1.5;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty, so the Device.Styles keys that Android fills in, such as the title and body
        /// styles, resolve to nothing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in a file in the app's local data folder across starts.</summary>
    class PropertyStore : IDeserializer
    {
        readonly string lookupUrl;

        public PropertyStore(string lookupUrl) { this.lookupUrl = lookupUrl; }

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PropertyStore.forms");
        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var properties = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                using (var stream = File.OpenRead(FilePath))
                {
                    if (stream.Length > 0) properties = (Dictionary<string, object>)Serializer.ReadObject(stream);
                }
            }
            // A lookupurl given at start replaces any saved value on every load; the platform's
            // store returns only what was saved.
            if (lookupUrl != null) properties["lookupurl"] = lookupUrl;
            return Task.FromResult<IDictionary<string, object>>(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (var stream = File.Create(FilePath))
            {
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }
}
