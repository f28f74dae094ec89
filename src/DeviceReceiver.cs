/*
 * Listens to discovery broadcasts and stores in Bridge.dvc any named device whose name contains
 * one of two fragments; a later match replaces an earlier one.
 */
using Android.Bluetooth;
using Android.Content;

public class DeviceReceiver : BroadcastReceiver
{
	public override void OnReceive(Context context, Intent intent)
	{
		if (intent.Action.Equals(BluetoothDevice.ActionFound) ||
		intent.Action.Equals(BluetoothDevice.ActionNameChanged))
		{
			BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

			// Devices found without a name are skipped; a later name-changed broadcast can still
			// match them.
			if (device.Name == null)
			{
				return;
			}

			if (device.Name.Contains("Serial Adaptor") || device.Name.Contains("CALLETOR-BT"))
			{
				Bridge.dvc = device;
			}
		}
	}
}
