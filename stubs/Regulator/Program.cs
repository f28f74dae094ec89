// Stand-in of the regulator unit: dotnet run --project stubs/Regulator -- --port 5005 28=1 4=55 ...
// INDEX=VALUE arguments set its state bytes; a line "INDEX VALUE" on standard input changes one.
using System;
using System.Threading;

static class Program
{
    static int Main(string[] args)
    {
        int port = 5005;
        byte[] start = new byte[32];
        bool[] given = new bool[32];
        for (int i = 0; i < args.Length; i++)
        {
            string[] pair = args[i].Split('=');
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
            {
                i++;
            }
            else if (pair.Length == 2 && byte.TryParse(pair[0], out byte index) && index < 32 && byte.TryParse(pair[1], out start[index]))
            {
                given[index] = true;
            }
            else
            {
                Console.Error.WriteLine("usage: Regulator [--port PORT] [INDEX=VALUE]...   (INDEX 0-31, VALUE 0-255)");
                return 2;
            }
        }
        using Regulator unit = new Regulator(port, Console.Out);
        for (int i = 0; i < 32; i++)
        {
            if (given[i]) unit[i] = start[i];
        }
        unit.Start();
        Console.WriteLine("listening on 127.0.0.1:" + unit.Port);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] pair = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (pair.Length == 2 && byte.TryParse(pair[0], out byte index) && index < 32 && byte.TryParse(pair[1], out byte value))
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
}
