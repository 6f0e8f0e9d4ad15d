/*
 * Stores the database path statically before creating the main page, so that page can already read
 * it.
 */
using Xamarin.Forms;

namespace solvavo
{
    public partial class App : Application
    {
        public static string DatabaseLocation = string.Empty;

        public App(string databaseLocation)
        {
            InitializeComponent();
            DatabaseLocation = databaseLocation;
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
