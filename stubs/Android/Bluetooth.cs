// Stand-in of Android.Bluetooth: an adapter that knows the devices in range (set by the phone
// stand-in), discovery that reports them to the registered receivers, and an RFCOMM socket that
// is a TCP connection to the device's address (HOST:PORT) on this machine.
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        int discovery;

        /// <summary>The phone's adapter; the phone stand-in or a test may put a new one in.</summary>
        public static BluetoothAdapter DefaultAdapter { get; set; } = new BluetoothAdapter();

        /// <summary>The devices in range, set by the phone stand-in.</summary>
        public List<BluetoothDevice> InRange { get; } = new List<BluetoothDevice>();
        /// <summary>False when Bluetooth cannot be switched on (set by the phone stand-in).</summary>
        public bool CanEnable { get; set; } = true;
        public bool IsEnabled { get; private set; }
        public bool IsDiscovering { get; private set; }

        public bool Enable()
        {
            IsEnabled = CanEnable;
            return IsEnabled;
        }

        /// <summary>Discovers for about a second, then reports each device in range on the UI thread.</summary>
        public bool StartDiscovery()
        {
            if (!IsEnabled)
            {
                return false;
            }
            IsDiscovering = true;
            int run = ++discovery;
            Looper looper = Looper.MainLooper;
            Task.Delay(1000).ContinueWith(_ => looper.Post(() =>
            {
                if (run != discovery)
                {
                    return;
                }
                IsDiscovering = false;
                foreach (BluetoothDevice device in InRange)
                {
                    BroadcastReceiver.Deliver(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, device));
                }
            }));
            return true;
        }

        public bool CancelDiscovery()
        {
            discovery++;
            IsDiscovering = false;
            return true;
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionNameChanged = "android.bluetooth.device.action.NAME_CHANGED";
        public const string ActionUuid = "android.bluetooth.device.action.UUID";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        /// <summary>A device in range; address is HOST:PORT of its TCP stand-in.</summary>
        public BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public string Address { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this);
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        TcpClient client;

        internal BluetoothSocket(BluetoothDevice device) { this.device = device; }

        public bool IsConnected => client != null && client.Connected;
        public Stream InputStream => client.GetStream();
        public Stream OutputStream => client.GetStream();

        /// <summary>Opens the TCP connection; throws when it is refused.</summary>
        public void Connect()
        {
            int colon = device.Address.LastIndexOf(':');
            TcpClient tcp = new TcpClient();
            tcp.Connect(device.Address.Substring(0, colon), int.Parse(device.Address.Substring(colon + 1)));
            client = tcp;
        }

        public void Close() { client?.Close(); }
    }
}
