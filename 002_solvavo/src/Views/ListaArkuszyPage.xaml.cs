/*
 * Shows saved sheets from the local SQLite database, newest first by nazwaArk_Data, in the
 * ArkPozycje list. Tapping a sheet opens a page chosen by its nazwaArk_Rodzaj. A context action
 * deletes the sheet's header row and its rows in ArkuszStdClass and ArkuszAlkClass matched by id,
 * then reloads the list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using solvavo.Models;
using SQLite;

namespace solvavo.Views
{
    public partial class ListaArkuszyPage : ContentPage
    {
        public IList<NazwaArkuszaClass> listaARK { get; set; }
        public ListaArkuszyPage()
        {
            InitializeComponent();
            dane_listyARK();
        }

        private void dane_listyARK()
        {
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection(App.DatabaseLocation))
                {
                    // With sqlite-net, CreateTable creates the table only if it is absent, so the
                    // select still runs on a fresh database.
                    connection.CreateTable<NazwaArkuszaClass>();
                    var list = connection.CreateCommand("select * FROM NazwaArkuszaClass ORDER BY nazwaArk_Data  DESC").ExecuteQuery<NazwaArkuszaClass>();
                    // A new list is built on every call, so a reload never keeps stale entries.
                    listaARK = new List<NazwaArkuszaClass>();
                    foreach (var regTMP in list)
                    {
                        listaARK.Add(new NazwaArkuszaClass()
                        {
                            nazwaArk_Id = regTMP.nazwaArk_Id,
                            nazwaArk_Nazwa = regTMP.nazwaArk_Nazwa,
                            nazwaArk_Data = regTMP.nazwaArk_Data,
                            nazwaArk_Rodzaj = regTMP.nazwaArk_Rodzaj,
                        });
                    }
                    ArkPozycje.ItemsSource = listaARK;
                }
            }
            catch
            {

            }
        }

        private async void ArkPozycje_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            NazwaArkuszaClass lista = e.Item as NazwaArkuszaClass;

            int wybID = lista.nazwaArk_Id;
            string wybNazwa = lista.nazwaArk_Nazwa;
            string wybRodzaj = lista.nazwaArk_Rodzaj;

            // Only "STD" and "ALK" open a page; any other value makes a tap do nothing.
            if (wybRodzaj == "STD") await Navigation.PushAsync(new PokazSpisPage(wybID, wybNazwa));
            if (wybRodzaj == "ALK") await Navigation.PushAsync(new SpisAlkPage(wybID, wybNazwa));

        }

        private void UsunArkusz_Clicked(object sender, EventArgs e)
        {
            try
            {
                var menuItem = sender as MenuItem;
                var arkusz = menuItem.CommandParameter as NazwaArkuszaClass;
                using (SQLiteConnection connection = new SQLiteConnection(App.DatabaseLocation))
                {
                    connection.Execute("DELETE FROM NazwaArkuszaClass WHERE nazwaArk_Id = ?", arkusz.nazwaArk_Id);
                    // This ensures ArkuszStdClass exists before its DELETE runs.
                    connection.CreateTable<ArkuszStdClass>();
                    connection.Execute("DELETE FROM ArkuszStdClass WHERE Arkusz_NazwaId = ?", arkusz.nazwaArk_Id);
                    connection.Execute("DELETE FROM ArkuszAlkClass WHERE ArkuszAlk_NazwaId = ?", arkusz.nazwaArk_Id);
                }
            }
            catch
            {

            }
            // This reload runs even when the delete threw, so the list shows what the database now
            // holds.
            dane_listyARK();
        }

    }
}
