/*
 * Uploads one locally stored inventory sheet to a remote MySQL database. The constructor first
 * finds the remote connection details. It reads a user id from the local SQLite settings, then
 * reads that user's server, database and login from a panel MySQL database, and joins them into a
 * static connection string. After a short delay it copies each local row of the chosen sheet into
 * the remote spis table under one new sheet number. It then adds a header row to spis_nr and
 * raises the stored counter, all in one transaction. Either way the user gets a success or error
 * alert and the page is popped.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using MySqlConnector;
using SQLite;
using solvavo.Models;

namespace solvavo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WysylkaSpisAlkPage : ContentPage
    {
        /// <summary>
        /// Id of the local sheet whose ArkuszAlkClass rows are sent, while wysNazwa becomes the
        /// name in the header row.
        /// </summary>
        private int wysylID = 0;
        private string wysNazwa = string.Empty;

        /// <summary>
        /// These are filled by ReadPanelParams and used only to build PolaczeniezBazaSql. If no
        /// matching row is found they stay null, and concatenation turns them into empty values in
        /// the string.
        /// </summary>
        private string PanelidUzyt;
        private string panel_host;
        private string panel_baza;
        private string panel_user;
        private string panel_pass;
        private string panel_port;
        private string bazaKodowanie;
        /// <summary>
        /// Static, so every instance shares it. If ReadPanelParams throws before assigning it,
        /// exportdanych uses whatever value an earlier instance left.
        /// </summary>
        public static string PolaczeniezBazaSql;

        public WysylkaSpisAlkPage(int aaaWybID, string aaaWybNazwa)
        {
            InitializeComponent();

            wysylID = aaaWybID;
            wysNazwa = aaaWybNazwa;

            // This must run before Start because it is synchronous and sets PolaczeniezBazaSql,
            // which exportdanych reads.
            this.ReadPanelParams();

            this.Start();
        }

        private async void Start()
        {
            kolko.IsRunning = true;
            // Awaiting here returns control to the UI loop, so the page and spinner can appear
            // before the upload takes over.
            await Task.Delay(1000);
            // Not awaited, and it runs synchronous database calls, so the UI thread blocks while
            // the upload runs.
            exportdanych();
        }

        private void ReadPanelParams()
        {
            try
            {
                using (var conn = new SQLiteConnection(App.DatabaseLocation))
                {
                    // Creates the settings table if it is absent, so on a fresh install the query
                    // below returns no rows instead of failing.
                    conn.CreateTable<UstawieniaClass>();
                    // With no settings row, PanelidUzyt stays null and is still passed to the
                    // accounts query.
                    foreach (var item in conn.Query<UstawieniaClass>("SELECT PanelidUzyt FROM UstawieniaClass LIMIT 1"))
                    {
                        PanelidUzyt = item.PanelidUzyt;
                    }

                    var dbPanel = new MySqlConnection(UstSQL.PolaczeniezBazaSqlPanel);
                    dbPanel.Open();

                    string sql = "SELECT serwer, baza, bazauzyt, bazapass, bazaport FROM accounts WHERE iduzyt=?PanelidUzyt";

                    MySqlCommand cmd = new MySqlCommand(sql, dbPanel);
                    cmd.Parameters.Add(new MySqlParameter("PanelidUzyt", PanelidUzyt));

                    var reader = cmd.ExecuteReader();

                    // If several accounts match, the last row's values win. If none match, the
                    // connection fields remain unset.
                    while (reader.Read())
                    {
                        panel_host = Convert.ToString(reader["serwer"]);
                        panel_baza = Convert.ToString(reader["baza"]);
                        panel_user = Convert.ToString(reader["bazauzyt"]);
                        panel_pass = Convert.ToString(reader["bazapass"]);
                        panel_port = Convert.ToString(reader["bazaport"]);

                        bazaKodowanie = "utf8";
                    }
                    reader.Close();

                    dbPanel.Close();


                    PolaczeniezBazaSql =
                        "SERVER=" + panel_host + " ;" +
                        "PORT=" + panel_port + " ;" +
                        "DATABASE=" + panel_baza + " ;" +
                        "UID=" + panel_user + " ;" + "PASSWORD=" + panel_pass + " ;" + "CharSet = " + bazaKodowanie + ";";
                }
            }
            catch (Exception)
            {
                // Not awaited, so the constructor goes on to Start and the export is still
                // attempted.
                DisplayAlert("Błąd", "Błąd połączenia z bazą danych", "OK");
            }
        }

        private async void exportdanych()
        {
            MySqlConnection connR = null;
            try
            {
                int aNr = 0;
                connR = new MySqlConnection(PolaczeniezBazaSql);
                connR.Open();
                // The number is read, used and raised in one serializable transaction, so a failure
                // leaves no rows and two devices sending at once cannot get the same number.
                MySqlTransaction transakcja = connR.BeginTransaction(System.Data.IsolationLevel.Serializable);
                MySqlCommand zapytanieNR = new MySqlCommand("SELECT nr_nr from nr WHERE nr_id=1", connR, transakcja);
                MySqlDataReader drNR = zapytanieNR.ExecuteReader();
                while (drNR.Read())
                {
                    // Only the last row read is kept, and if no row exists the count stays 0, so the
                    // sheet becomes number 1.
                    aNr = Convert.ToInt32(drNR["nr_nr"]);
                }

                // Next sequence number, e.g. stored 41 gives 41 + 1 = 42. It is written back after
                // all inserts succeed, and a failure partway rolls the spis rows back.
                aNr = aNr + 1;
                drNR.Close();
                using (var conn = new SQLiteConnection(App.DatabaseLocation))
                {
                    conn.CreateTable<ArkuszAlkClass>();
                    // Only rows of the chosen sheet are read. An empty result still inserts a
                    // header and raises the number.
                    List<ArkuszAlkClass> resultsA = conn.Query<ArkuszAlkClass>("SELECT * FROM ArkuszAlkClass WHERE ArkuszAlk_NazwaId = " + wysylID.ToString());

                    foreach (var item in resultsA)
                    {
                        string aEAN = item.ArkuszAlk_ean;
                        string aNazwa = item.ArkuszAlk_nazwa;
                        int aLitry = item.ArkuszAlk_litry;
                        int aPelne = item.ArkuszAlk_pelne;

                        MySqlCommand InsSpis = connR.CreateCommand();
                        // Each insert joins the same transaction, so its row is committed or
                        // discarded together with the others.
                        InsSpis.Transaction = transakcja;
                        InsSpis.CommandText = "INSERT INTO spis (spis_nr, spis_ean, spis_nazwa, spis_litry, spis_pelne) VALUES(?snr, ?sea, ?sna, ?sli, ?spe)";
                        InsSpis.Parameters.Add(new MySqlParameter("snr", aNr));
                        InsSpis.Parameters.Add(new MySqlParameter("sea", aEAN));
                        InsSpis.Parameters.Add(new MySqlParameter("sna", aNazwa));
                        InsSpis.Parameters.Add(new MySqlParameter("sli", aLitry));
                        InsSpis.Parameters.Add(new MySqlParameter("spe", aPelne));
                        InsSpis.ExecuteNonQuery();
                    }
                }

                MySqlCommand InsNaglSpis = connR.CreateCommand();
                InsNaglSpis.Transaction = transakcja;
                InsNaglSpis.CommandText = "INSERT INTO spis_nr (spisnr_nr, spisnr_nazwa, spisnr_rodzaj) VALUES(?stn, ?stna, ?stnr)";
                InsNaglSpis.Parameters.Add(new MySqlParameter("stn", aNr));
                InsNaglSpis.Parameters.Add(new MySqlParameter("stna", wysNazwa));
                // The fixed value 2 is written to spisnr_rodzaj for every sheet sent from this
                // page.
                InsNaglSpis.Parameters.Add(new MySqlParameter("stnr", 2));
                InsNaglSpis.ExecuteNonQuery();

                // aNr is an int, so concatenating it into the SQL adds only digits.
                MySqlCommand updNr = new MySqlCommand("UPDATE nr set nr_nr="+ aNr.ToString() + " WHERE nr_id=1  ", connR, transakcja);
                updNr.ExecuteNonQuery();
                // Commit comes before the spinner stops and the success alert, so success is shown
                // only once every row is stored.
                transakcja.Commit();
                connR.Close();

                kolko.IsRunning = false;
                await DisplayAlert("Sukces", "Inwentaryzacja wysłana. Sprawdź w panelu X-STOCK czy inwentaryzacja przeniosła się poprawnie. Jeżeli tak możesz usunąć spis z urządzenia.", "OK");
                await Navigation.PopAsync();
            }
            catch
            {
                // The error path closes the connection without committing, so nothing from this
                // attempt was committed. The page is popped as on success.
                connR?.Close();
                kolko.IsRunning = false;
                await DisplayAlert("Błąd", "Wysyłka inwentaryzacji zakończona niepowodzeniem", "OK");
                await Navigation.PopAsync();
            }
        }
    }
}
