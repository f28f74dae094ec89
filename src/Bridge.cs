using Android.Bluetooth;
using System.IO;

/// <summary>
/// The store every part shares: the device found, the telegram buffers, the counters and flags of
/// the timer loop, the asset streams of the screens and the texts of strings.txt.
/// </summary>
public static class Bridge
{
    public static BluetoothDevice dvc;
    public static byte[] Msg;
    public static byte[] Send;
    public static byte[] Letter;
    public static byte[] Ind_User;
    public static byte[] Ind_Serv;
    public static bool[] User_pars;
    public static bool[] Serv_pars;
    public static byte TLGM_user;
    public static byte TLGM_serv;
    public static byte Delay;
    public static byte DoubleClick;
    public static short time_elapse;
    public static byte Layout;
    public static bool once;
    public static Stream User;
    public static Stream Serv;
    public static Stream Info;
    public static Stream Image;
    public static string[] Texts;
}
