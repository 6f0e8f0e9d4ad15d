/*
 * Uploads one local inventory sheet to the account's MySQL database. The constructor stores the
 * sheet id and name, then PolaczZbaza runs synchronously. It reads the panel user id from local
 * SQLite settings, fetches that user's server credentials from the panel database, and builds the
 * static PolaczeniezBazaSql. After that, start shows the spinner and runs exportdanych. In one
 * transaction, exportdanych takes the next number from the nr counter, stores the sheet's lines
 * and a header row under that number, and writes the counter back. In every case it ends by
 * showing a message and leaving the page.
 */
using Plugin.BluetoothClassic.Abstractions;
using SQLite;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using solvavo.Fonts;
using solvavo.Models;
using System.Threading.Tasks;
using MySqlConnector;


namespace solvavo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WysylkaSpisPage : ContentPage
    {
        private string paneliduzyt;
        private string srvrdres;
        private string srvrdbname;
        private string srvrusername;
        private string srvrpassword;
        private string srvrport;
        private string sqlconn;
        private string srvkodowanie;
        /// <summary>
        /// Static, so it is shared by every instance. If PolaczZbaza fails before assigning it,
        /// exportdanych uses whatever an earlier page left here, or null.
        /// </summary>
        public static string PolaczeniezBazaSql;
        /// <summary>
        /// wybSpis selects local lines by Arkusz_NazwaId and is stored as spisSTD_spisID. wybNazwa
        /// becomes spisnr_nazwa.
        /// </summary>
        private int wybSpis = 0;
        private string wybNazwa = string.Empty;
        public WysylkaSpisPage(int wybIDnn, string wybNazwaNN)
        {
            InitializeComponent();
            wybSpis = wybIDnn;
            wybNazwa = wybNazwaNN;
            // Must finish before start, because exportdanych reads the connection string this
            // builds.
            PolaczZbaza();
            start();
        }
       
            private async void start()
            {
            kolko.IsRunning = true;
            // Yields to the UI thread so kolko can start spinning. exportdanych's database calls
            // then run synchronously until its first await.
            await Task.Delay(100);
                 exportdanych();
            }

            private void PolaczZbaza()
            {

        try
        {
            using (SQLite.SQLiteConnection conn = new SQLite.SQLiteConnection(App.DatabaseLocation))
            {
                conn.CreateTable<UstawieniaClass>();
                var zapytanie = conn.CreateCommand("select PanelidUzyt FROM UstawieniaClass LIMIT 1").ExecuteQuery<UstawieniaClass>();
                foreach (var us in zapytanie)
                {
                    paneliduzyt = us.PanelidUzyt;
                }

                MySqlConnection SQLconnP = new MySqlConnection(UstSQL.PolaczeniezBazaSqlPanel);
                SQLconnP.Open();

                MySqlCommand zapytaniePP = new MySqlCommand("SELECT serwer, baza, bazauzyt, bazapass, bazaport FROM accounts WHERE iduzyt=@iduzyt ", SQLconnP);
                zapytaniePP.Parameters.AddWithValue("@iduzyt", paneliduzyt ?? string.Empty);
                MySqlDataReader drPP = zapytaniePP.ExecuteReader();
                // If several accounts match, the last row's values win. If none match, the fields
                // stay null and become empty parts of the string.
                while (drPP.Read())
                {
                    srvrdres = Convert.ToString(drPP["serwer"]);
                    srvrdbname = Convert.ToString(drPP["baza"]);
                    srvrusername = Convert.ToString(drPP["bazauzyt"]);
                    srvrpassword = Convert.ToString(drPP["bazapass"]);
                    srvrport = Convert.ToString(drPP["bazaport"]);

                    srvkodowanie = "utf8";
                }
                drPP.Close();
                SQLconnP.Close();

                // For example, serwer "db" and bazaport "3306" give "SERVER=db ;PORT=3306 ;..."
                // with the charset always utf8.
                PolaczeniezBazaSql = "SERVER=" + srvrdres + " ;PORT=" + srvrport + " ;DATABASE=" + srvrdbname + " ;UID=" + srvrusername + " ;PASSWORD=" + srvrpassword + " ;CharSet = " + srvkodowanie + ";";
            }
        }
        catch
        {
            // Not awaited, and construction carries on, so start still calls exportdanych after
            // this alert.
            DisplayAlert("Błąd", "Błąd połączenia z bazą danych", "OK");
        }
    }
    private async void exportdanych()
            {
                // If nr has no row with nr_id=1, nNr stays 0 and the sheet is stored as number 1.
                int nNr=0;
                MySqlConnection SQLconnOP = null;
                // pobieranie aktulanego NR transakcji i dodawanie jednego; całość w jednej transakcji,
                // więc błąd nie zostawia wierszy, a dwa urządzenia nie dostaną tego samego numeru
                try
                {
                SQLconnOP = new MySqlConnection(WysylkaSpisPage.PolaczeniezBazaSql);
                SQLconnOP.Open();
                MySqlTransaction transakcja = SQLconnOP.BeginTransaction(System.Data.IsolationLevel.Serializable);
                // Every command is given transakcja because MySqlConnector rejects commands on a
                // connection whose active transaction they do not name.
                MySqlCommand zapytanieNR = new MySqlCommand("SELECT nr_nr from nr WHERE nr_id=1", SQLconnOP, transakcja);

                MySqlDataReader drNR = zapytanieNR.ExecuteReader();
                while (drNR.Read())
                {
                    nNr = Convert.ToInt32(drNR["nr_nr"]);
                }
                nNr = nNr + 1;
                
                // The reader must be closed before any other command can run on this connection.
                drNR.Close();
                // tworzenie tabele ze spisywanymi produktami
                using (SQLite.SQLiteConnection conn = new SQLite.SQLiteConnection(App.DatabaseLocation))
            {

                conn.CreateTable<ArkuszStdClass>();
                // wybSpis is an int, so the concatenated filter contains only digits.
                var sqlQuery = conn.CreateCommand("select * FROM ArkuszStdClass WHERE Arkusz_NazwaId = " + wybSpis.ToString() + "").ExecuteQuery<ArkuszStdClass>();


                foreach (var sqlll in sqlQuery)
                {

                string aEAN = sqlll.Arkusz_ean;
                string aNazwa = sqlll.Arkusz_nazwa;
                double aIlosc = sqlll.Arkusz_ilosc;
                string aCena = sqlll.Arkusz_cena;



                // One spisSTD row per local line, all sharing nNr. An empty sheet inserts no lines
                // but still gets its header row.
                MySqlCommand cc = new MySqlCommand("INSERT INTO spisSTD (spisSTD_nr, spisSTD_ean, spisSTD_nazwa, spisSTD_ilosc, spisSTD_cena, spisSTD_spisID) VALUES(?snr, ?sea, ?sna, ?sil, ?sic, ?sws)", SQLconnOP, transakcja);
                cc.Parameters.Add(new MySqlParameter("snr", nNr));
                cc.Parameters.Add(new MySqlParameter("sea", aEAN));
                cc.Parameters.Add(new MySqlParameter("sna", aNazwa));
                cc.Parameters.Add(new MySqlParameter("sil", aIlosc));
                cc.Parameters.Add(new MySqlParameter("sic", aCena));
                cc.Parameters.Add(new MySqlParameter("sws", wybSpis));
                        cc.ExecuteNonQuery();
                }

             }
                MySqlCommand ct = new MySqlCommand("INSERT INTO spis_nr (spisnr_nr, spisnr_nazwa, spisnr_rodzaj) VALUES(?stn, ?stna, ?stnr)", SQLconnOP, transakcja);
                ct.Parameters.Add(new MySqlParameter("stn", nNr));
                ct.Parameters.Add(new MySqlParameter("stna", wybNazwa));
                // spisnr_rodzaj is always written as 1 by this page.
                ct.Parameters.Add(new MySqlParameter("stnr", 1));
                ct.ExecuteNonQuery();
                MySqlCommand cnn = new MySqlCommand("UPDATE nr set nr_nr="+ nNr.ToString() + " WHERE nr_id=1  ", SQLconnOP, transakcja);
                cnn.ExecuteNonQuery();
                // Nothing is committed unless every insert and the counter update succeed. Any
                // exception before this point skips the commit.
                transakcja.Commit();
                SQLconnOP.Close();
                kolko.IsRunning = false;
                await DisplayAlert("Sukces", "Inwentaryzacja wysłana. Sprawdź w panelu X-STOCK czy inwentaryzacja przeniosła się poprawnie. Jeżeli tak możesz usunąć spis z urządzenia.", "OK");
                await Navigation.PopAsync();


            }
            catch
                {
                    // SQLconnOP can still be null if the failure came before it was assigned.
                    SQLconnOP?.Close();
                    kolko.IsRunning = false;
                    await DisplayAlert("Błąd", "Wysyłka inwentaryzacji zakończona niepowodzeniem", "OK");
                    // Both paths pop the page, so each visit makes exactly one upload attempt.
                    await Navigation.PopAsync();
                }
            }
        }      
        }
