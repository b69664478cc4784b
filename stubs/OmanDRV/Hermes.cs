// Stand-in for the handheld driver ORDERMAN.OmanDRV, written from the program's callers (src/),
// not the real library.
//
// The handheld interfaces (IDevice, IHermesDevice, ISol), the shared base that carries the
// connection type, and the Hex helper.

using System;
using System.Text;

namespace ORDERMAN.OmanDRV.Devices
{
    /// <summary>A handheld as a plain device: the program casts to it for these two members.</summary>
    public interface IDevice
    {
        int SerialNumber { get; }

        /// <summary>Sends what was queued for the handheld (record sets). The stand-in has
        /// nothing to send: downloads are stored on the handheld at once.</summary>
        void Transmit();
    }
}

namespace ORDERMAN.OmanDRV.Hermes
{
    /// <summary>
    /// Shared base of HermesManager and Form. It carries the ConnectionType enum, so the program
    /// reaches it as HermesManager.ConnectionType and, inside a form, as plain ConnectionType.
    /// </summary>
    public abstract class HermesObject
    {
        internal HermesObject() { }

        /// <summary>How the handheld is connected: Com (cradle) or Bluetooth.</summary>
        public enum ConnectionType
        {
            Com,
            Bluetooth
        }
    }

    public interface IHermesDevice : ORDERMAN.OmanDRV.Devices.IDevice
    {
        ORDERMAN.OmanDRV.Hermes.Resources.DeviceResources Resources { get; }

        ORDERMAN.OmanDRV.Hermes.Data.DeviceData Data { get; }

        /// <summary>Queues the call on the handheld's own thread and returns at once.</summary>
        void BeginInvoke(Delegate method, object[] args);
    }

    public interface ISol : IHermesDevice
    {
        bool IsMSRReaderAvailable { get; }

        bool IsNFCReaderAvailable { get; }

        ORDERMAN.OmanDRV.Hermes.Bluetooth.BluetoothManager Bluetooth { get; }

        ORDERMAN.OmanDRV.Hermes.FileIO.IFileIO FileIO { get; }

        ORDERMAN.OmanDRV.Hermes.Messaging.IMessaging Messaging { get; }

        ORDERMAN.OmanDRV.Hermes.Cryptography.ICryptography Cryptography { get; }

        ORDERMAN.OmanDRV.Hermes.DeviceService.DeviceServices DeviceService { get; }

        ORDERMAN.OmanDRV.Hermes.Ordercard.OrderCardReader OrderCard { get; }

        /// <summary>Free slot for the program (it keeps the card master key here).</summary>
        object Tag { get; set; }
    }

    /// <summary>Bytes (an NFC UID, a transponder id) as hex digits.</summary>
    public class Hex
    {
        private readonly byte[] _bytes;

        public Hex(byte[] bytes)
        {
            _bytes = bytes ?? new byte[0];
        }

        /// <summary>The bytes as upper-case hex digits, no separators.</summary>
        public string ToStringNFC()
        {
            StringBuilder sb = new StringBuilder(_bytes.Length * 2);
            foreach (byte b in _bytes)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public override string ToString()
        {
            return ToStringNFC();
        }
    }
}
