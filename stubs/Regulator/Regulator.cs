// Stand-in of the heating regulator unit: serves the telegram protocol over TCP on 127.0.0.1 to
// the newest connection. It holds 32 state bytes and sends a telegram (bytes 0-3 = 238 85 59 50,
// 4-30 its state, 31 so that all 32 bytes sum to 0 mod 256) on connect, then 4 s after the later
// of its last telegram and the last valid reply. A reply (header 238 85 0x33 59 0x21, byte 6
// flags, byte 31 checksum) with flag bit 1 (user write) or bit 0 (service write) has its bytes
// 8-19 taken into the state bytes they stand for, and sets state byte 22 bit 3 or bit 5.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public sealed class Regulator : IDisposable
{
    /// <summary>Reply byte and the state byte it writes, for the twelve writable cells.</summary>
    static readonly (int reply, int cell)[] Writable =
    {
        (8, 16), (9, 17), (10, 18), (11, 19), (12, 27), (13, 25), (14, 9), (15, 12), (16, 13), (17, 14), (18, 15), (19, 20),
    };
    static readonly TimeSpan Rhythm = TimeSpan.FromSeconds(4);
    readonly byte[] state = new byte[32];
    readonly TcpListener listener;
    readonly TextWriter log;
    TcpClient served;

    public Regulator(int port, TextWriter log)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        this.log = log;
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public byte this[int index]
    {
        get { lock (state) return state[index]; }
        set { lock (state) state[index] = value; }
    }

    public void Start()
    {
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        listener.Stop();
        lock (state) served?.Close();
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                lock (state)
                {
                    served?.Close();
                    served = client;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
    }

    void Serve(TcpClient client)
    {
        byte[] reply = new byte[32];
        int have = 0;
        try
        {
            NetworkStream stream = client.GetStream();
            DateTime sent = SendTelegram(stream);
            DateTime replied = DateTime.MinValue;
            while (true)
            {
                if (DateTime.UtcNow >= (sent > replied ? sent : replied) + Rhythm)
                {
                    sent = SendTelegram(stream);
                }
                if (!client.Client.Poll(50_000, SelectMode.SelectRead))
                {
                    continue;
                }
                int read = stream.Read(reply, have, 32 - have);
                if (read == 0)
                {
                    break;
                }
                have += read;
                if (have == 32)
                {
                    have = 0;
                    if (Take(reply))
                    {
                        replied = DateTime.UtcNow;
                    }
                }
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
        log.WriteLine("connection closed");
    }

    DateTime SendTelegram(NetworkStream stream)
    {
        byte[] telegram = { 238, 85, 59, 50 };
        Array.Resize(ref telegram, 32);
        lock (state) Array.Copy(state, 4, telegram, 4, 27);
        telegram[31] = (byte)(256 - telegram.Sum(b => b) % 256);
        stream.Write(telegram, 0, 32);
        log.WriteLine("telegram " + string.Join(" ", telegram));
        return DateTime.UtcNow;
    }

    /// <summary>Checks a reply and takes its written values; false when it is refused.</summary>
    bool Take(byte[] reply)
    {
        string bytes = string.Join(" ", reply);
        if (reply[0] != 238 || reply[1] != 85 || reply[2] != 0x33 || reply[3] != 59 || reply[4] != 0x21 || reply.Sum(b => b) % 256 != 0)
        {
            log.WriteLine("reply refused (header or checksum) " + bytes);
            return false;
        }
        string taken = "";
        if ((reply[6] & 3) != 0)
        {
            lock (state)
            {
                foreach ((int at, int cell) in Writable)
                {
                    state[cell] = reply[at];
                }
                state[22] |= (byte)(((reply[6] & 2) != 0 ? 8 : 0) | ((reply[6] & 1) != 0 ? 32 : 0));
            }
            taken = (reply[6] & 2) != 0 ? " - user values taken" : " - service values taken";
        }
        log.WriteLine("reply " + bytes + taken);
        return true;
    }
}
