// Stand-in of the regulator unit: dotnet run --project stubs/Regulator -- --port 5005 28=1 4=55 ...
// INDEX=VALUE arguments set its state bytes; a line "INDEX VALUE" on standard input changes one.
using System;
using System.Collections.Generic;
using System.Threading;

static class Program
{
    static int Main(string[] args)
    {
        int port = 5005;
        List<(byte index, byte value)> start = new List<(byte, byte)>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
            {
                i++;
            }
            else if (StateByte(args[i].Split('='), out byte index, out byte value))
            {
                start.Add((index, value));
            }
            else
            {
                Console.Error.WriteLine("usage: Regulator [--port PORT] [INDEX=VALUE]...   (INDEX 0-31, VALUE 0-255)");
                return 2;
            }
        }
        using Regulator unit = new Regulator(port, Console.Out);
        foreach ((byte index, byte value) in start)
        {
            unit[index] = value;
        }
        unit.Start();
        Console.WriteLine("listening on 127.0.0.1:" + unit.Port);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] pair = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (StateByte(pair, out byte index, out byte value))
            {
                unit[index] = value;
                Console.WriteLine("state " + index + " = " + value);
            }
            else if (pair.Length > 0)
            {
                Console.WriteLine("expected: INDEX VALUE   (INDEX 0-31, VALUE 0-255)");
            }
        }
        // End of input leaves the unit serving, so it can run in the background.
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>An INDEX and a VALUE: a state byte 0-31 and what it holds, 0-255.</summary>
    static bool StateByte(string[] pair, out byte index, out byte value)
    {
        index = value = 0;
        return pair.Length == 2 && byte.TryParse(pair[0], out index) && index < 32 && byte.TryParse(pair[1], out value);
    }
}
