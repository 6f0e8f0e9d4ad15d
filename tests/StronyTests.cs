/*
 * Runs the app's pages end to end through the test host. Each test seeds its own SQLite file with
 * an account row and any products, bottles or sheets, then calls Start. It then taps, types,
 * long-presses and answers dialogs, and checks screen text, alerts, list rows and stored tables.
 * Small helpers build the shared fixtures: sheets, one vodka bottle, opening alcohol counting, and
 * a pair of counted sheets. The tests cover the menu, sheet creation, standard and alcohol
 * counting with and without a scale, sheet lists and deletion, settings and the price checker.
 */
using System.Linq;
using Plugin.BluetoothClassic;
using solvavo.Models;
using solvavo.Views;
using Xamarin.Forms;
using Xunit;

namespace solvavo.Tests
{
    public class StronyTests : TestAplikacji
    {
        /// <summary>
        /// Appends the id as the last digit of the day in the sheet's date, so a higher id sorts as
        /// newer; ids are expected to stay single-digit.
        /// </summary>
        private static NazwaArkuszaClass Arkusz(int id, string nazwa, string rodzaj) =>
            new NazwaArkuszaClass { nazwaArk_Id = id, nazwaArk_Nazwa = nazwa, nazwaArk_Rodzaj = rodzaj, nazwaArk_Data = "2026-12-0" + id + " 10:00:00" };

        /// <summary>
        /// Bottle weights that the alcohol tests trace against: 850 g shows 350 ml, 1200 g shows
        /// 700 ml, and 400 g (below the 500 g empty weight) is rejected.
        /// </summary>
        private static ButelkiClass Wodka => new ButelkiClass { butelki_ean = "5900", butelki_nazwa = "Wódka", butelki_puste = 500, butelki_pelne = 1200, butelki_litry = 700 };

        [Fact]
        public void MenuPokazujePrzyciskiWedlugFlagKontaAKropkiOtwierajaUstawienia()
        {
            Konto(alko: 1, spr: 1);
            Start();
            var ekran = Host.Ekran();
            Assert.Contains("button btnInwentAlko: [Inwetaryzacja Alkoholi]", ekran);
            Assert.Contains("button btnInwent: [Spisy]", ekran);
            Assert.Contains("button btnSprawdzarka: [Sprawdzarka cen]", ekran);
            Assert.Contains("button btnAktualizacjaTowarow: [Aktualizacja towarów]", ekran);
            Assert.DoesNotContain("btnInwentaryzacja", ekran);

            // The "..." button opens the settings page.
            Host.Dotknij("...");
            Assert.IsType<UstawieniaPage>(Host.Strona);
        }

        [Fact]
        public void PobierzAktualizacjeOtwieraAdresAplikacji()
        {
            Start();
            Host.Dotknij("...");
            Host.Dotknij("Pobierz Aktualizację");
            Assert.Equal("https://updates.example/aktualizacje/app.apk", Host.OtwarteAdresy.Single().ToString());
        }

        [Fact]
        public void ArkuszeDodajeOdmawiaPustejIPowtorzonejNazwyUsuwaIOtwiera()
        {
            // The std flag exposes the "Inwetaryzacja" button, so sheets made here are stored with
            // type STD.
            Konto(std: 1);
            Start();
            Host.Dotknij("Inwetaryzacja");
            Host.Dotknij("Nowy");
            // Tapping "+" with no name typed must only raise an alert and create nothing.
            Host.Dotknij("+");
            Assert.Equal("ALERT Błąd: Wpisz nazwę dokumentu [OK]", Host.Alerty.Last());
            // The third name differs from the first only by a leading space, yet it counts as a
            // duplicate, so names are compared after trimming.
            foreach (var nazwa in new[] { "Spis A", "Spis B", " Spis A" })
            {
                Host.Dotknij("Nowy");
                Host.Wpisz("entryNazwa", nazwa);
                Host.Dotknij("+");
            }
            Assert.Equal("ALERT Duplikat: Dokument o takiej nazwie już istnieje [OK]", Host.Alerty.Last());
            // Row order is not asserted, so names are sorted before comparing; only the first " |
            // " column holds the name.
            Assert.Equal(new[] { "Spis A", "Spis B" }, Wiersze("ArkPozycje").Select(w => w.Split(" | ")[0]).OrderBy(n => n));

            // FindIndex is zero-based while rows are addressed from 1, hence the +1.
            Host.Przytrzymaj("ArkPozycje", Wiersze("ArkPozycje").FindIndex(w => w.StartsWith("Spis B")) + 1, "Usuń spis");
            var zostal = Tabela<NazwaArkuszaClass>().Single();
            Assert.Equal(("Spis A", "STD"), (zostal.nazwaArk_Nazwa, zostal.nazwaArk_Rodzaj));

            // Tapping a sheet opens the counting page titled with the sheet's name.
            Host.Wiersz("ArkPozycje", 1);
            Assert.IsType<InwentaryzacjaPage>(Host.Strona);
            Assert.Equal("Spis A", Host.Strona.Title);
        }

        [Fact]
        public void InwentaryzacjaSumujeIlosciKolejnychSkanowIUsuwaPozycje()
        {
            Konto(std: 1);
            // Woda has no price, so only Cola's stored row is checked for a copied price.
            Dodaj(new PluClass { plu_ean = "5901", plu_nazwa = "Cola", plu_cenas = "3.50" }, new PluClass { plu_ean = "5902", plu_nazwa = "Woda" });
            Dodaj(Arkusz(1, "Sklep", "STD"));
            Start();
            Host.Dotknij("Inwetaryzacja");
            Host.Wiersz("ArkPozycje", 1);
            Host.Wpisz("entryEANwpisz", "5901");
            // Confirming the manual entry field loads the product and proposes a quantity of 1,
            // which is then changed to 2.
            Host.Zatwierdz("entryEANwpisz");
            Assert.Equal("Cola", Pole<Label>("lblNazwa").Text);
            Assert.Equal("1", Pole<Entry>("entryILOSC").Text);
            Host.Wpisz("entryILOSC", "2");
            Host.Dotknij("Dodaj");

            Host.Wpisz("entryEAN", "5901");
            Host.Zatwierdz("entryEAN");
            // Scanning an already counted product shows its counted total (2) before anything new
            // is added.
            Assert.Contains("label lblIloscSpisana: 2", Host.Ekran());
            // The next scan adds the quantity still pending for the previous product.
            Host.Wpisz("entryEAN", "5902");
            Host.Zatwierdz("entryEAN");
            Host.Dotknij("Dodaj");
            // Cola reaches 3 because the pending scan (1) is added to the earlier 2. Woda is added
            // by "Dodaj", and the newest row is listed first.
            Assert.Equal(new[] { "Woda | 5902 | 1", "Cola | 5901 | 3" }, Wiersze("ArkPozycje"));
            // The stored row takes the sale price from the product table.
            Assert.Equal("3.50", Tabela<ArkuszStdClass>().Single(a => a.Arkusz_ean == "5901").Arkusz_cena);

            Host.Wpisz("entryEAN", "999");
            Host.Zatwierdz("entryEAN");
            // Single() proves that no alert was raised earlier in this test.
            Assert.Equal("ALERT Błąd: Brak towaru 999 [OK]", Host.Alerty.Single());

            // Row 1 is the newest entry, Woda, so only Cola remains.
            Host.Przytrzymaj("ArkPozycje", 1, "Usuń Pozycję");
            Assert.Equal(new[] { "Cola | 5901 | 3" }, Wiersze("ArkPozycje"));

            // A code typed while a product is pending is looked up once the pending one is added.
            Host.Wpisz("entryEAN", "5901");
            Host.Zatwierdz("entryEAN");
            Host.Wpisz("entryEANwpisz", "5902");
            Host.Zatwierdz("entryEANwpisz");
            Assert.Equal("Woda", Pole<Label>("lblNazwa").Text);
            // A non-numeric quantity rejects only the pending Woda; Cola was already raised from 3
            // to 4 when 5902 was typed.
            Host.Wpisz("entryILOSC", "x");
            Host.Dotknij("Dodaj");
            Assert.Equal("ALERT Błąd: Pozycja nie została zapisana. Sprawdź ilość. [OK]", Host.Alerty.Last());
            Assert.Equal(new[] { "Cola | 5901 | 4" }, Wiersze("ArkPozycje"));
            // "Pokaż spis" leads to the same page that the sheet list uses for STD sheets.
            Host.Dotknij("Pokaż spis");
            Assert.IsType<PokazSpisPage>(Host.Strona);
        }

        [Fact]
        public void WyborWagiPokazujeSparowaneUrzadzeniaIPrzekazujeWybrane()
        {
            Konto(alko: 1);
            Dodaj(Arkusz(1, "Bar", "ALK"));
            Start();
            Host.Dotknij("Inwetaryzacja Alkoholi");
            Host.Wiersz("ArkPozycje", 1);
            // The host's Bluetooth stub reports exactly one paired scale, shown as name and
            // address.
            Assert.Equal(new[] { "Waga | 00:11:22:33:44:55" }, Wiersze("lvBondedDevices"));
            Host.Wiersz("lvBondedDevices", 1);
            Assert.IsType<InwentaryzacjaAlkPage>(Host.Strona);
            // The chosen scale object becomes the counting page's BindingContext; "Bez wagi"
            // leaves it null.
            Assert.Same(WagaBluetooth.Waga, Host.Strona.BindingContext);

            Host.Wstecz();
            Host.Dotknij("Bez wagi");
            Assert.IsType<InwentaryzacjaAlkPage>(Host.Strona);
            Assert.Null(Host.Strona.BindingContext);
        }

        /// <summary>
        /// Seeds an ALK sheet and the vodka bottle, then opens counting either with the paired
        /// scale or without one.
        /// </summary>
        private void OtworzLiczenieAlkoholi(bool zWaga)
        {
            Konto(alko: 1);
            Dodaj(Wodka);
            Dodaj(Arkusz(1, "Bar", "ALK"));
            Start();
            Host.Dotknij("Inwetaryzacja Alkoholi");
            Host.Wiersz("ArkPozycje", 1);
            if (zWaga) Host.Wiersz("lvBondedDevices", 1);
            else Host.Dotknij("Bez wagi");
        }

        /// <summary>
        /// Scans a code; when a count of full bottles is given, it also enters that count and
        /// confirms with "Dalej".
        /// </summary>
        private void Skanuj(string kod, string pelne = null)
        {
            Host.Wpisz("entryEAN", kod);
            Host.Zatwierdz("entryEAN");
            if (pelne == null) return;
            Host.Wpisz("entryIlosc", pelne);
            Host.Dotknij("Dalej");
        }

        [Fact]
        public void InwentaryzacjaAlkoholiLiczyMililitryZWagiIDodajeDoArkusza()
        {
            OtworzLiczenieAlkoholi(zWaga: true);
            Host.Waga.Gramy = 850;
            Skanuj("5900");
            // At 850 g the open bottle reads 350 ml before any full bottles are entered.
            Assert.Equal("350 ml", Pole<Label>("lblML").Text);
            Assert.Equal("Wódka", Pole<Label>("lblwynik").Text);
            Host.Wpisz("entryIlosc", "2");
            Host.Dotknij("Dalej");
            var wpis = Tabela<ArkuszAlkClass>().Single();
            // 1750 = 350 ml open + 2 full × 700 ml; the row keeps the sheet id 1 and the
            // full-bottle count 2.
            Assert.Equal((1, "5900", 1750, 2), (wpis.ArkuszAlk_NazwaId, wpis.ArkuszAlk_ean, wpis.ArkuszAlk_litry, wpis.ArkuszAlk_pelne));

            Host.Waga.Gramy = 1200;
            Skanuj("5900", "1");
            wpis = Tabela<ArkuszAlkClass>().Single();
            // A second scan of the same code updates the one row: 700 ml at 1200 g + 1 × 700 gives
            // 1400, so 1750 + 1400 = 3150 and 2 + 1 = 3 full bottles.
            Assert.Equal((3150, 3), (wpis.ArkuszAlk_litry, wpis.ArkuszAlk_pelne));
        }

        [Fact]
        public void InwentaryzacjaAlkoholiWazyPonownieTeSamaButelke()
        {
            OtworzLiczenieAlkoholi(zWaga: true);
            Host.Waga.Gramy = 850;
            Skanuj("5900");
            Host.Waga.Gramy = 1200;
            // Re-weighing reads the scale again for the same bottle without rescanning, so 1200 g
            // now shows 700 ml.
            Host.Dotknij("Zważ ponownie");
            Assert.Equal("700 ml", Pole<Label>("lblML").Text);
        }

        [Fact]
        public void InwentaryzacjaAlkoholiOdmawiaNieznanejIZbytLekkiejButelki()
        {
            OtworzLiczenieAlkoholi(zWaga: true);
            Skanuj("1234");
            Assert.StartsWith("ALERT Brak towaru: Brak towaru o takim kodzie EAN.", Host.Alerty.Last());
            Host.Waga.Gramy = 400;
            Skanuj("5900");
            // 400 g is under the 500 g empty weight, so the weighing fails and the reading resets
            // to 0 ml.
            Assert.Equal("ALERT Błąd ważenia: Butelka pusta lub złe dane o butelce. [OK]", Host.Alerty.Last());
            Assert.Equal("0 ml", Pole<Label>("lblML").Text);
            // An unknown code after a known bottle is not weighed as that bottle.
            Skanuj("1234");
            Assert.StartsWith("ALERT Brak towaru: Brak towaru o takim kodzie EAN.", Host.Alerty.Last());
            // The "Dalej" button must be gone so that the unknown code cannot be saved with the
            // previous bottle's data.
            Assert.DoesNotContain("btnDalej", Host.Ekran());
        }

        [Fact]
        public void InwentaryzacjaAlkoholiBezWagiLiczyTylkoPelneButelki()
        {
            OtworzLiczenieAlkoholi(zWaga: false);
            Skanuj("5900", "2");
            // Without a scale only full bottles count: 2 × 700 = 1400 ml, and no alert is raised.
            Assert.Equal((1400, 2), Tabela<ArkuszAlkClass>().Select(w => (w.ArkuszAlk_litry, w.ArkuszAlk_pelne)).Single());
            Assert.Empty(Host.Alerty);

            Skanuj("1234");
            Assert.StartsWith("ALERT Brak towaru: Brak towaru o takim kodzie EAN.", Host.Alerty.Last());
            Assert.DoesNotContain("btnDalej", Host.Ekran());
        }

        /// <summary>
        /// Seeds one STD sheet (id 1) and one ALK sheet (id 2), each with two rows, and opens the
        /// list of all sheets.
        /// </summary>
        private void SpisyZDwomaArkuszami()
        {
            Konto(alko: 1);
            Dodaj(Arkusz(1, "Sklep", "STD"), Arkusz(2, "Bar", "ALK"));
            Dodaj(new ArkuszStdClass { Arkusz_NazwaId = 1, Arkusz_ean = "5901", Arkusz_nazwa = "Cola", Arkusz_ilosc = 3 },
                new ArkuszStdClass { Arkusz_NazwaId = 1, Arkusz_ean = "5902", Arkusz_nazwa = "Woda", Arkusz_ilosc = 1 });
            Dodaj(new ArkuszAlkClass { ArkuszAlk_NazwaId = 2, ArkuszAlk_ean = "5900", ArkuszAlk_nazwa = "Wódka", ArkuszAlk_litry = 1750, ArkuszAlk_pelne = 2 },
                new ArkuszAlkClass { ArkuszAlk_NazwaId = 2, ArkuszAlk_ean = "5903", ArkuszAlk_nazwa = "Gin", ArkuszAlk_litry = 300 });
            Start();
            Host.Dotknij("Spisy");
        }

        [Fact]
        public void SpisyPokazujaWszystkieArkuszeOtwierajaJeWedlugRodzajuIUsuwaja()
        {
            SpisyZDwomaArkuszami();
            // Rows show name and date, newest first, so Bar (id 2) comes before Sklep (id 1).
            Assert.Equal(new[] { "Bar | 2026-12-02 10:00:00", "Sklep | 2026-12-01 10:00:00" }, Wiersze("ArkPozycje"));
            // The sheet's type picks the page: STD opens PokazSpisPage and ALK opens SpisAlkPage.
            Host.Wiersz("ArkPozycje", 2);
            Assert.IsType<PokazSpisPage>(Host.Strona);
            Host.Wstecz();
            Host.Wiersz("ArkPozycje", 1);
            Assert.IsType<SpisAlkPage>(Host.Strona);
            Host.Wstecz();

            Host.Przytrzymaj("ArkPozycje", 2, "Usuń spis");
            Assert.Equal(new[] { "Bar | 2026-12-02 10:00:00" }, Wiersze("ArkPozycje"));
            // Deleting a sheet from the list also removes its counted rows.
            Assert.Empty(Tabela<ArkuszStdClass>());
        }

        [Fact]
        public void SpisyUsuwajaArkuszAlkoholiRazemZJegoPozycjami()
        {
            // A phone where no standard sheet has been counted yet.
            Konto(alko: 1);
            // Only ALK rows are seeded, so deletion must work even when the STD row table was
            // never created.
            Dodaj(Arkusz(1, "Sklep", "STD"), Arkusz(2, "Bar", "ALK"));
            Dodaj(new ArkuszAlkClass { ArkuszAlk_NazwaId = 2, ArkuszAlk_ean = "5900", ArkuszAlk_nazwa = "Wódka", ArkuszAlk_litry = 1750 });
            Start();
            Host.Dotknij("Spisy");
            Host.Przytrzymaj("ArkPozycje", 1, "Usuń spis");
            Assert.Equal(new[] { "Sklep | 2026-12-01 10:00:00" }, Wiersze("ArkPozycje"));
            Assert.Empty(Tabela<ArkuszAlkClass>());
        }

        [Fact]
        public void UstawieniaUsuwajaWszystkieArkusze()
        {
            SpisyZDwomaArkuszami();
            Host.Wstecz();
            Host.Dotknij("...");
            Host.Dotknij("Usuń wszystkie arkusze");
            // Single() shows that the deletion raises exactly one alert and no confirmation dialog
            // is answered first.
            Assert.Equal("ALERT Sukces: Arkusze usunęite [OK]", Host.Alerty.Single());
            Assert.Empty(Tabela<NazwaArkuszaClass>());
            Assert.Empty(Tabela<ArkuszStdClass>());
            Assert.Empty(Tabela<ArkuszAlkClass>());
        }

        [Fact]
        public void SpisStandardowyPokazujeIFiltrujeCalyArkusz()
        {
            Konto(alko: 1);
            Dodaj(Arkusz(1, "Sklep", "STD"));
            // Eleven rows with codes 591 to 5911, so that the filter below matches both one-digit
            // and two-digit names.
            Dodaj(Enumerable.Range(1, 11).Select(i => new ArkuszStdClass { Arkusz_NazwaId = 1, Arkusz_ean = "59" + i, Arkusz_nazwa = "Towar " + i, Arkusz_ilosc = 1 }).ToArray());
            Start();
            Host.Dotknij("Spisy");
            Host.Wiersz("ArkPozycje", 1);
            Assert.Equal(11, Wiersze("ArkPozycje").Count);
            Host.Wpisz("SearchEAN", "Towar 1");
            // "Towar 1" matches as a substring, so Towar 10 and 11 are kept, and rows appear
            // newest first.
            Assert.Equal(new[] { "Towar 11 | 5911 | 1", "Towar 10 | 5910 | 1", "Towar 1 | 591 | 1" }, Wiersze("ArkPozycje"));
        }

        [Fact]
        public void SpisStandardowyFiltrujeUsuwaPozycjeIPoPotwierdzeniuArkusz()
        {
            SpisyZDwomaArkuszami();
            Host.Wiersz("ArkPozycje", 2);
            Assert.Equal("Sklep", Host.Strona.Title);
            Assert.Equal(new[] { "Woda | 5902 | 1", "Cola | 5901 | 3" }, Wiersze("ArkPozycje"));
            // The search field filters by name here; the alcohol list below filters the same field
            // by code.
            Host.Wpisz("SearchEAN", "Co");
            Assert.Equal(new[] { "Cola | 5901 | 3" }, Wiersze("ArkPozycje"));

            Host.Przytrzymaj("ArkPozycje", 1, "Usuń Pozycję");
            Assert.Equal(new[] { "Woda | 5902 | 1" }, Wiersze("ArkPozycje"));
            Host.Dotknij("Usuń spis");
            // Declining the confirmation keeps the sheet and stays on the page.
            Host.Odpowiedz(false);
            Assert.IsType<PokazSpisPage>(Host.Strona);
            Host.Dotknij("Usuń spis");
            Host.Odpowiedz(true);
            // Confirming returns to the main page and deletes only this sheet and its rows.
            Assert.IsType<MainPage>(Host.Strona);
            Assert.Equal("Bar", Tabela<NazwaArkuszaClass>().Single().nazwaArk_Nazwa);
            Assert.Empty(Tabela<ArkuszStdClass>());
        }

        [Fact]
        public void SpisAlkoholiFiltrujeUsuwaPozycjeIPoPotwierdzeniuArkusz()
        {
            SpisyZDwomaArkuszami();
            Host.Wiersz("ArkPozycje", 1);
            Assert.Equal("Bar", Host.Strona.Title);
            // Alcohol rows show the stored millilitres in place of a quantity.
            Assert.Equal(new[] { "Wódka | 5900 | 1750", "Gin | 5903 | 300" }, Wiersze("SpisPozycje"));
            Host.Wpisz("SearchEAN", "5903");
            Assert.Equal(new[] { "Gin | 5903 | 300" }, Wiersze("SpisPozycje"));

            Host.Przytrzymaj("SpisPozycje", 1, "Usuń Pozycję");
            Assert.Equal(new[] { "Wódka | 5900 | 1750" }, Wiersze("SpisPozycje"));
            Host.Dotknij("Usuń spis");
            Host.Odpowiedz(true);
            Assert.IsType<MainPage>(Host.Strona);
            Assert.Equal("Sklep", Tabela<NazwaArkuszaClass>().Single().nazwaArk_Nazwa);
            Assert.Empty(Tabela<ArkuszAlkClass>());
        }

        [Fact]
        public void SprawdzarkaPokazujeTowarIDrugaCenePoDotknieciu()
        {
            Konto(spr: 1);
            Dodaj(new PluClass { plu_ean = "5901", plu_nazwa = "Cola", plu_plunr = "12", plu_cenas = "3.50", plu_cenaz = "2.80", plu_stany = "10", plu_jm = "szt" });
            Start();
            Host.Dotknij("Sprawdzarka cen");
            Host.Wpisz("txtEanR", "5901");
            Host.Zatwierdz("txtEanR");
            // Carriage returns are removed so that the expected block matches whatever line
            // endings the host uses.
            Assert.Contains("label lblNazwa: Cola\nlabel lblEan: 5901\nlabel lblPlu:  (PLU 12)\nlabel lblCena: 3.50PLN\nlabel lblStan: STAN: 10 szt\n", Host.Ekran().Replace("\r", ""));
            // Tapping the price shows the second price, and tapping that label hides it again.
            Host.Dotknij("lblCena");
            Assert.Contains("label lblCenaz: 2.80", Host.Ekran());
            Host.Dotknij("lblCenaz");
            Assert.DoesNotContain("lblCenaz", Host.Ekran());

            Host.Wpisz("txtEanR", "999");
            Host.Zatwierdz("txtEanR");
            Assert.Equal("ALERT Błąd: Brak towaru 999 [Zamknij]", Host.Alerty.Single());
            // An unknown code clears the previously shown product name.
            Assert.Equal("", Pole<Label>("lblNazwa").Text);
        }
    }
}
