/*
 * Starts the app on Android. Xamarin.Forms and the keyboard helper effects are set up first, then
 * the real Bluetooth adapter is registered, and the app is given a database file under the
 * personal folder.
 */
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.BluetoothClassic.Abstractions;
using Xamarin.Forms;

namespace solvavo.Droid
{
    [Activity(Label = "X-STOCK", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            Xamarin.KeyboardHelper.Platform.Droid.Effects.Init(this);
            // This is registered before LoadApplication, so it is in place before the app builds
            // its first page.
            DependencyService.RegisterSingleton<IBluetoothAdapter>(new Plugin.BluetoothClassic.Droid.BluetoothAdapter());
            LoadApplication(new App(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "solvavo.db3")));
        }
    }
}
