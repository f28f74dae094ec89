/*
 * Drives BluetoothControl against a local TCP listener that stands in for the unit. Each test
 * writes a 32-byte telegram from the unit's side, calls Listen, then checks the reply and the
 * static Bridge arrays. Telegram builds frames whose bytes sum to zero modulo 256, and Exchange
 * does one round trip.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.Bluetooth;
using Xunit;

/// <summary>BluetoothControl's telegram rules, with the test's own listener as the unit.</summary>
public class TelegramTests : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly BluetoothControl control = new BluetoothControl();
    readonly NetworkStream unit;

    public TelegramTests()
    {
        listener.Start();
        // Port 0 lets the system pick a free port. The device address carries that port, so
        // Connect reaches this listener, and the accepted stream becomes the unit's end.
        control.sock = new BluetoothDevice("Serial Adaptor", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port)
            .CreateRfcommSocketToServiceRecord(null);
        control.sock.Connect();
        unit = listener.AcceptTcpClient().GetStream();
        // A one-second timeout turns a missing reply into an IOException, which Exchange returns
        // as null.
        unit.ReadTimeout = 1000;
        // Bridge is static, so each test starts with fresh arrays and zeroed counters.
        Bridge.Msg = new byte[32];
        Bridge.Send = new byte[32];
        Bridge.Letter = new byte[32];
        Bridge.User_pars = new bool[6];
        Bridge.Serv_pars = new bool[6];
        Bridge.Ind_User = new byte[6];
        Bridge.Ind_Serv = new byte[6];
        Bridge.TLGM_user = 0;
        Bridge.TLGM_serv = 0;
    }

    public void Dispose()
    {
        control.sock.Close();
        listener.Stop();
    }

    /// <summary>A telegram holding the given state bytes, with header and checksum.</summary>
    static byte[] Telegram(params (int at, byte value)[] state)
    {
        byte[] telegram = new byte[32];
        new byte[] { 238, 85, 59, 50 }.CopyTo(telegram, 0);
        foreach ((int at, byte value) in state) telegram[at] = value;
        // Sets the last byte so that all 32 bytes sum to 0 modulo 256. A sum already divisible by
        // 256 gives 256, which the byte cast wraps to 0.
        telegram[31] = (byte)(256 - telegram.Sum(b => b) % 256);
        return telegram;
    }

    /// <summary>The unit sends the telegram and the app reads it; returns the reply, or null for none.</summary>
    byte[] Exchange(byte[] telegram)
    {
        unit.Write(telegram);
        control.Listen();
        byte[] reply = new byte[32];
        try
        {
            unit.ReadExactly(reply);
        }
        catch (IOException)
        {
            return null;
        }
        // The reply is written before Receive clears the write flags.
        Thread.Sleep(100);
        return reply;
    }

    [Fact]
    public void OnlyTelegramsWithTheHeaderAndTheChecksumAreTaken()
    {
        byte[] split = Telegram((12, 80));
        // The header bytes sum to 432, and adding 80 makes 512, so the checksum byte is 0.
        Assert.Equal(0, split[31]);
        unit.Write(split, 0, 31);
        Assert.Null(Exchange(new byte[0]));
        byte[] wrongHeader = Telegram((12, 80));
        wrongHeader[2] = 60;
        // Raising byte 2 by one and lowering the checksum by one (0 wraps to 255) keeps the sum at
        // zero, so only the header is wrong.
        wrongHeader[31]--;
        Assert.Null(Exchange(wrongHeader));
        byte[] wrongChecksum = Telegram((12, 80));
        wrongChecksum[31]++;
        Assert.Null(Exchange(wrongChecksum));
        Assert.Equal(0, Bridge.Msg[12]);

        Assert.NotNull(Exchange(Telegram((12, 80), (30, 8))));
        Assert.Equal(80, Bridge.Msg[12]);
        Assert.Equal(16, Bridge.Msg[30]);
    }

    [Fact]
    public void TheReplyEchoesEachWritableCellAtItsPositionWithTheChecksum()
    {
        // Each cell gets a distinct value of 100 plus its index, which shows that the reply
        // carries these cells at positions 8 to 19 in this order.
        int[] cells = { 16, 17, 18, 19, 27, 25, 9, 12, 13, 14, 15, 20 };
        byte[] reply = Exchange(Telegram(cells.Select(c => (c, (byte)(100 + c))).ToArray()));

        Assert.Equal(new byte[] { 238, 85, 0x33, 59, 0x21, 0, 0 }, reply.Take(7));
        Assert.Equal(cells.Select(c => (byte)(100 + c)), reply.Skip(8).Take(12));
        Assert.Equal(0, reply.Sum(b => b) % 256);
    }

    [Fact]
    public void AUserWriteIsSentUntilTheUnitReportsItThenTheCellIsEchoedAgain()
    {
        Bridge.User_pars[0] = true;
        Bridge.Ind_User[0] = 19;
        Bridge.Letter[19] = 9;
        Bridge.Letter[6] = 2;

        // Position 19 normally echoes telegram cell 20, but here it holds the pending value 9 in
        // place of the 4 that was sent.
        byte[] reply = Exchange(Telegram((20, 4)));
        Assert.Equal(2, reply[6]);
        Assert.Equal(9, reply[19]);
        Assert.Equal(2, Bridge.Letter[6]);

        // Cell 20 now matches the written 9 and cell 22 is 8, so Letter[6] is cleared, but this
        // reply still carries 2.
        reply = Exchange(Telegram((20, 9), (22, 8)));
        Assert.Equal(2, reply[6]);
        Assert.Equal(0, Bridge.Letter[6]);

        reply = Exchange(Telegram((20, 9), (22, 8)));
        Assert.Equal(0, reply[6]);
        Assert.Equal(9, reply[19]);
    }

    [Fact]
    public void AServiceWriteEndsOnlyWhenTheUnitReportsItsOwnBit()
    {
        Bridge.Serv_pars[2] = true;
        Bridge.Ind_Serv[2] = 10;
        Bridge.Letter[10] = 20;
        Bridge.Letter[6] = 1;

        // Position 10 echoes cell 18. Cell 22 at 8 ended the user write, but it does not end this
        // one.
        byte[] reply = Exchange(Telegram((18, 5), (22, 8)));
        Assert.Equal(new byte[] { 1, 20 }, new[] { reply[6], reply[10] });
        Assert.Equal(1, Bridge.Letter[6]);

        // With cell 18 at 20 and 32 added to cell 22, Letter[6] is cleared.
        reply = Exchange(Telegram((18, 20), (22, 8 + 32)));
        Assert.Equal(new byte[] { 1, 20 }, new[] { reply[6], reply[10] });
        Assert.Equal(0, Bridge.Letter[6]);
    }
}
