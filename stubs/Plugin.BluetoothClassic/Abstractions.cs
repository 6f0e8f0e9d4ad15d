// Replacement for Plugin.BluetoothClassic (not served by NuGet here): only the members that the
// pages call, written from their calls. The scale that answers them is in Waga.cs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.BluetoothClassic.Abstractions
{
    public class BluetoothDeviceModel
    {
        public BluetoothDeviceModel(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }
        public string Name { get; }
    }

    public interface IBluetoothAdapter
    {
        IEnumerable<BluetoothDeviceModel> BondedDevices { get; }
        IBluetoothConnection CreateConnection(BluetoothDeviceModel device);
    }

    public interface IBluetoothConnection : IDisposable
    {
        Task RetryConnectAsync(int retriesCount);
        Task<bool> RetryTransmitAsync(byte[] buffer, int offset, int count, int retriesCount);
        Task<bool> RetryReciveAsync(byte[] buffer, int offset, int count, int retriesCount);
    }
}
