using System;
using System.IO;
using System.Linq;
using Android.Bluetooth;

/// <summary>The unit stand-in on a free port, with what it prints kept for the test.</summary>
sealed class Unit : IDisposable
{
    readonly StringWriter printed = new StringWriter();
    public readonly Regulator Regulator;

    public Unit(params (int index, byte value)[] state)
    {
        Regulator = new Regulator(0, TextWriter.Synchronized(printed));
        foreach ((int index, byte value) in state)
        {
            Regulator[index] = value;
        }
        Regulator.Start();
    }

    public BluetoothDevice Device => new BluetoothDevice("Serial Adaptor", "127.0.0.1:" + Regulator.Port);
    public string[] Lines => printed.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>The bytes of the replies the unit took, oldest first.</summary>
    public byte[][] Replies => Lines.Where(l => l.StartsWith("reply 238")).Select(l => l.Split(' ').Skip(1).Take(32).Select(byte.Parse).ToArray()).ToArray();

    public void Dispose() { Regulator.Dispose(); }
}
