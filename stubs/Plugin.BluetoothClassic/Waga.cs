// Stand-in for the Bluetooth scale (a device that cannot be had here): its only bonded device is
// the scale, which answers a Modbus RTU "read holding registers" request (slave 1, function 3,
// register 6, 2 registers) with the grams it is set to, as 4 big-endian bytes and the CRC.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.BluetoothClassic.Abstractions;

namespace Plugin.BluetoothClassic
{
    public class WagaBluetooth : IBluetoothAdapter
    {
        public static readonly BluetoothDeviceModel Waga = new BluetoothDeviceModel("00:11:22:33:44:55", "Waga");

        public int Gramy { get; set; }

        public IEnumerable<BluetoothDeviceModel> BondedDevices => new[] { Waga };

        public IBluetoothConnection CreateConnection(BluetoothDeviceModel device)
        {
            if (device.Address != Waga.Address) throw new IOException("Nieznane urządzenie " + device.Address);
            return new PolaczenieWagi(this);
        }

        public static ushort Crc(byte[] ramka, int dlugosc)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < dlugosc; i++)
            {
                crc ^= ramka[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        private class PolaczenieWagi : IBluetoothConnection
        {
            private readonly WagaBluetooth waga;
            private bool polaczona;
            private byte[] odpowiedz;

            public PolaczenieWagi(WagaBluetooth waga)
            {
                this.waga = waga;
            }

            public Task RetryConnectAsync(int retriesCount)
            {
                polaczona = true;
                return Task.CompletedTask;
            }

            public Task<bool> RetryTransmitAsync(byte[] buffer, int offset, int count, int retriesCount)
            {
                if (!polaczona) throw new IOException("Brak połączenia z wagą");
                var ramka = new byte[count];
                Array.Copy(buffer, offset, ramka, 0, count);
                // A device does not answer a frame that is not its own request or whose CRC is wrong.
                odpowiedz = null;
                if (count == 8 && ramka[0] == 1 && ramka[1] == 3 && ramka[2] == 0 && ramka[3] == 6
                    && ramka[4] == 0 && ramka[5] == 2 && Crc(ramka, 6) == (ramka[6] | ramka[7] << 8))
                {
                    int g = waga.Gramy;
                    odpowiedz = new byte[] { 1, 3, 4, (byte)(g >> 24), (byte)(g >> 16), (byte)(g >> 8), (byte)g, 0, 0 };
                    ushort crc = Crc(odpowiedz, 7);
                    odpowiedz[7] = (byte)crc;
                    odpowiedz[8] = (byte)(crc >> 8);
                }
                return Task.FromResult(true);
            }

            public Task<bool> RetryReciveAsync(byte[] buffer, int offset, int count, int retriesCount)
            {
                if (odpowiedz == null) throw new TimeoutException("Waga nie odpowiedziała");
                Array.Copy(odpowiedz, 0, buffer, offset, Math.Min(count, odpowiedz.Length));
                odpowiedz = null;
                return Task.FromResult(true);
            }

            public void Dispose()
            {
                polaczona = false;
            }
        }
    }
}
