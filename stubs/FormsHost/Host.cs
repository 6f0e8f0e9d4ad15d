// Stand-in for the Android host (Android and Xamarin.Forms' Android renderers), which cannot run
// here: it gives Xamarin.Forms a platform, answers alerts, hands the app its database path and the
// Bluetooth adapter (the scale stand-in), shows the current page as text and takes the user's taps
// and typing. No layout, colours or drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BluetoothClassic;
using Plugin.BluetoothClassic.Abstractions;
using solvavo;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public class Host
    {
        private static Host biezacy;

        public WatekGlowny Watek { get; } = new WatekGlowny();
        public WagaBluetooth Waga { get; } = new WagaBluetooth();
        public List<string> Alerty { get; } = new List<string>();
        public List<Uri> OtwarteAdresy { get; } = new List<Uri>();
        public AlertArguments OczekujacyAlert { get; private set; }
        public Action<string> Wypisz { get; set; }
        public App App { get; private set; }

        static Host()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Host), Page.AlertSignalName, (strona, alert) => biezacy.PokazAlert(alert));
        }

        public Host(string bazaDanych)
        {
            biezacy = this;
            var platforma = new Platforma(this);
            Device.PlatformServices = platforma;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platforma);
            DependencyService.RegisterSingleton<IBluetoothAdapter>(Waga);
            Wykonaj(() =>
            {
                App = new App(bazaDanych);
                // The renderers enable each page that is shown; a page's alerts wait until then.
                App.DescendantAdded += (s, e) => { if (e.Element is Page p) p.IsPlatformEnabled = true; };
                // The root and its first page exist before the handler is attached, so they are
                // enabled here by hand.
                App.MainPage.IsPlatformEnabled = true;
                Strona.IsPlatformEnabled = true;
                // As the renderers do, a push or pop ends on the main thread after the call.
                var nawigacja = (INavigationPageController)App.MainPage;
                nawigacja.PushRequested += Przejscie;
                nawigacja.PopRequested += Przejscie;
                nawigacja.PopToRootRequested += Przejscie;
            });
        }

        private void Przejscie(object sender, NavigationRequestedEventArgs e)
        {
            var koniec = new TaskCompletionSource<bool>();
            Watek.Post(_ => koniec.SetResult(true), null);
            e.Task = koniec.Task;
        }

        public NavigationPage Nawigacja => (NavigationPage)App.MainPage;
        public Page Strona => Nawigacja.CurrentPage;

        public void Wykonaj(Action akcja) => Watek.Wykonaj(akcja, () => OczekujacyAlert != null);

        private void PokazAlert(AlertArguments alert)
        {
            string tekst = $"ALERT {alert.Title}: {alert.Message} [{string.Join(", ", new[] { alert.Accept, alert.Cancel }.Where(p => p != null))}]";
            Alerty.Add(tekst);
            Wypisz?.Invoke(tekst);
            // An alert with no accept button is answered false at once and only its text is kept.
            // On Android the dialog stays up until the user dismisses it. Only alerts with an
            // accept button wait here for Odpowiedz.
            if (alert.Accept == null) alert.SetResult(false);
            else OczekujacyAlert = alert;
        }

        public void Odpowiedz(bool tak)
        {
            var alert = OczekujacyAlert ?? throw new ArgumentException("Brak alertu z pytaniem");
            OczekujacyAlert = null;
            Wykonaj(() => alert.SetResult(tak));
        }

        // What the user sees: the visible elements of the current page, in order, as text.
        public static IEnumerable<Element> Widoczne(Element element)
        {
            if (element is VisualElement v && !v.IsVisible) yield break;
            yield return element;
            if (element is ListView) yield break;
            foreach (var dziecko in ((IElementController)element).LogicalChildren)
                foreach (var e in Widoczne(dziecko))
                    yield return e;
        }

        public static IList<Cell> Wiersze(ListView lista) => ((ITemplatedItemsView<Cell>)lista).TemplatedItems.Cast<Cell>().ToList();

        public static string TekstWiersza(Cell komorka)
        {
            if (komorka is TextCell t) return t.Text + " | " + t.Detail;
            return string.Join(" | ", Widoczne(((ViewCell)komorka).View).OfType<Label>().Select(l => l.Text));
        }

        public string Ekran()
        {
            var s = new StringBuilder();
            s.AppendLine($"=== {Strona.Title} ===" + string.Concat(Strona.ToolbarItems.Select(t => $" [{t.Text}]")));
            foreach (var e in Widoczne(Strona))
            {
                string nazwa = e.StyleId == null ? "" : " " + e.StyleId;
                switch (e)
                {
                    case Label l: s.AppendLine($"label{nazwa}: {l.Text}"); break;
                    case Entry en: s.AppendLine($"entry{nazwa}: " + (string.IsNullOrEmpty(en.Text) ? $"({en.Placeholder})" : en.IsPassword ? new string('*', en.Text.Length) : en.Text)); break;
                    case SearchBar sb: s.AppendLine($"search{nazwa}: " + (string.IsNullOrEmpty(sb.Text) ? $"({sb.Placeholder})" : sb.Text)); break;
                    case Button b: s.AppendLine($"button{nazwa}: [{b.Text}]"); break;
                    case ActivityIndicator a when a.IsRunning: s.AppendLine($"activity{nazwa}: ..."); break;
                    case ListView lv:
                        var wiersze = Wiersze(lv);
                        s.AppendLine($"list{nazwa}: {wiersze.Count} rows");
                        for (int i = 0; i < wiersze.Count; i++) s.AppendLine($"  {i + 1}. {TekstWiersza(wiersze[i])}");
                        break;
                }
            }
            return s.ToString();
        }

        private T Znajdz<T>(string nazwa, Func<T, bool> warunek = null) where T : Element
        {
            return Widoczne(Strona).OfType<T>().FirstOrDefault(e => e.StyleId == nazwa || (warunek?.Invoke(e) ?? false))
                ?? throw new ArgumentException($"Na stronie nie ma: {nazwa}");
        }

        // tap: a toolbar item, a button or a label with a tap gesture, by name or text.
        public void Dotknij(string nazwa)
        {
            var pozycja = Strona.ToolbarItems.FirstOrDefault(t => t.Text == nazwa || t.StyleId == nazwa);
            if (pozycja != null)
            {
                Wykonaj(() => ((IMenuItemController)pozycja).Activate());
                return;
            }
            var element = Znajdz<View>(nazwa, v => v is Button b ? b.Text == nazwa : v is Label l && l.Text == nazwa);
            // Only Clicked and the button's command are raised here. A real tap on Android also
            // raises Pressed and Released, which this host never sends.
            if (element is Button przycisk) Wykonaj(() => ((IButtonController)przycisk).SendClicked());
            else if (element is Label etykieta && etykieta.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                Wykonaj(() => { foreach (var g in etykieta.GestureRecognizers.OfType<TapGestureRecognizer>()) g.SendTapped(etykieta); });
            else throw new ArgumentException($"Nie da się dotknąć: {nazwa}");
        }

        public void Wpisz(string nazwa, string tekst)
        {
            var pole = Znajdz<View>(nazwa);
            if (pole is Entry e) Wykonaj(() => e.Text = tekst);
            else if (pole is SearchBar sb) Wykonaj(() => sb.Text = tekst);
            else throw new ArgumentException($"Nie da się pisać w: {nazwa}");
        }

        public void Zatwierdz(string nazwa) => Wykonaj(Znajdz<Entry>(nazwa).SendCompleted);

        private Cell Komorka(string lista, int numer, out ListView widok)
        {
            widok = Znajdz<ListView>(lista);
            var wiersze = Wiersze(widok);
            if (numer < 1 || numer > wiersze.Count) throw new ArgumentException($"Lista {lista} nie ma wiersza {numer}");
            return wiersze[numer - 1];
        }

        public void Wiersz(string lista, int numer)
        {
            var komorka = Komorka(lista, numer, out var widok);
            Wykonaj(() => widok.NotifyRowTapped(numer - 1, komorka));
        }

        public void Przytrzymaj(string lista, int numer, string menu)
        {
            var akcja = Komorka(lista, numer, out _).ContextActions.FirstOrDefault(m => m.Text == menu)
                ?? throw new ArgumentException($"Wiersz nie ma akcji: {menu}");
            Wykonaj(() => ((IMenuItemController)akcja).Activate());
        }

        /// <summary>
        /// This pops directly with PopAsync. On Android the back key first goes through the page's
        /// OnBackButtonPressed, so a page that overrides it is bypassed here.
        /// </summary>
        public void Wstecz() => Wykonaj(() => Nawigacja.PopAsync());
    }
}
