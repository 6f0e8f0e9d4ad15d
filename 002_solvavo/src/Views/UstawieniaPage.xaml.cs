/*
 * Keeps the cloud panel login in a local SQLite table and checks it against the remote MySQL
 * accounts table. When the page is built and after each save, Odczytdanych loads the stored
 * username and password into the entry fields. It then fetches that user's id, password hash and
 * alko, std and spr values from MySQL, and shows whether the hash matches. ZapiszUstawienia saves
 * the typed credentials, together with the server values from the latest read, as the single
 * settings row.
 */
using System;
using SQLite;
using solvavo.Models;
using MySqlConnector;
using BCrypt.Net;
using Plugin.BluetoothClassic.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace solvavo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UstawieniaPage : ContentPage
    {
        public UstawieniaPage()
        {

            InitializeComponent();
            Odczytdanych();


        }


        /// <summary>
        /// Server values filled by Odczytdanych; srvriduzyt and the int fields below are reused by
        /// the next ZapiszUstawienia.
        /// </summary>
        string paneluzyt, panelhaslo, srvrdres, srvrdbname, srvrusername, srvrpassword, srvrport, srvkodowanie, srvriduzyt;

        int alkon, stdn, sprn, alkott;
        string aktWaga;

        private void btnDodajWage_Clicked(object sender, EventArgs e)
        {

        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            ZapiszUstawienia();
            Odczytdanych();
        }

        void Odczytdanych()
        {

            // Reset before each read, so a missing settings row or a failed server query leaves
            // empty values instead of the previous user's.
            paneluzyt = string.Empty;
            panelhaslo = string.Empty;
            srvrpassword = string.Empty;
            srvriduzyt = string.Empty;
            lblSrvPass.Text = string.Empty;
         

            aktWaga = string.Empty;

            bool logset = false;


            using (SQLiteConnection db = new SQLiteConnection(App.DatabaseLocation))
            {
                // Creating the table first lets the query run on a fresh database, where it
                // returns no rows.
                db.CreateTable<UstawieniaClass>();

                var log = db.CreateCommand("select * FROM UstawieniaClass").ExecuteQuery<UstawieniaClass>();

                // If several rows exist, the last one read wins.
                foreach (UstawieniaClass i in log)
                {
                  

                    paneluzyt = i.PanelUzyt;
                    panelhaslo = i.PanelHaslo;
                 
                    alkott = i.alko;

                    aktWaga = i.WagaDevice;
                }

                entryUserMysql.Text = paneluzyt;
                entryPassMysql.Text = panelhaslo;

                try
                {
                    MySqlConnection conn = new MySqlConnection(UstSQL.PolaczeniezBazaSqlPanel);
                    conn.Open();
                    // With no matching account the loop never runs and srvrpassword stays empty.
                    MySqlCommand command = new MySqlCommand("SELECT iduzyt, password, alko, std, spr FROM accounts WHERE username=@username", conn);
                    command.Parameters.AddWithValue("@username", paneluzyt);
                    MySqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        srvriduzyt = Convert.ToString(reader["iduzyt"]);
                        srvrpassword = Convert.ToString(reader["password"]);
                        alkon = Convert.ToInt16(reader["alko"]);
                        stdn = Convert.ToInt16(reader["std"]);
                        sprn = Convert.ToInt16(reader["spr"]);

                    }
                    reader.Close();
                    conn.Close();
                }
                catch
                {
                    // Any connection or query error lands here, and the bcrypt check below then
                    // reports no connection as well.
                    lblSrvPass.Text = "Brak połączenia z chmurą";
                }



                try
                {
                    // Compares the locally stored plain password with the server's bcrypt hash; if
                    // Verify throws, logset stays false.
                    logset = BCrypt.Net.BCrypt.Verify(panelhaslo, srvrpassword);
                }
                catch
                {

                }
                
                if (logset == true)
                {
                    lblSrvPass.Text = "Połączony z chmurą";
                }
                else
                {
                    lblSrvPass.Text = "Brak połączenia z chmurą";
                }
            }


        }
        void ZapiszUstawienia()
        {
            
            paneluzyt = string.Empty;
            panelhaslo = string.Empty;
        

            lblSrvPass.Text = string.Empty;


            if (entryUserMysql.Text != string.Empty)
            {

                UstawieniaClass ustawienia = new UstawieniaClass();
                {

                    ustawienia.PanelUzyt = entryUserMysql.Text;
                    ustawienia.PanelHaslo = entryPassMysql.Text;
                  
                    // The id and flags come from the last Odczytdanych, so they belong to the
                    // previously saved username, not necessarily the one just typed, until the
                    // next save and read.
                    ustawienia.PanelidUzyt = srvriduzyt;
                    ustawienia.alko = alkon;
                    ustawienia.std = stdn; ;
                    ustawienia.spr = sprn;

                }

                using (SQLiteConnection db = new SQLiteConnection(App.DatabaseLocation))
                {
                    // Dropping and recreating the table keeps exactly one settings row.
                    db.DropTable<UstawieniaClass>();
                    db.CreateTable<UstawieniaClass>();
                    int rowsdel = db.Insert(ustawienia);

                }

            }
            else
            {
                // Nothing is stored, and the read that follows puts the saved values back into the
                // fields.
                DisplayAlert("Błąd", "Wpisz użytkownika", "OK");

            }
            Odczytdanych();
        }
        private void Aktualizacja_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://updates.example/aktualizacje/app.apk"));
        }

        private void btnUsunArkuszeStd_Clicked(object sender, EventArgs e)
        {
            using (SQLiteConnection db = new SQLiteConnection(App.DatabaseLocation))
            {
                // Removes these sheet tables together with all their rows.
                db.DropTable<ArkuszStdClass>();
                db.DropTable<NazwaArkuszaClass>();
                db.DropTable<ArkuszAlkClass>();
            }
            DisplayAlert("Sukces", "Arkusze usunęite", "OK");
        }
    }
}
