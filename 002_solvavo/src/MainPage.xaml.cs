/*
 * Main menu page that reads on/off flags from the local SQLite settings table after construction
 * and shows only the buttons whose flag equals 1. Each tap then pushes the matching page onto the
 * navigation stack, and two buttons open the same sheet page with different table codes.
 */
using System;
using Xamarin.Forms;
using SQLite;
using solvavo.Models;
using System.Threading.Tasks;
using solvavo.Views;


namespace solvavo
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Flags copied from the settings row; any value other than 1 leaves the related buttons
        /// hidden.
        /// </summary>
        int alkot;
        int stdt;
        int sprt;
        public MainPage()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns first and buttons appear after the short
            // delay.
            odczytinfo();

        }

        private async void odczytinfo()
        {
            await Task.Delay(100);
            using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation,true))
            {
            conn.CreateTable<UstawieniaClass>();
            var sqlQuery = conn.CreateCommand("select * FROM UstawieniaClass", new object[] { }).ExecuteQuery<UstawieniaClass>();
                // With several rows the last one wins; with none the flags stay 0 and only the
                // update button shows.
                foreach (var sqlll in sqlQuery)
                {
                    alkot = sqlll.alko;
                    stdt = sqlll.std;
                    sprt = sqlll.spr;
                 
                }
                if (alkot == 1) btnInwentAlko.IsVisible = true;
                if (alkot == 1) btnInwent.IsVisible = true;
                if (sprt == 1) btnSprawdzarka.IsVisible = true;
                if (stdt == 1) btnInwentaryzacja.IsVisible = true;
                
                    btnAktualizacjaTowarow.IsVisible = true;
                    
            }




        }

       
        void btnInwentAlko_Clicked(object sender, EventArgs e)
        {
            string tab = "ALK";
            Navigation.PushAsync(new ArkuszePage(tab));
        }

        void barUstawienia_Clicked(object sender, EventArgs e)
        {
           Navigation.PushAsync(new UstawieniaPage());
        }

        void btnInwent_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ListaArkuszyPage());

        }
        
        async void btnSprawdzarka_Clicked(object sender, EventArgs e)
        {
            
            Navigation.PushAsync(new SprawdzarkaPage());
        }

        void btnAktualizacjaTowarow_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AktualizacjaPage());
        }

        void btnInwentaryzacja_Clicked(object sender, EventArgs e)
        {
            // Same page as the alcohol button, opened with "STD" instead of "ALK".
            string tab = "STD";
            
            Navigation.PushAsync(new ArkuszePage(tab));

        }
    }
}
