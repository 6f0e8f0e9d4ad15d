/*
 * Shows the Bluetooth devices already paired with the phone and opens InwentaryzacjaAlkPage,
 * passing the ID given to the constructor plus a flag: 0 with the tapped device as its binding
 * context, or 1 with no device.
 */
using System;
using Plugin.BluetoothClassic.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace solvavo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDevicePage : ContentPage
    {
        int NwybID = 0;
        public SelectDevicePage(int wybID, string wybNazwa, string wybRodzaj)
        {
            InitializeComponent();
            NwybID = wybID;
            FillBondedDevices();
        }

        private void FillBondedDevices()
        {
            try
            {
                // Any exception while resolving the adapter or reading its paired devices is
                // swallowed, so the list just stays empty.
                var adapter = DependencyService.Resolve<IBluetoothAdapter>();
                lvBondedDevices.ItemsSource = adapter.BondedDevices;
            }
            catch
            {
            }
        }

        private async void lvBondedDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var device = (BluetoothDeviceModel)e.SelectedItem;
            // Null also arrives when the selection is cleared below, which re-raises this event.
            if (device != null)
            {
                var bezwagi = 0;
                await Navigation.PushAsync(new InwentaryzacjaAlkPage(NwybID, bezwagi) { BindingContext = device});
            }
            // Clearing the selection lets the same device be tapped again after returning from the
            // pushed page.
            lvBondedDevices.SelectedItem = null;
        }

        async void btnBezWagi_Clicked(object sender, EventArgs e)
        {
            var bezwagi = 1;
            // No BindingContext is set here, so the page gets no device.
            await Navigation.PushAsync(new InwentaryzacjaAlkPage(NwybID, bezwagi));
        }
    }
}
