using System;
using Android.Bluetooth;
using Android.OS;
using VelriTia;
using Xamarin.Essentials;
using Xunit;

// The parts share statics (Bridge, MainActivity.Instance, the adapter): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the app on the stand-ins as the phone stand-in does, and runs its UI thread.</summary>
static class Phone
{
    public static bool Killed;

    public static MainActivity Start(bool bluetooth = true, bool location = true, params BluetoothDevice[] inRange)
    {
        Looper.PrepareMainLooper();
        BluetoothAdapter.DefaultAdapter = new BluetoothAdapter { CanEnable = bluetooth };
        BluetoothAdapter.DefaultAdapter.InRange.AddRange(inRange);
        Permissions.Refused = !location;
        Permissions.Granted = false;
        Killed = false;
        Android.OS.Process.Kill = pid => Killed = true;
        Bridge.dvc = null;
        MainActivity app = new MainActivity();
        app.PerformCreate(null);
        return app;
    }

    /// <summary>Starts the app with the unit in range and waits for the Info screen.</summary>
    public static MainActivity Connect(Unit unit)
    {
        MainActivity app = Start(inRange: unit.Device);
        app.WaitFor("[Main]", 15);
        return app;
    }

    /// <summary>Runs the UI thread until the screen holds text; fails after the limit.</summary>
    public static string WaitFor(this MainActivity app, string text, int seconds = 30)
    {
        string screen = null;
        Assert.True(Looper.MainLooper.Loop(() => (screen = app.Show()).Contains(text), TimeSpan.FromSeconds(seconds)),
            "Not on the screen: " + text + "\n" + screen);
        return screen;
    }

    /// <summary>Runs the UI thread until done holds, or for the given time; false when it did not.</summary>
    public static bool Until(Func<bool> done, double seconds) => Looper.MainLooper.Loop(done, TimeSpan.FromSeconds(seconds));
}
