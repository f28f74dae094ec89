/*
 * Runs a Bluetooth serial link as a state machine that moves forward one step each time Loading is
 * polled. Phase 0 turns on the adapter and starts discovery. Phase 1 waits for a device to appear
 * in Bridge.dvc, which DeviceReceiver fills in. Phase 2 opens an RFCOMM socket, with at most five
 * attempts. Phase 3 schedules 32-byte reads. Receive checks each telegram and copies it into
 * Bridge.Msg, then answers through Send with Bridge.Send. That reply is built from a fixed
 * template, fields of the telegram and values from Bridge.Letter. MsgLetterTranslate and ConvToMsg
 * map between telegram and reply indexes.
 */
using VelriTia;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Widget;
using Java.Util;
using System;
using System.Linq;

public class BluetoothControl
{
    public BluetoothAdapter adp;
    public BluetoothSocket sock = null;
    public BluetoothDevice dvc = null;
    public ContextWrapper wrap;
    public TextView loading;
    /// <summary>
    /// Set to 0 by Receive for every accepted telegram; Par_Info watches for that drop to refresh
    /// its screen.
    /// </summary>
    public short time;

    public byte discovering = 0;
    /// <summary>
    /// Ticks since the last accepted telegram: Phase3 increments it and Receive sets it back to 0.
    /// </summary>
    public short Count;
    /// <summary>
    /// Counts how often Phase3 saw Count fall below its previous value (cnt), which happens after
    /// Receive resets it.
    /// </summary>
    public short count;
    public short cnt;
    public byte phase = 0;
    public bool writable;
    public bool Pars;
    public bool Serv;

    /// <summary>
    /// Failed connect attempts; once it reaches 5, Loading stops calling Phase2.
    /// </summary>
    private byte connectionAttempts = 0;

    /// <summary>
    /// Runs the current phase and lets it fall through to the next one in the same call, so phase 1
    /// can reach phase 2 without waiting. Returns 32 when phase 3 finishes, 255 when the adapter is
    /// off, and 0 otherwise. The adapter check comes after the phases, so a call can do phase work
    /// and still return 255.
    /// </summary>
    public byte Loading(Context context)
    {
        byte ret = 0;

        if (phase == 0)
            Phase0(context);
        if (phase == 1)
            Phase1();
        if (phase == 2 && connectionAttempts < 5)
            Phase2();
        if (phase == 3)
            ret = Phase3();
        if (!adp.IsEnabled)
            return 255;

        return ret;
    }

    private void Phase0(Context context)
    {
        loading.Text = "Start aplikace CALLETOR Mobile, verze 14";
        wrap = new ContextWrapper(context);
        adp = BluetoothAdapter.DefaultAdapter;
        adp.Enable();
        phase = 1;
        adp.StartDiscovery();
        loading.Text += "\nVyhledávám CALLETOR-BT";
    }

    private void Phase1()
    {
        // Discovery ends by itself, so it is restarted on every poll until a device turns up;
        // discovering counts the restarts.
        if (!adp.IsDiscovering)
        {
            discovering++;
            adp.StartDiscovery();
        }

        // Bridge.dvc is filled from the discovery broadcast; discovery is cancelled before
        // connecting.
        if (Bridge.dvc != null)
        {
            dvc = Bridge.dvc;
            adp.CancelDiscovery();
            phase = 2;
        }
    }

    private void Phase2()
    {
        // The UUID selects the serial-port service record on the remote device.
        sock = dvc.CreateRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805F9B34FB"));

        if (sock == null) return;

        try
        {
            sock.Connect();
        }
        catch
        {
            // The failed socket is closed, so the next Phase2 call starts over with a fresh
            // socket.
            connectionAttempts++;
            sock.Close();
            if (connectionAttempts >= 5)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(MainActivity.Instance);
                builder.SetMessage("Nepodařilo se navázat připojení.");
                builder.SetPositiveButton("Ok", MainActivity.Instance.OkAction);
                builder.Create().Show();
                return;
            }
            else
            {
                loading.Text += "\nNepodařilo se připojit k zařízení. Navazuji nové spojení...";
                return;
            }
        }
        // Fresh Msg and Letter buffers are allocated before phase 3 because Receive writes into
        // Msg and CreateSend reads Letter[6].
        if (!sock.IsConnected) return;
        loading.Text += "\n" + Bridge.dvc.Name + " připojen \nČekám na telegram...";
        Bridge.time_elapse = 0;
        Bridge.Letter = new byte[32]; Bridge.Letter[6] = 0;
        Bridge.Msg = new byte[32];
        phase = 3;
    }

    private byte Phase3()
    {
        // Phase 3 ends only when three conditions hold: a valid telegram header is in Msg, at
        // least one reset of Count has been seen, and at least 3 × Bscs.PARS ticks have passed
        // since the last accepted telegram.
        if (Bridge.Msg[0] == 238 && count > 0 && (Count / Bscs.PARTS) >= 3)
        {
            phase = 4;
            return 32;
        }

        // A read is started once every Bscs.PARS + 1 calls; Count advances only on the calls that
        // do not start a read.
        if (Bridge.time_elapse >= Bscs.PARTS)
        {
            Listen();
            Bridge.time_elapse = 0;
        }
        else
        {
            Count++;
            Bridge.time_elapse++;
        }
        if (cnt > Count)
        {
            count++;
        }
        cnt = Count;
        return 0;
    }

    /// <summary>
    /// Starts one asynchronous 32-byte read; Receive handles it when it completes. Without a socket
    /// it does nothing.
    /// </summary>
    public void Listen()
    {
        if (sock == null) return;
        AsyncCallback callback = new AsyncCallback(Receive);

        byte[] msg = Enumerable.Repeat<byte>(0, 32).ToArray();

        // Each read has its own buffer, which goes with it to Receive.
        sock.InputStream.BeginRead(msg, 0, 32, callback, msg);
    }

    private void Receive(IAsyncResult result)
    {
        byte chck_sm = 0;
        byte[] msg = (byte[])result.AsyncState;
        // A read that fails or brings fewer than 32 bytes is dropped.
        try
        {
            if (sock.InputStream.EndRead(result) < 32) return;
        }
        catch
        {
            return;
        }
        // Both the first four header bytes and the checksum must match before Msg is overwritten.
        // A partial or foreign packet is dropped and the previous telegram stays in place.
        if (!(msg[0] == 238 && msg[1] == 85 && msg[2] == 59 && msg[3] == 50)) return;
        // The checksum is the negated byte sum of bytes 0–30, modulo 256, so all 32 bytes sum to 0
        // mod 256. For example, bytes summing to 300 give 256 − 44 = 212.
        for (int i = 0; i < 31; i++) chck_sm -= msg[i];
        if (chck_sm != msg[31]) return;
        for (int i = 0; i < 32; i++) Bridge.Msg[i] = msg[i];
        // These two lines flip bits 3 and 4 of byte 30. For example, 8 becomes 16 and 24 becomes
        // 0.
        if (Bridge.Msg[30] / 8 % 2 == 1) Bridge.Msg[30] -= 8; else Bridge.Msg[30] += 8;
        if (Bridge.Msg[30] / 16 % 2 == 1) Bridge.Msg[30] -= 16; else Bridge.Msg[30] += 16;
        time = 0;
        Count = 0;
        // These counters run only once they have been started from zero elsewhere, and stop at 3,
        // the last status, which the screens clear when next shown.
        if (Bridge.TLGM_serv > 0 && Bridge.TLGM_serv < 3)
            Bridge.TLGM_serv++;
        if (Bridge.TLGM_user > 0 && Bridge.TLGM_user < 3)
            Bridge.TLGM_user++;
        if (!Bridge.once)
        {
            CreateSend();
            Bridge.once = false;
        }
        Send();

        // Byte 22 bits 3 and 5 clear bits 1 and 0 of Letter[6], the byte that CreateSend copies
        // into Send[6].
        if (Bridge.Msg[22] / 8 % 2 == 1 && Bridge.Letter[6] / 2 % 2 == 1) Bridge.Letter[6] -= 2;
        if (Bridge.Msg[22] / 32 % 2 == 1 && Bridge.Letter[6] / 1 % 2 == 1) Bridge.Letter[6] -= 1;


    }

    /// <summary>
    /// Fills all 32 reply bytes with a fixed template. Send[6] carries Letter[6]. Twelve telegram
    /// fields are then copied to their reply positions; for example, Msg[27] goes to Send[12].
    /// </summary>
    private void CreateSend()
    {
        int ind = 0;

        Bridge.Send[ind++] = 238;
        Bridge.Send[ind++] = 85;
        Bridge.Send[ind++] = 0x33;
        Bridge.Send[ind++] = 59;
        Bridge.Send[ind++] = 0x21;
        Bridge.Send[ind++] = 0;
        Bridge.Send[ind++] = Bridge.Letter[6];
        Bridge.Send[ind++] = 0;
        Bridge.Send[ind++] = 0;
        Bridge.Send[ind++] = 40;
        Bridge.Send[ind++] = 16;
        Bridge.Send[ind++] = 40;
        Bridge.Send[ind++] = 1;
        Bridge.Send[ind++] = 0;
        Bridge.Send[ind++] = 80;
        Bridge.Send[ind++] = 38;
        Bridge.Send[ind++] = 56;
        Bridge.Send[ind++] = 110;
        Bridge.Send[ind++] = 61;
        Bridge.Send[ind++] = 60;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 33;
        Bridge.Send[ind++] = 0;

        Bridge.Send[MsgLetterTranslate(12)] = Bridge.Msg[12];
        Bridge.Send[MsgLetterTranslate(13)] = Bridge.Msg[13];
        Bridge.Send[MsgLetterTranslate(14)] = Bridge.Msg[14];
        Bridge.Send[MsgLetterTranslate(15)] = Bridge.Msg[15];
        Bridge.Send[MsgLetterTranslate(27)] = Bridge.Msg[27];
        Bridge.Send[MsgLetterTranslate(9)] = Bridge.Msg[9];
        Bridge.Send[MsgLetterTranslate(18)] = Bridge.Msg[18];
        Bridge.Send[MsgLetterTranslate(19)] = Bridge.Msg[19];
        Bridge.Send[MsgLetterTranslate(20)] = Bridge.Msg[20];
        Bridge.Send[MsgLetterTranslate(25)] = Bridge.Msg[25];
        Bridge.Send[MsgLetterTranslate(17)] = Bridge.Msg[17];
        Bridge.Send[MsgLetterTranslate(16)] = Bridge.Msg[16];
    }

    private void Send()
    {
        // Bit 1 of Send[6] picks the source for user parameters: the edited values in Letter at
        // the same index, or else the current telegram value mapped back through ConvToMsg. Bit 0
        // does the same for service parameters.
        if (Flag(Bridge.Send[6], 1))
        {
            for (byte i = 0; i < Par_User.PARS; i++)
            {
                if (Bridge.User_pars[i])
                {
                    Bridge.Send[Bridge.Ind_User[i]] = Bridge.Letter[Bridge.Ind_User[i]];
                }
            }
        }
        else
        {
            for (byte i = 0; i < Par_User.PARS; i++)
            {
                if (Bridge.User_pars[i])
                {
                    Bridge.Send[Bridge.Ind_User[i]] = Bridge.Msg[ConvToMsg(Bridge.Ind_User[i])];

                }
            }
        }

        if (Flag(Bridge.Send[6], 0))
        {
            for (byte i = 0; i < Par_Serv.PARS; i++)
            {
                if (Bridge.Serv_pars[i])
                {
                    Bridge.Send[Bridge.Ind_Serv[i]] = Bridge.Letter[Bridge.Ind_Serv[i]];
                }
            }
        }
        else
        {
            for (byte i = 0; i < Par_Serv.PARS; i++)
            {
                if (Bridge.Serv_pars[i])
                {

                    Bridge.Send[Bridge.Ind_Serv[i]] = Bridge.Msg[ConvToMsg(Bridge.Ind_Serv[i])];
                }
            }
        }
        // The reply checksum makes all 32 bytes sum to 0 mod 256, the same rule Receive checks.
        // For example, a sum of 300 gives (256 − 44) % 256 = 212.
        Bridge.Send[31] = (byte)((256 - (Bridge.Send.Take(31).Sum(b => b) % 256)) % 256);
        sock.OutputStream.Write(Bridge.Send, 0, 32);
        sock.OutputStream.Flush();
    }

    /// <summary>
    /// Send index to Msg index, the inverse of MsgLetterTranslate; unknown indexes give 0.
    /// </summary>
    public byte ConvToMsg(byte ltr)
    {
        byte i = 0;
        if (ltr == 15) i = 12;
        if (ltr == 16) i = 13;
        if (ltr == 17) i = 14;
        if (ltr == 18) i = 15;
        if (ltr == 12) i = 27;
        if (ltr == 14) i = 9;
        if (ltr == 10) i = 18;
        if (ltr == 11) i = 19;
        if (ltr == 19) i = 20;
        if (ltr == 8) i = 16;
        if (ltr == 13) i = 25;
        if (ltr == 9) i = 17;
        return i;
    }

    /// <summary>
    /// Maps a telegram index to its position in the reply; any index not listed gives 0.
    /// </summary>
    private byte MsgLetterTranslate(byte Msg)
    {
        if (Msg == 12)
            return 15;
        if (Msg == 13)
            return 16;
        if (Msg == 14)
            return 17;
        if (Msg == 15)
            return 18;
        if (Msg == 27)
            return 12;
        if (Msg == 18)
            return 10;
        if (Msg == 19)
            return 11;
        if (Msg == 9)
            return 14;
        if (Msg == 20)
            return 19;
        if (Msg == 25)
            return 13;
        if (Msg == 17)
            return 9;
        if (Msg == 16)
            return 8;
        return 0;
    }

    /// <summary>
    /// Tests bit num of prizn by dividing by 2^num. For example, Flag(6, 1): 6 / 2 = 3, and 3 % 2 =
    /// 1, so true. num is meant to be 0–7.
    /// </summary>
    public static bool Flag(byte prizn, byte num)
    {
        byte BIN = 1; for (int i = 0; i < num; i++) { BIN *= 2; }
        return (((prizn / BIN) % 2) == 1);
    }
}
