/*
 * Feeds small parameter files to Par_Info, with no unit and no UI thread. Show sets known values
 * in Bridge.Texts and Bridge.Msg, builds a Par_Info over fifteen value views and fifteen name
 * views, calls Build, reads the file's section for the state through ChangeState, and draws it
 * with ChangePars. Each section starts with a line of two numbers, holds par blocks of name, byte
 * and if lines that close with end, and ends with a line of 90 dashes. The tests read back texts
 * and visibilities and trace byte values through scaling, bit reads and the three kinds of
 * condition.
 */
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using Xunit;

/// <summary>FReader's format and the rules of SPARS, CONDITION and HAPPEN, through Par_Info.</summary>
public class ParameterTests
{
    static readonly string Dashes = new string('-', 90);

    /// <summary>Reads the Info section of state SW2 5, SW1 sw1 from the file and shows its values.</summary>
    static Par_Info Show(string file, byte sw1, params (int at, byte value)[] msg)
    {
        // Bridge is static and shared between tests, so each call makes fresh arrays. Texts[3] is
        // what "# 3" refers to, and Msg[29] and Msg[28] select the section "5 sw1".
        Bridge.Texts = new string[200];
        Bridge.Texts[3] = "Třetí text";
        Bridge.Msg = new byte[32];
        Bridge.Msg[28] = sw1;
        Bridge.Msg[29] = 5;
        foreach ((int at, byte value) in msg) Bridge.Msg[at] = value;
        Activity screen = new Activity();
        Par_Info info = new Par_Info
        {
            set = new Info_Settings(),
            Par = Enumerable.Range(0, 15).Select(i => new TextView(screen)).ToArray(),
            Txt = Enumerable.Range(0, 15).Select(i => new TextView(screen)).ToArray(),
        };
        info.set.Build();
        info.ChangeState(new MemoryStream(Encoding.UTF8.GetBytes(file)));
        info.ChangePars();
        return info;
    }

    /// <summary>
    /// Wraps the parameters in one section for state 5 1, which the default sw1 of 1 selects.
    /// </summary>
    static Par_Info Show(string pars, params (int at, byte value)[] msg) => Show("5 1\n" + pars + "\n" + Dashes + "\n", 1, msg);

    static string[] Values(Par_Info info, int count) => info.Par.Take(count).Select(p => p.Text).ToArray();

    [Fact]
    public void TheSectionOfTheUnitsStateIsReadAndAMissingOneLeavesTheScreenEmpty()
    {
        string file = "5 1\npar 0\nname: První />\nbyte: TAS\nend\n" + Dashes + "\n"
            + "5 2\npar 0\nname: # 3\nbyte: TKS\nend\npar 2\nname: Dvě slova />\nbyte: TVS\nend\n" + Dashes + "\n";

        // State 5 2 selects the second section. Only par 0 and par 2 are defined: TKS shows byte 5
        // (22) and TVS shows byte 6 (33), while the undefined par 1 is empty and hidden.
        Par_Info info = Show(file, 2, (4, 11), (5, 22), (6, 33));
        Assert.Equal(new[] { true, false, true }, info.set.which.Take(3));
        Assert.Equal(new[] { "Třetí text", "Dvě slova" }, new[] { info.Txt[0].Text, info.Txt[2].Text });
        Assert.Equal(new[] { "22", "", "33" }, Values(info, 3));
        Assert.Equal(ViewStates.Gone, info.Par[1].Visibility);

        // No section matches state 5 3, so every row is hidden.
        info = Show(file, 3);
        Assert.All(info.Par.Concat(info.Txt), v => Assert.Equal(ViewStates.Gone, v.Visibility));
    }

    [Fact]
    public void ValuesAreScaledAsTheParameterSaysAndBitsAreShownAsZeroOrOne()
    {
        Par_Info info = Show("par 0\nbyte: TAS\nfraction: 3 2\nadd: 7\nsub: 2\nend\n"
            + "par 1\nbyte: TKS\nsigned\nend\n"
            + "par 2\nbyte: TVS\nminus: TVP\nend\n"
            + "par 3\nbyte: PRIZN 3\nend\n"
            + "par 4\nbyte: PRIZN3 Re1\nend\n"
            + "par 5\nbyte: P_LETO\nend\n"
            + "par 6\nbyte: TVP\nend\n"
            + "par 7\nbyte: P_Re2\nend\n"
            + "par 8\nbyte: PRIZN3 Re2\nend\n"
            + "par 9\nbyte: TVP\nif == P_Re3 0 D 1 text: Re3 />\nend\n",
            (4, 101), (5, 240), (6, 50), (7, 80), (22, 8), (30, 64 + 32 + 2));

        // Traced values: TAS 101 becomes 101*3/2 = 151, plus 7 minus 2 = 156. Signed TKS 240 shows
        // as 240-256 = -16. TVS 50 minus TVP 80 gives -30. Byte 22 value 8 sets PRIZN bit 3.
        Assert.Equal(new[] { "156", "-16", "-30", "1", "1", "1", "80", "1", "1", "Re3" }, Values(info, 10));

        // The new section's TKS has no signed line, so the same byte 240 shows unchanged.
        Bridge.Msg[28] = 2;
        info.ChangeState(new MemoryStream(Encoding.UTF8.GetBytes("5 2\npar 1\nbyte: TKS\nend\n" + Dashes + "\n")));
        info.ChangePars();
        Assert.Equal("240", info.Par[1].Text);

        // Clearing only byte 22 bit 3 and byte 30 bit 5 turns both readings to 0. This ties P_PC
        // and Re1 to those bits.
        info = Show("par 0\nbyte: PRIZN P_PC\nend\npar 1\nbyte: PRIZN3 Re1\nend\n", (22, 0xff - 8), (30, 0xff - 32));
        Assert.Equal(new[] { "0", "0" }, Values(info, 2));
    }

    [Fact]
    public void EachComparisonActsOnlyWhenItHolds()
    {
        string pars = "par 0\nbyte: TAS\nif = 5 D 1 text: rovno />\nend\n"
            + "par 1\nbyte: TKS\nif < 5 D 1 text: méně />\nend\n"
            + "par 2\nbyte: TVS\nif > 5 D 1 text: více />\nend\n"
            + "par 3\nbyte: TVP\nif == TTS 7 D 1 text: buňka />\nend\n"
            + "par 4\nbyte: TVP\nif == P_PC 1 D 1 text: bit22 />\nend\n"
            + "par 5\nbyte: TVP\nif == P_LETO 1 D 1 text: bit30 />\nend\n"
            + "par 6\nbyte: TVP\nif algoritmus 0 1 D 1 text: algoritmus />\nend\n"
            + "par 7\nbyte: TVP\nif algoritmus 1 0 D 1 text: jiný />\nend\n";

        // Each condition holds here. TAS 5 = 5, TKS 4 < 5 and TVS 6 > 5; TTS reads byte 8 (7);
        // P_PC reads byte 22 bit 3; P_LETO reads byte 30 bit 1 (value 2). The algoritmus check
        // holds with bytes 26 and 27 both 9, while the 1 0 form does not, so its TVP shows as 0.
        Par_Info info = Show(pars, (4, 5), (5, 4), (6, 6), (8, 7), (22, 8), (30, 2), (26, 9), (27, 9));
        Assert.Equal(new[] { "rovno", "méně", "více", "buňka", "bit22", "bit30", "algoritmus", "0" }, Values(info, 8));

        // Each condition now fails by one step, so the raw byte values are shown instead of the
        // texts.
        info = Show(pars, (4, 6), (5, 5), (6, 5), (8, 6), (22, 0xff - 8), (30, 0xff - 2 - 16), (26, 9), (27, 10));
        Assert.Equal(new[] { "6", "5", "5", "0", "0", "0", "0", "0" }, Values(info, 8));
    }

    [Fact]
    public void TheFlagsChangeTheNameAndHideTheRowWhileTheConditionHolds()
    {
        // D 16, B 10000 and X 1a give the flags in decimal, binary and hex. 16 = 10000b, and 0x1a
        // = 26 has the 16 bit, so all three rename the row. Flag 128 (B 10000000) hides the row.
        string pars = "par 0\nname: Jméno />\nbyte: TAS\nif > 9 D 16 change_name: Nové jméno />\nend\n"
            + "par 1\nname: Jméno />\nbyte: TAS\nif > 9 B 10000 change_name: # 3\nend\n"
            + "par 2\nname: Jméno />\nbyte: TAS\nif > 9 X 1a change_name: Šestnáctkově />\nend\n"
            + "par 3\nname: Skrytý />\nbyte: TAS\nif > 9 B 10000000\nend\n";

        Par_Info info = Show(pars, (4, 10));
        Assert.Equal(new[] { "Nové jméno", "Třetí text", "Šestnáctkově" }, info.Txt.Take(3).Select(t => t.Text));
        Assert.Equal(new[] { "10", "10", "10" }, Values(info, 3));
        Assert.Equal(ViewStates.Visible, info.Par[2].Visibility);
        Assert.Equal(ViewStates.Gone, info.Par[3].Visibility);
        Assert.Equal(ViewStates.Gone, info.Txt[3].Visibility);

        // Once byte 4 is 9, "> 9" no longer holds. A ChangeState with null and a new ChangePars
        // bring back the original name and show the hidden row.
        Bridge.Msg[4] = 9;
        info.ChangeState(null);
        info.ChangePars();
        Assert.Equal("Jméno", info.Txt[0].Text);
        Assert.Equal(ViewStates.Visible, info.Par[3].Visibility);
    }
}
