// Stand-in for the phone's Xamarin.Forms platform: what an Android head sets up before it loads
// the app (platform services with a main-thread queue, device info, system resources, the store
// of Application.Properties, alerts and opened web pages). It holds no app logic.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public class Platform : IPlatformServices
    {
        static readonly BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();
        static int mainThreadId;
        static bool initialized;

        // Where the screen is printed, and opened web pages are told
        public static TextWriter Screen = Console.Out;
        public static readonly List<AlertArguments> Alerts = new List<AlertArguments>();
        public static bool Quitting;

        // Makes the calling thread the main thread and sets Forms up on it
        public static void Init()
        {
            while (mainQueue.TryTake(out _)) { }
            mainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            if (initialized)
                return;
            initialized = true;
            Device.PlatformServices = new Platform();
            Device.Info = new PhoneDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, alert) =>
            {
                lock (Alerts)
                    Alerts.Add(alert);
            });
        }

        // Runs the main-thread work queued so far, and what it queues, until none comes for a while
        public static void RunUntilQuiet()
        {
            while (RunNext(TimeSpan.FromMilliseconds(700))) { }
        }

        public static void RunFor(TimeSpan time)
        {
            DateTime end = DateTime.Now + time;
            while (DateTime.Now < end)
                RunNext(end - DateTime.Now);
        }

        // Runs the next piece of main-thread work, waiting for it at most the time given
        public static bool RunNext(TimeSpan timeout)
        {
            Render();
            if (!mainQueue.TryTake(out Action action, timeout < TimeSpan.Zero ? TimeSpan.Zero : timeout))
                return false;
            action();
            return true;
        }

        // The pages on the screen get their native side, as a renderer gives them
        static void Render()
        {
            Page main = Application.Current?.MainPage;
            if (main == null)
                return;
            // Only IsPlatformEnabled is set on the pages; no renderer or native view is made,
            // unlike a Forms Android head, which creates one for each page.
            foreach (Page page in main.Navigation.NavigationStack.Concat(main.Navigation.ModalStack).Append(main))
                page.IsPlatformEnabled = true;
        }

        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != mainThreadId;

        public void BeginInvokeOnMainThread(Action action) => mainQueue.Add(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        // Android's text sizes
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Always Light here, while on Android it follows the system's dark theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws here, while the Android platform services return the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Only prints the address; on Android the URI is opened in another app through an intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => Screen.WriteLine($"open {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public string RuntimePlatform => Device.Android;

        public void QuitApplication() => Quitting = true;

        /// <summary>
        /// Always 0 by 0 here, as there is no native view to measure; on a phone the native
        /// control's measured size is returned.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => mainQueue.Add(() => d(state));
        }

        class PhoneTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() =>
                timer = new Timer(_ => mainQueue.Add(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        class PhoneDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Application.Properties in a file in the local data folder, each value with its type
        class PropertiesStore : IDeserializer
        {
            static string FilePath => Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "PropertyStore.forms");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                var properties = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (JProperty entry in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        properties[entry.Name] = entry.Value["value"].ToObject(Type.GetType((string)entry.Value["type"]));
                }
                return Task.FromResult<IDictionary<string, object>>(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                var json = new JObject();
                foreach (KeyValuePair<string, object> property in properties.Where(p => p.Value != null))
                    json[property.Key] = new JObject { ["type"] = property.Value.GetType().FullName, ["value"] = JToken.FromObject(property.Value) };
                File.WriteAllText(FilePath, json.ToString());
                return Task.CompletedTask;
            }
        }
    }
}
