// Stand-in of the phone: launches the app's activity marked [Activity(MainLauncher = true)] on the
// Android stand-in, runs its UI thread, and takes typed commands from standard input, printing the
// screen after each:
//   show | tap ID | type TEXT | touch X Y [X2 Y2] | move X Y [X2 Y2] | ok
// Options: --device NAME=HOST:PORT (repeatable), --bluetooth-off, --deny-location.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.OS;
using Android.Views;
using Xamarin.Essentials;

static class Program
{
    static int Main(string[] args)
    {
        BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--device" && i + 1 < args.Length && args[i + 1].IndexOf('=') > 0)
            {
                string[] device = args[++i].Split('=', 2);
                adapter.InRange.Add(new BluetoothDevice(device[0], device[1]));
            }
            else if (args[i] == "--bluetooth-off")
            {
                adapter.CanEnable = false;
            }
            else if (args[i] == "--deny-location")
            {
                Permissions.Refused = true;
            }
            else
            {
                Console.Error.WriteLine("usage: AndroidHost [--device NAME=HOST:PORT]... [--bluetooth-off] [--deny-location]");
                return 2;
            }
        }
        Type launcher = Assembly.Load("VelriTia").GetTypes()
            .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Activity activity = (Activity)Activator.CreateInstance(launcher);
        Looper looper = Looper.MainLooper;
        bool ended = false;
        looper.Post(() => activity.PerformCreate(null));
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string command = line.Trim();
                string refused = null;
                looper.Post(() => refused = Run(activity, command));
                // The app takes a command up on its next 50 ms tick: the screen is printed after it.
                Thread.Sleep(150);
                looper.Post(() => Console.Write("> " + command + "\n" + (refused == null ? "" : refused + "\n") + activity.Show()));
            }
            looper.Post(() => ended = true);
        }) { IsBackground = true }.Start();
        looper.Loop(() => ended, Timeout.InfiniteTimeSpan);
        return 0;
    }

    /// <summary>Does one typed command on the UI thread; returns why it was refused, or null.</summary>
    static string Run(Activity activity, string command)
    {
        int space = command.IndexOf(' ');
        string verb = space < 0 ? command : command.Substring(0, space);
        string rest = space < 0 ? "" : command.Substring(space + 1);
        switch (verb)
        {
            case "show":
            case "":
                return null;
            case "tap":
                return activity.Tap(rest);
            case "type":
                return activity.Type(rest);
            case "ok":
                return activity.PressOk();
            case "touch":
            case "move":
                float[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(n => float.TryParse(n, out float v) ? v : float.NaN).ToArray();
                if (xy.Length != 2 && xy.Length != 4 || xy.Any(float.IsNaN))
                {
                    return "Usage: " + verb + " X Y [X2 Y2]";
                }
                activity.OnTouchEvent(new MotionEvent(xy.Where((v, i) => i % 2 == 0).ToArray(),
                    xy.Where((v, i) => i % 2 == 1).ToArray(), verb == "move" ? 1 : 0));
                return null;
            default:
                return "Unknown command " + verb + ": show, tap ID, type TEXT, touch X Y [X2 Y2], move X Y [X2 Y2], ok";
        }
    }
}
