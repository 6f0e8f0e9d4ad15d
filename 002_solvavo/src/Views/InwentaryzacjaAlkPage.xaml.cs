/*
 * Counts alcohol stock per scanned bottle code. A scanned EAN is looked up in the local SQLite
 * bottle table, and the bottle is weighed on a Bluetooth scale taken from the page's
 * BindingContext. The remaining volume plus a typed count of full bottles is then added to an
 * inventory sheet row. Bottle data found by PobierzDane are kept in fields that PobierzWage and
 * btnDalej_Clicked read, so the lookup must run before weighing and saving. entryEAN_Completed
 * starts each bottle by clearing that state, and btnDalej_Clicked clears it again after saving.
 * When the page is built with bezwagi nonzero, the scale is skipped and only full bottles are
 * counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BluetoothClassic.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using solvavo.Models;
using SQLite;

namespace solvavo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InwentaryzacjaAlkPage : ContentPage
    {
        /// <summary>
        /// Remaining volume, in the bottle's volume unit, from the last weighing; it is added to
        /// the full-bottle volume on save.
        /// </summary>
        private int zostalo;
        private int butelkaID;
        public string butelkaEan;
        public string butelkaNazwa;
        private int butelkaPelna;
        private int butelkaPusta;
        private int butelkaLitry;
        /// <summary>
        /// Set from the constructor. Every saved row gets it as ArkuszAlk_NazwaId, and existing
        /// rows are looked up only under it.
        /// </summary>
        private int AAwybID = 0;
        /// <summary>
        /// Nonzero skips the scale: the count entry is shown at once and zostalo stays as cleared.
        /// </summary>
        private int Abezwagi = 0;
        /// <summary>
        /// Volume and full-bottle count already stored for the current code on this sheet. They are
        /// read just before saving and reset to 0 afterwards.
        /// </summary>
        private int mililitryo = 0;
        private int butelkio = 0;

        public InwentaryzacjaAlkPage(int NwybID, int bezwagi)
        {
            InitializeComponent();
            AAwybID = NwybID;
            Abezwagi = bezwagi;
            entryEAN.Text = string.Empty;
            entryEAN.Focus();
        }

        private void btnTransmit_Clicked(object sender, System.EventArgs e)
        {
            // Looks up the bottle by whatever is in the EAN entry; when that finds no row, the
            // previously loaded bottle data stay in place and are weighed again.
            PobierzWage();
            PobierzDane();
        }

        private async void PobierzWage()
        {
            PobierzDane();
            if (Abezwagi == 0)
            {
                if (butelkaID > 0)
                {
                    // A fixed request sent to the scale; the reply is read into a 9-byte buffer.
                    byte[] buffer = HexStringToByteArray("01 03 00 06 00 02 24 0a");
                    byte[] bufferr = new byte[9];
                    // Without a BluetoothDeviceModel as BindingContext, the method ends here with
                    // no message and no weight.
                    var device = BindingContext as BluetoothDeviceModel;
                    if (device != null)
                    {
                        try
                        {
                            var adapter = DependencyService.Resolve<IBluetoothAdapter>();
                            using (IBluetoothConnection connection = adapter.CreateConnection(device))
                            {
                                await connection.RetryConnectAsync(3);
                                await connection.RetryTransmitAsync(buffer, 0, buffer.Length, 3);
                                await Task.Delay(TimeSpan.FromSeconds(0.3));
                                await connection.RetryReciveAsync(bufferr, 0, 9, 3);
                                // The 9-byte reply becomes 18 hex digits. Cutting the first 6 and
                                // the last 4 keeps the 8 in between, bytes 3 to 6, which are read
                                // as a hex number of grams; for example, 00000352 gives 850.
                                var Value = Convert.ToString(ByteArrayToHexString(bufferr));
                                Value = Value.Replace(" ", "");
                                Value = Value.Remove(0, 6);
                                Value = Value.Remove(Value.Length - 4);
                                int decValue = Convert.ToInt32(Value, 16);
                                int gramy = Convert.ToInt32(decValue);
                                int pusta = butelkaPusta;
                                int pelna = butelkaPelna;
                                int litry = butelkaLitry;
                                int wagaalk = pelna - pusta;
                                int zostalogram = gramy - pusta;
                                int pelnagramy = pelna - pusta;
                                // Scales the liquid weight to the bottle's volume, multiplying
                                // before the integer division. With litry 700, pusta 500, pelna
                                // 1200 and a reading of 850 g, 700 * 350 / 700 gives 350.
                                zostalo = litry * zostalogram / pelnagramy;
                                if (zostalo > 0)
                                {
                                    var kg = Convert.ToDouble(gramy) / 1000;
                                    string waga = Convert.ToString(kg.ToString("F3"));
                                    lblML.Text = zostalo.ToString() + " ml";
                                    lblWAGA.Text = waga + " kg";
                                    entryIlosc.IsVisible = true;
                                    btnDalej.IsVisible = true;
                                }
                                else
                                {
                                    // A zero or negative result still shows the count entry, so
                                    // full bottles can be recorded after the alert.
                                    lblML.Text = "0 ml";
                                    lblWAGA.Text = "0,000 kg";
                                    await DisplayAlert("Błąd ważenia", "Butelka pusta lub złe dane o butelce.", "OK");
                                    entryIlosc.IsVisible = true;
                                    btnDalej.IsVisible = true;

                                }
                            }
                        }
                        catch
                        {
                            // Any failure while connecting, sending, receiving or parsing ends up
                            // here, and no labels change.
                            await DisplayAlert("Błąd", "Błąd odczytu wagi", "Zamknij");
                        }
                    }
                }
                else
                {
                    // butelkaID is 0 when the code matched no bottle, because entryEAN_Completed
                    // cleared it before the lookup.
                    await DisplayAlert("Brak towaru", "Brak towaru o takim kodzie EAN. Dodaj kod i wykonaj Aktualizację towarów. Dane inwentaryzacyjne nie zostaną utracone", "OK");
                }
            }
            else if (butelkaID > 0)
            {
                // Without the scale, the count entry appears for any code that matched a bottle.
                entryIlosc.IsVisible = true;
                btnDalej.IsVisible = true;
            }
            else
            {
                await DisplayAlert("Brak towaru", "Brak towaru o takim kodzie EAN. Dodaj kod i wykonaj Aktualizację towarów. Dane inwentaryzacyjne nie zostaną utracone", "OK");
            }
        }

        //Funkcja konwersji ciągu hex na tablicę bajtów
        private byte[] HexStringToByteArray(string s)
        {
            // Spaces are dropped and each pair of characters becomes one byte. An odd trailing
            // character is ignored because the length is halved with integer division.
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
            }
            return buffer;
        }

        private string ByteArrayToHexString(byte[] data)
        {
            StringBuilder hex = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                hex.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));

            return hex.ToString().ToUpper();
        }

        private void entryEAN_Completed(object sender, System.EventArgs e)
        {
            // Clears the previous bottle's result so a failed weighing cannot carry an old volume
            // into the next save, and its id so an unknown code is not taken for it.
            zostalo = 0;
            butelkaID = 0;
            entryIlosc.Text = string.Empty;
            entryIlosc.IsVisible = false;
            btnDalej.IsVisible = false;
            lblML.Text = "0 ml";
            lblWAGA.Text = "0,000 kg";
            // PobierzWage runs its lookup synchronously before its first await, so it still reads
            // the scanned code. Clearing entryEAN only afterwards keeps that order working.
            PobierzWage();
            lblEAN.Text = entryEAN.Text;
            entryEAN.Focus();
            entryEAN.Text = string.Empty;
        }

        void PobierzDane()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation))
                {
                    // Creates the table if it is missing, so the query does not fail on a new
                    // database.
                    conn.CreateTable<ButelkiClass>();
                    var query = conn.CreateCommand("select * FROM ButelkiClass WHERE butelki_ean=?", entryEAN.Text);
                    var result = query.ExecuteQuery<ButelkiClass>();
                    // With several matching rows the last one wins. With none, the fields keep
                    // their previous values, and any exception is swallowed the same way.
                    foreach (var item in result)
                    {
                        butelkaID = item.butelki_Id;
                        butelkaEan = item.butelki_ean;
                        butelkaNazwa = item.butelki_nazwa;
                        lblwynik.Text = butelkaNazwa;
                        butelkaPelna = item.butelki_pelne;
                        butelkaPusta = item.butelki_puste;
                        butelkaLitry = item.butelki_litry;
                    }
                }
            }
            catch { }
        }

        private void entryEAN_Focused(object sender, FocusEventArgs e)
        {
            return;
        }

        private async void btnDalej_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                int ilosc = 0;
                // An empty count means no full bottles. A non-numeric value, or one beyond the
                // Int16 range, throws: nothing is saved and an error is shown.
                if (entryIlosc.Text != "")
                {
                    ilosc = Convert.ToInt16(entryIlosc.Text);
                }
                // Example: litry 700, two full bottles and 350 ml left give 1400 + 350 = 1750.
                int iloscml = butelkaLitry * ilosc;

                int resultml = zostalo + iloscml;

                ArkuszAlkClass newArkusz = new ArkuszAlkClass()
                {
                    ArkuszAlk_NazwaId = AAwybID,
                    ArkuszAlk_ean = butelkaEan,
                    ArkuszAlk_nazwa = butelkaNazwa,
                    ArkuszAlk_litry = resultml,
                    ArkuszAlk_pelne = ilosc,
                };
                using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation))
                {
                    conn.CreateTable<ArkuszAlkClass>();
                    var query = conn.CreateCommand("select ArkuszAlk_litry, ArkuszAlk_pelne FROM ArkuszAlkClass WHERE ArkuszAlk_ean=? AND ArkuszAlk_NazwaId = " + AAwybID, butelkaEan);
                    var result = query.ExecuteQuery<ArkuszAlkClass>();
                    // Values of the stored row for this code and sheet; both stay 0 when no row
                    // exists.
                    foreach (var item in result)
                    {
                        mililitryo = item.ArkuszAlk_litry;
                        butelkio = item.ArkuszAlk_pelne;
                    }
                    // Continuing the example, a stored row of 1000 and 1 becomes 2750 and 3.
                    int resultml2 = resultml + mililitryo;
                    int resultilosc = ilosc + butelkio;
                    // An existing row for this code is updated; only a new code gets a new row.
                    if (result.Count > 0)
                    {
                        conn.Execute("UPDATE ArkuszAlkClass SET ArkuszAlk_litry = ?, ArkuszAlk_pelne = ? WHERE ArkuszAlk_NazwaId = " + AAwybID
                            + " AND ArkuszAlk_ean = ?",
                            resultml2.ToString(), resultilosc.ToString(), butelkaEan);
                    }
                    else
                    {
                        // Inserts newArkusz, whose totals equal resultml and ilosc because nothing
                        // was stored for this code.
                        var Kartoteki = conn.Insert(newArkusz);
                    }
                    resultml2 = 0;
                    resultilosc = 0;
                }
                // All bottle state and the stored totals read above are reset, so the next scan
                // does not inherit them.
                lblEAN.Text = string.Empty;
                lblML.Text = "0 ml";
                lblWAGA.Text = "0,000 kg";
                lblwynik.Text = "Odczytaj kod EAN z butelki";
                butelkaID = 0;
                butelkaEan = string.Empty;
                butelkaNazwa = string.Empty;
                butelkaPelna = 0;
                butelkaPusta = 0;
                butelkaLitry = 0;
                btnDalej.IsVisible = false;
                entryIlosc.Text = string.Empty;
                entryIlosc.IsVisible = false;
                entryEAN.Focus();
                entryEAN.Text = string.Empty;
                mililitryo = 0;
                butelkio = 0;
            }
            catch
            {
                await DisplayAlert("Błąd", "Pozycja nie została zapisana. Sprawdź ilość.", "OK");
            }
        }
    }
}
