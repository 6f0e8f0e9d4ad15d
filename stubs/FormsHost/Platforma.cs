// Stand-in for the platform part of Xamarin.Forms' Android renderers: the services that
// Xamarin.Forms asks of its platform, and the main thread, as one queue that the host runs.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    // The main thread: what is posted runs in order when the host pumps; the async void methods
    // that are still under way are counted, so the host knows when the page's own work is done.
    public class WatekGlowny : SynchronizationContext
    {
        private readonly BlockingCollection<Action> kolejka = new BlockingCollection<Action>();
        private int operacje;

        public override void Post(SendOrPostCallback d, object state) => kolejka.Add(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override void OperationStarted() => Interlocked.Increment(ref operacje);
        public override void OperationCompleted() => Interlocked.Decrement(ref operacje);

        public void Wykonaj(Action akcja, Func<bool> czekaNaUzytkownika)
        {
            var poprzedni = Current;
            SetSynchronizationContext(this);
            try
            {
                akcja();
                var koniec = DateTime.UtcNow.AddSeconds(60);
                while (true)
                {
                    if (kolejka.TryTake(out var nastepna, 20))
                        nastepna();
                    else if (Volatile.Read(ref operacje) == 0 || czekaNaUzytkownika())
                        return;
                    else if (DateTime.UtcNow > koniec)
                        throw new TimeoutException("Strona nie skończyła pracy w 60 s");
                }
            }
            finally
            {
                SetSynchronizationContext(poprzedni);
            }
        }
    }

    public class Platforma : IPlatformServices, ISystemResourcesProvider
    {
        private readonly Host host;

        public Platforma(Host host) => this.host = host;

        public bool IsInvokeRequired => SynchronizationContext.Current != host.Watek;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// This is always Light here, while Android reports the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => host.Watek.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => host.Watek.Post(s => { if (callback()) StartTimer(interval, callback); }, null));
        }

        public void OpenUriAction(Uri uri)
        {
            host.OtwarteAdresy.Add(uri);
            host.Wypisz?.Invoke("OPEN " + uri);
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every named colour comes back as Color.Default here instead of the platform's colour.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Every view measures as zero here, where Android measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        /// <summary>
        /// Anything that asks for a ticker, such as an animation, throws here, while Android
        /// supplies one.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void QuitApplication() => Environment.Exit(0);
    }
}
