/*
 * Builds the connection to a user's own MySQL database and then refreshes the local SQLite copies
 * of bottle and PLU data from it. The constructor first reads the stored panel user id from local
 * settings. It then looks up that user's server, database, login and port in the panel database's
 * accounts table, and keeps the resulting connection string in a static field. After a one-second
 * pause with the spinner running, importdanych empties the local ButelkiClass and PluClass tables
 * and refills them with the active remote rows. It ends by showing an alert and leaving the page.
 */
using System;
using System.Linq;
using MySqlConnector;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using solvavo.Models;
using SQLite;
using System.Threading.Tasks;

namespace solvavo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AktualizacjaPage : ContentPage
    {
        /// <summary>
        /// Taken from the first UstawieniaClass row. It stays null when that table is empty and is
        /// still passed as the query parameter.
        /// </summary>
        string paneliduzyt;

        /// <summary>
        /// Filled from the matching accounts row. If several rows match, the last one read wins.
        /// </summary>
        string srvrdres;
        string srvrdbname;
        string srvrusername;
        string srvrpassword;
        string srvrport;
        string sqlconn;
        string srvkodowanie;

        /// <summary>
        /// Written by PolaczZbaza and read by importdanych. Being static, it is shared across page
        /// instances, so each new page overwrites it.
        /// </summary>
        public static string PolaczeniezBazaSql;
        public AktualizacjaPage()
		{
			InitializeComponent();
            // Must run before start, because importdanych opens its connections with the string
            // built here.
            PolaczZbaza();
            // start is async void and not awaited, so the constructor returns while the delayed
            // import is still pending.
            start();
        }

        async void start()
        {
            kolko.IsRunning = true;
            // Lets the spinner show for a second before the import begins.
            await Task.Delay(1000);
            importdanych();
        }

        void PolaczZbaza()
        {
            try
            {
                using (SQLite.SQLiteConnection conn = new SQLite.SQLiteConnection(App.DatabaseLocation, storeDateTimeAsTicks: true))
                {
                    // Creates the settings table when it is missing, so the query below does not
                    // fail on a fresh local database.
                    conn.CreateTable<UstawieniaClass>();
                    // With LIMIT 1, the loop below runs at most once.
                    var tablica = conn.Query<UstawieniaClass>("select PanelidUzyt FROM UstawieniaClass LIMIT 1");
                    foreach (var u in tablica)
                    {
                        paneliduzyt = u.PanelidUzyt;

                    }

                    var SQLconn = new MySqlConnection(UstSQL.PolaczeniezBazaSqlPanel);
                    SQLconn.Open();
                    var zapytanie = new MySqlCommand("SELECT serwer, baza, bazauzyt, bazapass, bazaport FROM accounts WHERE iduzyt=@iduzyt ", SQLconn);
                    zapytanie.Parameters.AddWithValue("@iduzyt", paneliduzyt);
                    var dr = zapytanie.ExecuteReader();

                    while (dr.Read())
                    {
                        srvrdres = Convert.ToString(dr["serwer"]);

                        srvrdbname = Convert.ToString(dr["baza"]);
                        srvrusername = Convert.ToString(dr["bazauzyt"]);
                        srvrpassword = Convert.ToString(dr["bazapass"]);
                        srvrport = Convert.ToString(dr["bazaport"]);
                        // The character set is fixed, whatever the account row contains.
                        srvkodowanie = "utf8";
                    }
                    dr.Close();
                    SQLconn.Close();

                    // For example, serwer "h" and port "3306" give "SERVER=h ;PORT=3306 ;…". If no
                    // account row matched, the null fields concatenate as empty text.
                    PolaczeniezBazaSql = "SERVER=" + srvrdres + " ;PORT=" + srvrport + " ;DATABASE=" + srvrdbname + " ;UID=" + srvrusername + " ;PASSWORD=" + srvrpassword + " ;CharSet = " + srvkodowanie + ";";

                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs two independent stages, bottles and then PLU. If the bottle stage fails, an alert
        /// is shown but the PLU stage still runs.
        /// </summary>
        async void importdanych()
        {
            try
            {
                var SQLconnOP = new MySqlConnection(PolaczeniezBazaSql);
                SQLconnOP.Open();

                using (SQLite.SQLiteConnection conn = new SQLite.SQLiteConnection(App.DatabaseLocation, true))
                {
                    // Dropping and recreating both tables clears their old rows. If the remote
                    // read fails after this point, the local tables keep only the rows inserted so
                    // far.
                    conn.DropTable<ButelkiClass>();
                    conn.CreateTable<ButelkiClass>();

                    conn.DropTable<PluClass>();
                    conn.CreateTable<PluClass>();
                }

                // Only rows flagged active are copied.
                var zapytanieOP = new MySqlCommand("SELECT * from butelki WHERE butelki_akt=1 ", SQLconnOP);
                var drOP = zapytanieOP.ExecuteReader();
                while (drOP.Read())
                {
                    // Convert.ToInt32 throws on a DBNull column, which ends the bottle stage at
                    // that row.
                    int butelki_idN = Convert.ToInt32(drOP["butelki_id"]);
                    string butelki_eanN = Convert.ToString(drOP["butelki_ean"]);
                    string butelki_nazwaN = Convert.ToString(drOP["butelki_nazwa"]);
                    int butelki_pusteN = Convert.ToInt32(drOP["butelki_puste"]);
                    int butelki_pelneN = Convert.ToInt32(drOP["butelki_pelne"]);
                    int butelki_litryN = Convert.ToInt32(drOP["butelki_litry"]);
                    ButelkiClass postDane = new ButelkiClass
                    {
                        butelki_Id = butelki_idN,
                        butelki_ean = butelki_eanN,
                        butelki_nazwa = butelki_nazwaN,
                        butelki_puste = butelki_pusteN,
                        butelki_pelne = butelki_pelneN,
                        butelki_litry = butelki_litryN
                    };
                    // Opens a new SQLite connection for every inserted row.
                    using (SQLite.SQLiteConnection conn = new SQLite.SQLiteConnection(App.DatabaseLocation, true))
                    {
                        int rowsD = conn.Insert(postDane);
                    }

                }
                drOP.Close();
                SQLconnOP.Close();

            }
            catch
            {
                await DisplayAlert("Błąd", "Aktualizacja butelek zakończona niepowodzeniem", "OK");
            }

            try
            {
                var SQLconnOPP = new MySqlConnection(PolaczeniezBazaSql);
                SQLconnOPP.Open();
                var zapytaniePLU = new MySqlCommand("SELECT * from plu WHERE akt=1 ", SQLconnOPP);
                var drPLU = zapytaniePLU.ExecuteReader();
                while (drPLU.Read())
                {
                    // All PLU values are stored as strings, and Convert.ToString turns a DBNull
                    // column into an empty string.
                    string plu_eanN = Convert.ToString(drPLU["ean"]);
                    string plu_pluidN = Convert.ToString(drPLU["pluid"]);
                    string plu_plunrN = Convert.ToString(drPLU["nrplu"]);
                    string plu_nazwaN = Convert.ToString(drPLU["nazwa"]);
                    string plu_cenasN = Convert.ToString(drPLU["cena"]);
                    string plu_cenazN = Convert.ToString(drPLU["cenaz"]);
                    string plu_stanyN = Convert.ToString(drPLU["stany"]);
                    string plu_jmN = Convert.ToString(drPLU["jm"]);

                    PluClass postDanePLU = new PluClass
                    {
                        plu_ean = plu_eanN,
                        plu_pluid = plu_pluidN,
                        plu_plunr = plu_plunrN,
                        plu_nazwa = plu_nazwaN,
                        plu_cenas = plu_cenasN,
                        plu_cenaz = plu_cenazN,
                        plu_stany = plu_stanyN,
                        plu_jm = plu_jmN,

                    };
                    using (SQLite.SQLiteConnection conn = new SQLite.SQLiteConnection(App.DatabaseLocation, true))
                    {
                        int rowsDplu = conn.Insert(postDanePLU);
                    }

                }
                drPLU.Close();
                SQLconnOPP.Close();

           
                // On success the spinner stops, the user is told, and the page is popped.
                kolko.IsRunning = false;
                await DisplayAlert("Sukces", "Aktualizacja towarów zakończona pozytywnie", "OK");
                await Navigation.PopAsync();

            } catch
            {
                // On failure the page is still popped, so the user returns to the previous page
                // either way.
                kolko.IsRunning = false;
                await DisplayAlert("Błąd", "Aktualizacja towarów zakończona niepowodzeniem", "OK");
                await Navigation.PopAsync();
            }

        }
	}
}
