/*
 * Drives the app through the host against one MariaDB server that holds a panel database and a
 * store database, then checks what the pages write to the phone's tables and to the store. The
 * constructor empties the panel's accounts and the store's tables and sets the sheet counter to
 * 41, so every test starts from the same state. Each test then seeds rows on both sides before
 * Start and taps through the pages. Sql opens a new connection for each call, and BezTabeli hides
 * one store table to make a single step fail.
 */
using System;
using System.Linq;
using MySqlConnector;
using solvavo.Models;
using solvavo.Views;
using Xamarin.Forms;
using Xunit;

namespace solvavo.Tests
{
    // The panel and store servers: the MariaDB that tests/run.sh starts, pointed at by SOLVAVO_PANEL.
    public class SerweryTests : TestAplikacji
    {
        /// <summary>
        /// This is the id the panel gives the one account that KontoWPanelu inserts; the login test
        /// compares it with the id saved on the phone.
        /// </summary>
        private int idKonta;

        public SerweryTests()
        {
            Sql("panel", "DELETE FROM accounts");
            // With the counter at 41, the first sheet sent is expected to get number 42, and the
            // counter is left at 42.
            Sql("sklep", "DELETE FROM butelki; DELETE FROM plu; DELETE FROM spisSTD; DELETE FROM spis; DELETE FROM spis_nr; UPDATE nr SET nr_nr = 41");
        }

        private static object Sql(string baza, string polecenie, params object[] wartosci)
        {
            // Keeps Panel's host, port and credentials but swaps the database name, so one server
            // answers for both 'panel' and 'sklep'.
            var adres = new MySqlConnectionStringBuilder(Panel) { Database = baza };
            using (var polaczenie = new MySqlConnection(adres.ConnectionString))
            {
                polaczenie.Open();
                var zapytanie = new MySqlCommand(polecenie, polaczenie);
                for (int i = 0; i < wartosci.Length; i++) zapytanie.Parameters.AddWithValue("@p" + i, wartosci[i]);
                return zapytanie.ExecuteScalar();
            }
        }

        private void KontoWPanelu(uint portSklepu = 0, bool zapisaneWTelefonie = true)
        {
            uint port = portSklepu > 0 ? portSklepu : new MySqlConnectionStringBuilder(Panel).Port;
            // alko=1, std=1 and spr=0 are the flags the login test expects copied to the phone.
            // The panel keeps only a bcrypt hash of "haslo".
            Sql("panel", "INSERT INTO accounts (username, password, alko, std, spr, serwer, baza, bazauzyt, bazapass, bazaport) VALUES ('sklep', @p0, 1, 1, 0, '127.0.0.1', 'sklep', 'solvavo', 'solvavo', @p1)",
                BCrypt.Net.BCrypt.HashPassword("haslo"), port);
            // The constructor emptied accounts, so this SELECT can only see the row just inserted.
            idKonta = Convert.ToInt32(Sql("panel", "SELECT iduzyt FROM accounts"));
            if (zapisaneWTelefonie)
                Dodaj(new UstawieniaClass { PanelUzyt = "sklep", PanelHaslo = "haslo", PanelidUzyt = idKonta.ToString(), alko = 1, std = 1 });
        }

        private void Zaloguj(string uzytkownik, string haslo)
        {
            Host.Wpisz("entryUserMysql", uzytkownik);
            Host.Wpisz("entryPassMysql", haslo);
            Host.Dotknij("Zapisz");
        }

        [Fact]
        public void LogowanieSprawdzaHasloWPaneluIZapisujeKontoPrzyNastepnymZapisie()
        {
            KontoWPanelu(zapisaneWTelefonie: false);
            Start();
            Host.Dotknij("...");
            // The wrong password only changes the status label.
            Zaloguj("sklep", "zle");
            Assert.Equal("Brak połączenia z chmurą", Pole<Label>("lblSrvPass").Text);
            Zaloguj("", "");
            // Single also proves that the wrong password above raised no alert.
            Assert.Equal("ALERT Błąd: Wpisz użytkownika [OK]", Host.Alerty.Single());

            Zaloguj("sklep", "haslo");
            Assert.Equal("Połączony z chmurą", Pole<Label>("lblSrvPass").Text);
            // The first Zapisz only checked the login; this second tap is what writes the settings
            // row checked below.
            Host.Dotknij("Zapisz");
            var konto = Tabela<UstawieniaClass>().Single();
            Assert.Equal((idKonta.ToString(), 1, 1, 0), (konto.PanelidUzyt, konto.alko, konto.std, konto.spr));

            // After a restart the menu follows the saved flags: alko and std give the two
            // Inwetaryzacja buttons, and spr=0 leaves out Sprawdzarka.
            Start();
            Assert.Contains("[Inwetaryzacja Alkoholi]", Host.Ekran());
            Assert.Contains("[Inwetaryzacja]", Host.Ekran());
            Assert.DoesNotContain("Sprawdzarka", Host.Ekran());
        }

        [Fact]
        public void AktualizacjaZastepujeLokalneTowaryAktywnymiZSerweraSklepu()
        {
            KontoWPanelu();
            Dodaj(new PluClass { plu_ean = "stary" });
            // The '5909' rows have akt 0 and must not reach the phone; the local 'stary' row must
            // be replaced.
            Sql("sklep", "INSERT INTO butelki (butelki_ean, butelki_nazwa, butelki_puste, butelki_pelne, butelki_litry, butelki_akt) VALUES ('5900', 'Wódka', 500, 1200, 700, 1), ('5909', 'Stara', 1, 2, 3, 0)");
            Sql("sklep", "INSERT INTO plu (ean, nrplu, nazwa, cena, cenaz, stany, jm, akt) VALUES ('5901', 12, 'Cola', 3.50, 2.80, 10, 'szt', 1), ('5909', 13, 'Stara', 1, 1, 1, 'szt', 0)");
            Start();
            Host.Dotknij("Aktualizacja towarów");
            Assert.Equal("ALERT Sukces: Aktualizacja towarów zakończona pozytywnie [OK]", Host.Alerty.Single());
            Assert.IsType<MainPage>(Host.Strona);
            var butelka = Tabela<ButelkiClass>().Single();
            Assert.Equal(("5900", "Wódka", 500, 1200, 700), (butelka.butelki_ean, butelka.butelki_nazwa, butelka.butelki_puste, butelka.butelki_pelne, butelka.butelki_litry));
            var towar = Tabela<PluClass>().Single();
            Assert.Equal(("5901", "12", "Cola", "szt"), (towar.plu_ean, towar.plu_plunr, towar.plu_nazwa, towar.plu_jm));
            // The decimal comma is turned into a point, so the check passes whichever separator
            // the stored text uses.
            Assert.Equal("3.50", towar.plu_cenas.Replace(',', '.'));
        }

        /// <summary>
        /// Hides a store table by renaming it while akcja runs. The finally block renames it back
        /// even when akcja throws, so later tests on the same server still find it.
        /// </summary>
        private void BezTabeli(string tabela, Action akcja)
        {
            Sql("sklep", $"RENAME TABLE {tabela} TO {tabela}_stara");
            try { akcja(); }
            finally { Sql("sklep", $"RENAME TABLE {tabela}_stara TO {tabela}"); }
        }

        [Fact]
        public void AktualizacjaBezKontaWPaneluKonczySieNiepowodzeniemIZostawiaTowary()
        {
            // No panel account is inserted and the constructor emptied accounts, so both updates
            // fail. The two alerts arrive in this order and the old local row survives.
            Konto(alko: 1);
            Dodaj(new PluClass { plu_ean = "stary" });
            Start();
            Host.Dotknij("Aktualizacja towarów");
            Assert.Equal(new[] { "ALERT Błąd: Aktualizacja butelek zakończona niepowodzeniem [OK]", "ALERT Błąd: Aktualizacja towarów zakończona niepowodzeniem [OK]" }, Host.Alerty);
            Assert.IsType<MainPage>(Host.Strona);
            Assert.Equal("stary", Tabela<PluClass>().Single().plu_ean);
        }

        [Fact]
        public void AktualizacjaBezTabeliButelekZglaszaBladIWczytujeTowary()
        {
            KontoWPanelu();
            Sql("sklep", "INSERT INTO plu (ean, nrplu, nazwa, cena, cenaz, stany, jm) VALUES ('5901', 12, 'Cola', 3.50, 2.80, 10, 'szt')");
            Start();
            // Without butelki only the bottle update fails; the goods update still runs and
            // succeeds.
            BezTabeli("butelki", () => Host.Dotknij("Aktualizacja towarów"));
            Assert.Equal(new[] { "ALERT Błąd: Aktualizacja butelek zakończona niepowodzeniem [OK]", "ALERT Sukces: Aktualizacja towarów zakończona pozytywnie [OK]" }, Host.Alerty);
            Assert.Equal("Cola", Tabela<PluClass>().Single().plu_nazwa);
        }

        /// <summary>
        /// wiersz counts from 1, as Host.Wiersz expects.
        /// </summary>
        private void Wyslij(int wiersz)
        {
            Host.Wiersz("ArkPozycje", wiersz);
            Host.Dotknij("Wyślij");
        }

        /// <summary>
        /// Sheet 1 is STD and sheet 2 is ALK, one line each. In these tests list row 1 leads to
        /// SpisAlkPage and row 2 to PokazSpisPage.
        /// </summary>
        private void DwaArkusze()
        {
            Dodaj(new NazwaArkuszaClass { nazwaArk_Id = 1, nazwaArk_Nazwa = "Magazyn grudzień", nazwaArk_Rodzaj = "STD", nazwaArk_Data = "2026-12-01 10:00:00" },
                new NazwaArkuszaClass { nazwaArk_Id = 2, nazwaArk_Nazwa = "Bar główny", nazwaArk_Rodzaj = "ALK", nazwaArk_Data = "2026-12-02 10:00:00" });
            Dodaj(new ArkuszStdClass { Arkusz_NazwaId = 1, Arkusz_ean = "5901", Arkusz_nazwa = "Żurek", Arkusz_ilosc = 3, Arkusz_cena = "3.50" });
            Dodaj(new ArkuszAlkClass { ArkuszAlk_NazwaId = 2, ArkuszAlk_ean = "5900", ArkuszAlk_nazwa = "Żubrówka 0,7", ArkuszAlk_litry = 1750, ArkuszAlk_pelne = 2 });
        }

        [Fact]
        public void WysylkaSpisuStandardowegoZapisujeWierszeNaglowekINumer()
        {
            KontoWPanelu();
            DwaArkusze();
            Start();
            Host.Dotknij("Spisy");
            Wyslij(2);
            Assert.StartsWith("ALERT Sukces: Inwentaryzacja wysłana.", Host.Alerty.Single());
            Assert.IsType<PokazSpisPage>(Host.Strona);
            // Each expected row is its columns joined by '|', starting with number 42 taken from
            // the counter.
            Assert.Equal("42|5901|Żurek|3|3.50|1", Sql("sklep", "SELECT GROUP_CONCAT(CONCAT_WS('|', spisSTD_nr, spisSTD_ean, spisSTD_nazwa, spisSTD_ilosc, spisSTD_cena, spisSTD_spisID)) FROM spisSTD"));
            Assert.Equal("42|Magazyn grudzień|1", Sql("sklep", "SELECT GROUP_CONCAT(CONCAT_WS('|', spisnr_nr, spisnr_nazwa, spisnr_rodzaj)) FROM spis_nr"));
            Assert.Equal(42, Convert.ToInt32(Sql("sklep", "SELECT nr_nr FROM nr WHERE nr_id = 1")));
        }

        [Fact]
        public void WysylkaPrzerwanaNieZostawiaWierszyANumerWracaDoKolejnej()
        {
            KontoWPanelu();
            DwaArkusze();
            Start();
            Host.Dotknij("Spisy");
            // spis_nr is missing, so the send fails.
            BezTabeli("spis_nr", () => Wyslij(2));
            Assert.Equal("ALERT Błąd: Wysyłka inwentaryzacji zakończona niepowodzeniem [OK]", Host.Alerty.Single());
            // No spisSTD rows are left behind by the failed send.
            Assert.Equal(0L, Convert.ToInt64(Sql("sklep", "SELECT COUNT(*) FROM spisSTD")));
            Host.Wstecz();
            Wyslij(2);
            // The retry still gets 42, and the counter is 42, so the failed send did not use up a
            // number.
            Assert.Equal("42|42", Sql("sklep", "SELECT CONCAT(MAX(spisSTD_nr), '|', (SELECT nr_nr FROM nr)) FROM spisSTD"));
        }

        [Fact]
        public void WysylkaSpisowBezSerweraSklepuKonczySieNiepowodzeniem()
        {
            // Port 1 points the store connection where no server is expected to listen, so sending
            // fails and the page stays open.
            KontoWPanelu(portSklepu: 1);
            DwaArkusze();
            Start();
            Host.Dotknij("Spisy");
            Wyslij(2);
            Assert.Equal("ALERT Błąd: Wysyłka inwentaryzacji zakończona niepowodzeniem [OK]", Host.Alerty.Single());
            Assert.IsType<PokazSpisPage>(Host.Strona);
            Host.Wstecz();
            Wyslij(1);
            // Last is used because the first failure's alert is still in the list.
            Assert.Equal("ALERT Błąd: Wysyłka inwentaryzacji zakończona niepowodzeniem [OK]", Host.Alerty.Last());
            Assert.IsType<SpisAlkPage>(Host.Strona);
        }

        [Fact]
        public void WysylkaSpisuAlkoholiZapisujeWierszeNaglowekINumer()
        {
            KontoWPanelu();
            DwaArkusze();
            Start();
            Host.Dotknij("Spisy");
            Wyslij(1);
            Assert.StartsWith("ALERT Sukces: Inwentaryzacja wysłana.", Host.Alerty.Single());
            Assert.IsType<SpisAlkPage>(Host.Strona);
            Assert.Equal("42|5900|Żubrówka 0,7|1750|2", Sql("sklep", "SELECT GROUP_CONCAT(CONCAT_WS('|', spis_nr, spis_ean, spis_nazwa, spis_litry, spis_pelne)) FROM spis"));
            Assert.Equal("42|Bar główny|2", Sql("sklep", "SELECT GROUP_CONCAT(CONCAT_WS('|', spisnr_nr, spisnr_nazwa, spisnr_rodzaj)) FROM spis_nr"));
            Assert.Equal(42, Convert.ToInt32(Sql("sklep", "SELECT nr_nr FROM nr WHERE nr_id = 1")));
        }
    }
}
