/*
 * Shows the entries of one sheet, chosen by its id, in a list and lets the user filter them,
 * delete single entries or the whole sheet, or go on to sending it. The constructor loads the rows
 * from the local SQLite database into listaARK, which is the list's source. Deleting one entry
 * reloads that list, and the text filter works only on the loaded copy. Sending opens the next
 * page only when the last load found rows. Deleting the whole sheet removes its header and its
 * entries before leaving the page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using solvavo.Models;
using Xamarin.Forms;
using SQLite;
using Xamarin.KeyboardHelper;

namespace solvavo.Views
{

    public partial class PokazSpisPage : ContentPage
    {
        private int wybIDnn = 0;
        private string wybNazwaNN = string.Empty;
        /// <summary>
        /// Each load sets this to the Arkusz_Id of the last row read, which under the descending
        /// order is the lowest id; it stays 0 when the sheet has no rows, and the send button
        /// checks it.
        /// </summary>
        int test = 0;

        public PokazSpisPage(int wybIDn, string wybNazwaN)
        {
            InitializeComponent();
            Title = wybNazwaN;
            wybNazwaNN = wybNazwaN;
            wybIDnn = wybIDn;
            dane_listyARK();
        }


        public IList<ArkuszStdClass> listaARK { get; set; }
        private void dane_listyARK()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation))
                {
                    // Creates the table if it is absent, so the query does not fail on a fresh
                    // database.
                    conn.CreateTable<ArkuszStdClass>();
                    // The whole sheet is loaded, newest first, for the list, the filter and the send
                    // check.
                    var query = conn.CreateCommand("select * FROM ArkuszStdClass WHERE Arkusz_NazwaId = ? ORDER BY Arkusz_Id DESC", wybIDnn);
                    var customer = query.ExecuteQuery<ArkuszStdClass>();

                    listaARK = new List<ArkuszStdClass>();
                    test = 0;
                    foreach (ArkuszStdClass client in customer)
                    {
                        test = client.Arkusz_Id;
                        // Only the id, name, quantity and EAN are copied into new objects; the
                        // other columns keep their defaults.
                        listaARK.Add(new ArkuszStdClass { Arkusz_Id = client.Arkusz_Id, Arkusz_nazwa = client.Arkusz_nazwa, Arkusz_ilosc = client.Arkusz_ilosc, Arkusz_ean = client.Arkusz_ean, });
                    }
                    ArkPozycje.ItemsSource = listaARK;
                }
            }
            catch
            {
            }
        }

        void UsunPozycje_Clicked(System.Object sender, System.EventArgs e)
        {
            var mi = sender as MenuItem;
            var Arkusz_row = mi.CommandParameter as ArkuszStdClass;

            using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation))
            {
                conn.CreateTable<ArkuszStdClass>();
                conn.Execute("DELETE FROM ArkuszStdClass WHERE Arkusz_Id = ?", Arkusz_row.Arkusz_Id);
            }
            // Reloading rebuilds both listaARK and the list, so the removed entry disappears and
            // the filter works on current data.
            dane_listyARK();
        }

        void SearchEAN_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Filters the loaded entries in memory without querying the database; the match is
            // case-sensitive.
            ArkPozycje.ItemsSource = listaARK.Where(s => s.Arkusz_ean.Contains(e.NewTextValue) || s.Arkusz_nazwa.Contains(e.NewTextValue));
        }

        private async void menuWyslij_Clicked(object sender, EventArgs e)
        {
            if (test > 0)
            {
                // The next page gets the same sheet id and name.
                await Navigation.PushAsync(new WysylkaSpisPage(wybIDnn, wybNazwaNN));
            }
            else
            {
            }
        }

        void btnUsunSpis_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                bool answer = await DisplayAlert("Uwaga!", "Czy jesteś pewien, że chcesz usunąć spis?", "Tak", "Nie");
                if (answer)
                {
                    try
                    {
                        using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation))
                        {
                            // Removes the sheet's header row first and then every entry with the
                            // same id.
                            conn.Execute("DELETE FROM NazwaArkuszaClass WHERE nazwaArk_Id = ?", wybIDnn);
                            conn.Execute("DELETE FROM ArkuszStdClass WHERE Arkusz_NazwaId = ?", wybIDnn);

                        }
                        // Pops this page and then returns to the root page.
                        Navigation.PopAsync();
                        Navigation.PopToRootAsync();
                    }
                    catch { }
                }
            });

        }
    }
}
