/*
 * Shows the sheets of one kind from the SQLite database and lets the user add, open and delete
 * them. The kind passed to the constructor filters the list and is stored on each new sheet. Every
 * change reopens the database and then calls dane_listyARK again to reload the list. Tapping a
 * sheet opens a different page depending on its kind.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using solvavo.Models;
using SQLite;

namespace solvavo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArkuszePage : ContentPage

    {
        /// <summary>
        /// Kind filter shared by loading and adding; the list only shows rows whose nazwaArk_Rodzaj
        /// equals it.
        /// </summary>
        private string rodzajN = string.Empty;

        public ArkuszePage(string Rodzaj)
        {
            // Must run before dane_listyARK, which sets ArkPozycje.ItemsSource on a control
            // created here.
            InitializeComponent();

            rodzajN = Rodzaj;

            dane_listyARK();
        }

        public IList<NazwaArkuszaClass> listaARK { get; set; }

        /// <summary>
        /// Rebuilds listaARK from the database and binds it; any exception is swallowed and leaves
        /// the previous list on screen.
        /// </summary>
        void dane_listyARK()
        {
            try
            {
                using (var conn = new SQLiteConnection(App.DatabaseLocation))
                {
                    conn.CreateTable<NazwaArkuszaClass>();

                    // Dates are written as "yyyy-MM-dd HH:mm:ss", so a text sort is chronological:
                    // "2023-05-01 09:00:00" sorts after "2023-04-30 23:59:59", and the newest
                    // sheet comes first.
                    var query = conn.CreateCommand("select *" +
                        " FROM NazwaArkuszaClass" +
                        " WHERE nazwaArk_Rodzaj = ?" +
                        " ORDER BY nazwaArk_Data  DESC", rodzajN).ExecuteQuery<NazwaArkuszaClass>();




                    // A fresh list each time, so an empty result clears the view.
                    listaARK = new List<NazwaArkuszaClass>();

                    foreach (var element in query)
                    {
                        listaARK.Add(new NazwaArkuszaClass
                        {
                            nazwaArk_Id = element.nazwaArk_Id,
                            nazwaArk_Nazwa = element.nazwaArk_Nazwa,
                            nazwaArk_Data = element.nazwaArk_Data,
                            nazwaArk_Rodzaj = element.nazwaArk_Rodzaj

                        });

                    }

                    ArkPozycje.ItemsSource = listaARK;
                }


            }
            catch
            {

            }
        }

        private void dodajArkusz_Clicked(object sender, EventArgs e)
        {
            slDodaj.IsVisible = true;
        }

        private void btnSchowajSlDodaj_Clicked(object sender, EventArgs e)
        {
            entryNazwa.Text = string.Empty;
            slDodaj.IsVisible = false;
        }

        private void btnDodajArk_Clicked(object sender, EventArgs e)
        {
            string nazwaArk = string.Empty;


            nazwaArk = entryNazwa.Text;

            // Blocks null, empty and all-whitespace names.
            if (string.IsNullOrWhiteSpace(nazwaArk))
            {
                DisplayAlert("Błąd", "Wpisz nazwę dokumentu", "OK");

                return;

            }

            // Only leading whitespace is removed, so "  Magazyn " is stored and compared as
            // "Magazyn ".
            nazwaArk = nazwaArk.TrimStart();
            entryNazwa.Text = nazwaArk;

            using (var conn = new SQLiteConnection(App.DatabaseLocation))
            {


                conn.CreateTable<NazwaArkuszaClass>();

                //sprawdz czy istnieje już dokument o takiej nazwie:

                string nazwaArkDuplikat = string.Empty;

                // The name check ignores the kind, so a name used for any kind counts as a
                // duplicate.
                var query = conn.CreateCommand("select nazwaArk_Nazwa FROM NazwaArkuszaClass" +
                    " WHERE nazwaArk_Nazwa = ?" +
                    " LIMIT 1", nazwaArk).ExecuteQuery<NazwaArkuszaClass>();

                foreach (var element in query)
                {
                    nazwaArkDuplikat = element.nazwaArk_Nazwa;
                }

                // With no match the variable stays empty and cannot equal a non-blank name, so the
                // insert branch runs.
                if (nazwaArkDuplikat == nazwaArk)
                {
                    DisplayAlert("Duplikat", "Dokument o takiej nazwie już istnieje", "OK");
                }
                else
                {
                    var arkNazwa = new NazwaArkuszaClass
                    {
                        nazwaArk_Nazwa = nazwaArk,
                        nazwaArk_Rodzaj = rodzajN,
                        nazwaArk_Data = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")

                    };
                    int rowsAdded = conn.Insert(arkNazwa);
                }
            }

            // Runs after both outcomes, so after a duplicate the entry is still cleared and the
            // panel closed.
            dane_listyARK();

            entryNazwa.Text = string.Empty;
            nazwaArk = string.Empty;
            slDodaj.IsVisible = false;
        }

        private async void ArkPozycje_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var wybArk = e.Item as NazwaArkuszaClass;

            int wybID = wybArk.nazwaArk_Id;
            string wybNazwa = wybArk.nazwaArk_Nazwa;
            string wybRodzaj = wybArk.nazwaArk_Rodzaj;

            // Any kind other than "STD" and "ALK" leaves the tap without navigation.
            if(wybRodzaj == "STD")
            {
                await Navigation.PushAsync(new InwentaryzacjaPage(wybID, wybNazwa));
            }

            if(wybRodzaj == "ALK")
            {
                await Navigation.PushAsync(new SelectDevicePage(wybID, wybNazwa, wybRodzaj));
            }

        }

        private void UsunArkusz_Clicked(object sender, EventArgs e)
        {
            try
            {
                var mi = sender as MenuItem;
                var arktoUsun = mi.CommandParameter as NazwaArkuszaClass;

                using (var conn = new SQLiteConnection(App.DatabaseLocation))
                {

                    conn.Execute("DELETE FROM NazwaArkuszaClass WHERE nazwaArk_Id = ?", arktoUsun.nazwaArk_Id.ToString());
                    // Entries of both kinds are deleted by the sheet's id, so none stay behind for
                    // the removed sheet.
                    conn.CreateTable<ArkuszStdClass>();
                    conn.Execute("DELETE FROM ArkuszStdClass WHERE Arkusz_NazwaId = ?", arktoUsun.nazwaArk_Id.ToString());
                    conn.Execute("DELETE FROM ArkuszAlkClass WHERE ArkuszAlk_NazwaId = ?", arktoUsun.nazwaArk_Id.ToString());


                }
            }
            catch
            {

            }

            // Reloads even if the delete failed.
            dane_listyARK();
        }
    }
}
