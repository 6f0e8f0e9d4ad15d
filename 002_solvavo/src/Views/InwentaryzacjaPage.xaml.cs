/*
 * Records stock counts for one inventory sheet. A scanned or typed code is looked up in PluClass,
 * and the quantity already counted for it on the sheet is read from ArkuszStdClass. Dodaj then
 * adds the entered quantity to that count, updating the existing row or inserting a new one. The
 * plu fields hold the product from the last lookup as the pending entry: pluID above zero marks it
 * ready, and Dodaj clears it after saving. Each database step opens its own connection and ensures
 * its table exists first, and the list of rows is reloaded after each save or delete.
 */
using SQLite;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using solvavo.Models;

namespace solvavo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InwentaryzacjaPage : ContentPage
    {
        /// <summary>
        /// Id of the product from the last successful lookup; zero means nothing is pending, which
        /// both the not-found check and the guard in Dodaj rely on.
        /// </summary>
        int pluID;
        string pluEan;
        string pluNazwa;
        string pluCena;
        string pluCenaZ;

        /// <summary>
        /// pluIlosc is the quantity already on the sheet for the pending product; pluIloscN is that
        /// plus the entered quantity, the value written back.
        /// </summary>
        double pluIlosc;
        double pluIloscN;

        /// <summary>
        /// Id of the sheet that every ArkuszStdClass row read or written here is filtered by.
        /// </summary>
        int wybIDn = 0;
        string wybNazwaN = string.Empty;

        /// <summary>
        /// Set from the listed rows by dane_listyARK and checked before opening PokazSpisPage; it
        /// only changes when at least one row is returned.
        /// </summary>
        int test = 0;
        #region ***
        public InwentaryzacjaPage(int wybID, string wybNazwa)
        {
            InitializeComponent();

            Title = wybNazwa;

            wybNazwaN = wybNazwa;

            wybIDn = wybID;

            // Shows the sheet's latest rows before anything is scanned.
            dane_listyARK();


            entryEAN.Text = string.Empty;
            entryEAN.Focus();
        }

        private void PobierzDane()
        {
            // Any exception is swallowed; if it happens before a row is read, pluID stays zero and
            // the caller treats the code as not found.
            try
            {
                using (var db = new SQLiteConnection(App.DatabaseLocation, true))
                {
                    db.CreateTable<PluClass>();

                    // The code is the two entry fields joined, so either one may hold it. If
                    // several products share it, the loop keeps the last one's values; if none
                    // match, the fields keep what they had, which is why the caller resets pluID
                    // first.
                    var result = db.CreateCommand("select * FROM PluClass WHERE plu_ean=?", entryEAN.Text + entryEANwpisz.Text).ExecuteQuery<PluClass>();

                    foreach (PluClass pluClass in result)
                    {
                        pluID = pluClass.plu_Id;

                        pluEan = pluClass.plu_ean;
                        lblEAN.Text = pluEan;

                        pluNazwa = pluClass.plu_nazwa;
                        lblNazwa.Text = pluNazwa;

                        pluCena = pluClass.plu_cenas;
                        pluCenaZ = pluClass.plu_cenaz;
                    }
                }

            }
            catch
            { }
        }


        private void entryEAN_Completed(object sender, System.EventArgs e)
        {
            // Commits the quantity pending for the previous product before the fields are reset,
            // so scanning the next code also saves the last entry. Dodaj clears the typed code,
            // so it is put back for the lookup.
            string wpisanyKod = entryEANwpisz.Text;
            Dodaj();
            entryEANwpisz.Text = wpisanyKod;

            lblNazwa.Text = "Wyszukaj towar";
            lblEAN.Text = string.Empty;
            pluID = 0;


            PobierzDane();


            if (pluID < 1)
            {
                DisplayAlert("Błąd", "Brak towaru " + entryEAN.Text + entryEANwpisz.Text, "OK");
                entryEAN.Text = string.Empty;
                entryEANwpisz.Text = string.Empty;

                entryEAN.Focus();

                txtIloscSpisana.IsVisible = false;
                lblIloscSpisana.IsVisible = false;
                lblIloscSpisana.Text = "0";
            }
            else
            {
                entryEAN.Text = string.Empty;
                entryEANwpisz.Text = string.Empty;

                // Default quantity of 1, so scanning the next code without editing it commits one
                // unit through Dodaj.
                entryILOSC.Text = "1";

                entryEAN.Focus();

                pluIlosc = 0;

                using (var db = new SQLiteConnection(App.DatabaseLocation, true))
                {
                    db.CreateTable<ArkuszStdClass>();

                    // Reads the quantity already counted for this code on this sheet; it stays
                    // zero when the code has no row yet, which later makes Dodaj insert instead of
                    // update.
                    var result = db.CreateCommand("select Arkusz_ilosc FROM ArkuszStdClass WHERE Arkusz_NazwaId = " + wybIDn + " AND  Arkusz_ean=?", pluEan).ExecuteQuery<ArkuszStdClass>();

                    foreach (ArkuszStdClass ark in result)
                    {
                        pluIlosc = ark.Arkusz_ilosc;
                    }
                }

                if (pluIlosc > 0)
                {
                    txtIloscSpisana.IsVisible = true;
                    lblIloscSpisana.IsVisible = true;
                    lblIloscSpisana.Text = System.Convert.ToString(pluIlosc);
                }
                else
                {
                    txtIloscSpisana.IsVisible = false;
                    lblIloscSpisana.IsVisible = false;
                }
            }
        }
        #endregion
        #region ***

        private void Dodaj()
        {
            // Nothing is saved when the quantity is empty, exactly "0", or no product is pending;
            // after a save pluID is zero, so a second call does nothing.
            if (entryILOSC.Text != string.Empty && entryILOSC.Text != "0" && pluID > 0)
            {
                try
                {
                    // Quantities add up: with 3 already counted and 2 entered, 5 is written. A
                    // non-numeric entry throws here and reaches the alert with the pending entry
                    // left intact.
                    pluIloscN = pluIlosc + System.Convert.ToDouble(entryILOSC.Text);

                    ArkuszStdClass ark = new ArkuszStdClass
                    {
                        Arkusz_ean = pluEan,
                        Arkusz_NazwaId = wybIDn,
                        Arkusz_nazwa = pluNazwa,
                        Arkusz_ilosc = pluIloscN,
                        Arkusz_cena = pluCena
                    };

                    using (var db = new SQLiteConnection(App.DatabaseLocation, true))
                    {
                        db.CreateTable<ArkuszStdClass>();
                        // An existing count means the row exists and is updated in place;
                        // otherwise a new row is inserted.
                        if (pluIlosc > 0)
                        {
                            db.Execute("UPDATE ArkuszStdClass SET Arkusz_ilosc = ? WHERE Arkusz_NazwaId = " + wybIDn + " AND Arkusz_ean = ?", pluIloscN, pluEan);
                        }
                        else
                        {
                            int rowsAdded = db.Insert(ark);
                        }
                    }

                    pluID = 0;
                    pluEan = string.Empty;
                    pluNazwa = string.Empty;
                    pluCena = string.Empty;
                    pluCenaZ = string.Empty;
                    pluIlosc = 0;
                    pluIloscN = 0;

                    lblNazwa.Text = "Wyszukaj towar";
                    lblEAN.Text = string.Empty;
                    entryEANwpisz.Text = string.Empty;
                    entryILOSC.Text = string.Empty;
                    txtIloscSpisana.IsVisible = false;
                    lblIloscSpisana.IsVisible = false;

                    entryEAN.Focus();

                    // Reloads the list so the saved row appears at its top.
                    dane_listyARK();
                }
                catch
                {
                    DisplayAlert("Błąd", "Pozycja nie została zapisana. Sprawdź ilość.", "OK");
                }
            }
        }
        #endregion
        #region ***
        private void btnDodaj_Clicked(object sender, System.EventArgs e)
        {
            Dodaj();
        }
        #endregion
        #region ***
        public IList<ArkuszStdClass> listaARK
        {
            get;
            set;
        }

        private void dane_listyARK()
        {
            try
            {
                using (var db = new SQLiteConnection(App.DatabaseLocation, true))
                {
                    db.CreateTable<ArkuszStdClass>();

                    // Only the ten newest rows of this sheet, newest first by Arkusz_Id.
                    var result = db.CreateCommand("select * FROM ArkuszStdClass WHERE Arkusz_NazwaId = " + wybIDn + " ORDER BY Arkusz_Id DESC LIMIT 10").ExecuteQuery<ArkuszStdClass>();
                    listaARK = new List<ArkuszStdClass>();

                    foreach (ArkuszStdClass ark in result)
                    {
                        // After the loop, test holds the id of the last row read, the oldest of
                        // the ten.
                        test = ark.Arkusz_Id;
                        // Copies only the fields the list displays; price and sheet id are left
                        // unset.
                        listaARK.Add(new ArkuszStdClass
                        {
                            Arkusz_Id = ark.Arkusz_Id,
                            Arkusz_nazwa = ark.Arkusz_nazwa,
                            Arkusz_ilosc = ark.Arkusz_ilosc,
                            Arkusz_ean = ark.Arkusz_ean
                        });
                    }

                    ArkPozycje.ItemsSource = listaARK;
                }
            }
            catch
            {
            }
        }
        #endregion
        #region ***
        private void UsunPozycje_Clicked(object sender, System.EventArgs e)
        {
            MenuItem mi = ((MenuItem)sender);
            // The menu item's CommandParameter carries the row it was opened on.
            ArkuszStdClass arkusz = mi.CommandParameter as ArkuszStdClass;

            using (var db = new SQLiteConnection(App.DatabaseLocation, true))
            {
                db.CreateTable<ArkuszStdClass>();

                db.Execute("DELETE FROM ArkuszStdClass WHERE Arkusz_Id = \"" + arkusz.Arkusz_Id + "\"");
            }

            // Reloads the list so the deleted row disappears.
            dane_listyARK();

        }
        #endregion
        #region ***
        private async void menuPokazSpis_Clicked(object sender, System.EventArgs e)
        {
            // The counted list opens only once the sheet has shown at least one row.
            if (test > 0)
            {
                await Navigation.PushAsync(new PokazSpisPage(wybIDn, wybNazwaN));
            }
        }
        #endregion
    }
}
