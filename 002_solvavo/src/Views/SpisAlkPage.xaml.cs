/*
 * Shows the rows of ArkuszAlkClass that belong to one sheet id, read from the SQLite database at
 * App.DatabaseLocation into listaPLUpozs and bound to SpisPozycje. The search box filters that
 * in-memory list, while deleting one row removes it from the table and then reloads through
 * dane_listyPOZ. After confirmation, deleting the whole sheet removes its NazwaArkuszaClass row
 * and its item rows. Sending opens WysylkaSpisAlkPage with the same id and name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using solvavo.Models;
using SQLite;
using Xamarin.Forms.Xaml;


namespace solvavo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpisAlkPage : ContentPage
    {
        /// <summary>
        /// Sheet id from the constructor, used as the key for loading, deleting and sending.
        /// </summary>
        int aaWybID = 0;
        string aaWybNazwa = string.Empty;

        public SpisAlkPage(int wybID, string wybNazwa)
        {
            InitializeComponent();
            aaWybID = wybID;
            aaWybNazwa = wybNazwa;
            this.Title = wybNazwa;
            // Runs after InitializeComponent because it sets SpisPozycje.ItemsSource, which needs
            // the XAML controls to exist.
            dane_listyPOZ();
        }

        public IList<ArkuszAlkClass> listaPLUpozs { get; set; }
        private void dane_listyPOZ()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation))
                {
                    // Creates the table if it is absent, so the select below also works on a fresh
                    // database.
                    conn.CreateTable<ArkuszAlkClass>();

                    var querytest = conn.CreateCommand("select * FROM ArkuszAlkClass WHERE ArkuszAlk_NazwaId = ?", aaWybID).ExecuteQuery<ArkuszAlkClass>();

                    // The list is rebuilt on every call, so a reload replaces the earlier contents
                    // instead of adding to them.
                    listaPLUpozs = new List<ArkuszAlkClass>();
                    foreach (var ttest in querytest)
                    {
                        listaPLUpozs.Add(new ArkuszAlkClass()
                        {
                            ArkuszAlk_Id = ttest.ArkuszAlk_Id,
                            ArkuszAlk_ean = ttest.ArkuszAlk_ean,
                            ArkuszAlk_nazwa = ttest.ArkuszAlk_nazwa,
                            ArkuszAlk_litry = ttest.ArkuszAlk_litry,
                            ArkuszAlk_pelne = ttest.ArkuszAlk_pelne
                        });
                    }

                    // listaPLUpozs stays the unfiltered source that the search handler filters.
                    SpisPozycje.ItemsSource = listaPLUpozs;
                }
            }
            catch
            {}
        }


        private void btnWyslij_Clicked(object sender, EventArgs e)
        {
            int aaWyslijSpis = aaWybID;
            string aaWyslijNazwe = aaWybNazwa;

            Navigation.PushAsync(new WysylkaSpisAlkPage(aaWyslijSpis, aaWyslijNazwe));
        }

        private void usunspis_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                    var result = await DisplayAlert("Uwaga!", "Czy jesteś pewien, że chcesz usunąć spis?", "Tak", "Nie");
                    if (result == true)
                    {
                        try
                        {
                            using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation))
                            {
                                // The sheet header and all its item rows share the same key,
                                // aaWybID.
                                conn.Execute("DELETE FROM NazwaArkuszaClass WHERE nazwaArk_Id = ?", aaWybID);

                                conn.Execute("DELETE FROM ArkuszAlkClass WHERE ArkuszAlk_NazwaId = ?", aaWybID);
                            }
                            Navigation.PopAsync();
                            Navigation.PopToRootAsync();
                        }
                        catch
                        {}
                    }
            });
        }

        private void SearchEAN_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Case-sensitive substring match on EAN or name, so typing "59" keeps every row whose
            // EAN or name contains "59".
            SpisPozycje.ItemsSource = listaPLUpozs.Where(s => s.ArkuszAlk_ean.Contains(e.NewTextValue) || s.ArkuszAlk_nazwa.Contains(e.NewTextValue));
        }

        private void UsunPozycje_Clicked(object sender, EventArgs e)
        {
            // The context menu passes the row object as CommandParameter, and only its
            // ArkuszAlk_Id is used.
            var aaPozIdx = (sender as MenuItem).CommandParameter as ArkuszAlkClass;

            using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation))
            {
                conn.CreateTable<ArkuszAlkClass>();

                conn.Execute("DELETE FROM ArkuszAlkClass WHERE ArkuszAlk_Id = ?", aaPozIdx.ArkuszAlk_Id);


            }
            // Re-querying shows the full list again, which drops any active search filter.
            dane_listyPOZ();
        }

    }
}
