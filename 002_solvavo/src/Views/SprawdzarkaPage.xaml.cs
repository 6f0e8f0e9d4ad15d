/*
 * Looks up a product by barcode in a local SQLite table and shows its name, EAN, PLU number,
 * price, stock and an extra price value. The constructor wires tap handlers, clears both entries
 * and focuses the first. Each search clears the labels, fills them from matching rows, alerts if
 * none matched, then resets the entries for the next scan. The idplu field carries the found state
 * between the query loop and the alert check.
 */
using MySqlConnector;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using solvavo.Models;
using SQLite;

namespace solvavo.Views
{
    public partial class SprawdzarkaPage : ContentPage
    {
        /// <summary>
        /// Id of the matched row during one search; empty or null means no match.
        /// </summary>
        string idplu;
        public SprawdzarkaPage()
        {
            InitializeComponent();
            lblClickF();
            //First Entry Should be Focused
            txtEan.Text = string.Empty;
            txtEanR.Text = string.Empty;
            txtEan.Focus();

        }

        private void btnSzukaj_Clicked(object sender, EventArgs e)
        {
            lblCena.Text = string.Empty;
            lblEan.Text = string.Empty;
            lblNazwa.Text = string.Empty;
            lblStan.Text = string.Empty;
            lblCenaz.Text = string.Empty;
            lblPlu.Text = string.Empty;
            try
            {

                using (SQLiteConnection con = new SQLiteConnection(App.DatabaseLocation))
                {
                    // Creating the table first keeps the query from failing on a fresh database.
                    con.CreateTable<PluClass>();
                    // The key is txtEan followed by txtEanR, e.g. "590" and "123" search for
                    // "590123".
                    var olist = con.CreateCommand("select * FROM PluClass WHERE plu_ean=?", txtEan.Text + txtEanR.Text).ExecuteQuery<PluClass>();
                    // When several rows share the EAN, each overwrites the labels, so the last
                    // row's values remain.
                    foreach (var o in olist)
                    {

                        idplu = Convert.ToString(o.plu_Id);
                        lblNazwa.Text = o.plu_nazwa;
                        lblEan.Text = o.plu_ean;
                        lblPlu.Text = $" (PLU {o.plu_plunr})";
                        lblCena.Text = $"{o.plu_cenas}PLN";
                        lblStan.Text = $"STAN: {o.plu_stany} {o.plu_jm}";
                        lblCenaz.Text = o.plu_cenaz;
                    }
                }
                if (string.IsNullOrEmpty(idplu))
                { DisplayAlert("Błąd", "Brak towaru " + txtEanR.Text + txtEan.Text, "Zamknij"); }

                txtEanR.Text = string.Empty;
                txtEan.Text = string.Empty;
                txtEan.Focus();
                // Clearing idplu keeps the next search's check from seeing this match.
                idplu = string.Empty;
            }
            catch { }
            
        }
        /// <summary>
        /// Tapping the price label reveals lblCenaz, and tapping lblCenaz hides it again.
        /// </summary>
        private void lblClickF()
        {
            lblCena.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    lblCenaz.IsVisible = true;
                })
            });
            lblCenaz.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    lblCenaz.IsVisible = false;
                })
            });

        }
    }
}
