/*
 * Drives the app against a Unit seeded with cell values: it opens the User or Service tab and its
 * send layout, types into fields and sends, then checks both the unit's cells and the redrawn
 * screen. Every test calls Open first. Type and TouchAside edit and commit fields. WaitFor and
 * Phone.Until poll with a timeout, so checks wait for the app and the unit's telegram exchange
 * instead of reading once. The tests cover scaling, clamping to limits, leaving without writing,
 * following later unit changes, and ignoring a second send while one is pending.
 */
using Android.Views;
using VelriTia;
using Xunit;

public class WriteTests
{
    /// <summary>
    /// Starting cells for the unit as (index, value) pairs, one table for the User screen and one
    /// for the Service screen.
    /// </summary>
    static readonly (int, byte)[] UserCells = { (28, 1), (29, 5), (12, 80), (13, 75), (14, 10), (15, 50), (27, 2), (25, 22) };
    static readonly (int, byte)[] ServiceCells = { (28, 1), (29, 5), (18, 5), (19, 12), (9, 18), (20, 7), (17, 60), (16, 4) };

    /// <summary>
    /// Connects, switches to the given tab, then taps button4 and waits for the send layout with
    /// its button1, so callers start ready to type and send.
    /// </summary>
    static MainActivity Open(Unit unit, string tab, string layout)
    {
        var app = Phone.Connect(unit);
        Assert.Null(app.Tap(tab));
        app.WaitFor(layout, 1);
        Assert.Null(app.Tap("button4"));
        app.WaitFor("button1 Button \"odeslat\"\n  SendLayout LinearLayout", 1);
        return app;
    }

    /// <summary>Taps the field, which the app clears when it gets the focus, and types the text.</summary>
    static void Type(MainActivity app, string field, string text)
    {
        Assert.Null(app.Tap(field));
        // Waiting for the empty field makes sure the focus has cleared it, so the typed text
        // replaces the old value instead of being appended to it.
        app.WaitFor(field + " EditText \"\"", 1);
        Assert.Null(app.Type(text));
    }

    /// <summary>
    /// A touch at (5, 5) outside the fields commits the edit; in the service test, the invalid "x"
    /// in Month falls back to 7 only after this touch.
    /// </summary>
    static void TouchAside(MainActivity app) => app.OnTouchEvent(new MotionEvent(new[] { 5f }, new[] { 5f }, 0));

    [Fact]
    public void TheUserScreenWritesTheTypedValuesScaledToTheUnit()
    {
        using var unit = new Unit(UserCells);
        var app = Open(unit, "User", "[User]");
        string screen = app.Show();
        // Cell 12 holds 80 but MixedSignal shows 40, and typing 25 later writes 50, so this field
        // shows half the stored value.
        Assert.Contains("RightPar1 TextView \"20\"\n  txt1 EditText \"40\"\n  LeftPar1 TextView \"45\"", screen);
        Assert.Contains("TrueControl TextView \"Regulátor pracuje podle vlastního nastavení\" text blue", screen);
        Assert.Contains("Text1 TextView \"Minimální teplota kotle\"\n  MixedSignal EditText \"40\"", screen);

        Type(app, "MixedSignal", "25");
        Type(app, "InvertSignal", "7");
        TouchAside(app);
        // Just after a telegram, so that none comes before the first status shows.
        app.WaitFor("Time TextView \"1\"", 10);
        Assert.Null(app.Tap("button1"));
        app.WaitFor("prompt TextView \"ukládání..\"", 1);
        app.WaitFor("prompt TextView \"aktualizace..\"", 10);
        app.WaitFor("prompt TextView \"načtení..\"", 10);

        Assert.Equal(50, unit.Regulator[12]);
        Assert.Equal(12, unit.Regulator[14]);
        Assert.Equal(50, unit.Regulator[15]);
        screen = app.WaitFor("TrueControl TextView \"Regulátor pracuje podle nastavení z mobilu\" text red", 10);
        app.WaitFor("MixedSignal EditText \"25\" text white background red", 10);
    }

    [Fact]
    public void ValuesAreClampedToMinAndMaxAndBackLeavesWithoutWriting()
    {
        using var unit = new Unit(UserCells);
        var app = Open(unit, "User", "[User]");
        Type(app, "MixedSignal", "30");
        // Pressing button4 before sending leaves the send layout, restores the shown 40 and writes
        // nothing, which is why Bridge.Letter[6] stays 0.
        Assert.Null(app.Tap("button4"));
        Assert.True(Phone.Until(() => !app.Show().Contains("SendLayout"), 1));
        Assert.Contains("MixedSignal EditText \"40\"", app.Show());
        Assert.Equal(0, Bridge.Letter[6]);

        Assert.Null(app.Tap("button4"));
        app.WaitFor("SendLayout", 1);
        Type(app, "MixedSignal", "99");
        Type(app, "InvertStandard", "1");
        // The typed 99 is clamped to 45, the limit shown beside the field, and is then written as
        // 90.
        app.WaitFor("MixedSignal EditText \"45\"", 1);
        Assert.Null(app.Tap("button1"));
        Assert.True(Phone.Until(() => unit.Regulator[22] == 8, 15));
        Assert.Equal(90, unit.Regulator[12]);
        Assert.Equal(35, unit.Regulator[15]);
    }

    [Fact]
    public void AfterAWriteAndThreeTelegramsOnAnotherScreenTheUserScreenFollowsTheUnitAndWritesAgain()
    {
        using var unit = new Unit(UserCells);
        var app = Open(unit, "User", "[User]");
        Type(app, "MixedSignal", "25");
        TouchAside(app);
        Assert.Null(app.Tap("button1"));
        Assert.Null(app.Tap("Info"));
        app.WaitFor("[Main]", 1);
        Assert.True(Phone.Until(() => unit.Regulator[22] == 8, 15));
        // The test waits for the write to finish and then changes cell 15 on the unit side, to
        // check that the User screen later shows the unit's own value.
        Assert.True(Phone.Until(() => unit.Replies[^1][6] == 0, 15));
        unit.Regulator[15] = 40;
        int replies = unit.Replies.Length;
        Assert.True(Phone.Until(() => unit.Replies.Length >= replies + 3, 30));

        Assert.Null(app.Tap("User"));
        app.WaitFor("InvertStandard EditText \"40\"", 15);
        Assert.Contains("prompt TextView \" \"", app.Show());
        Assert.Null(app.Tap("button4"));
        app.WaitFor("SendLayout", 1);
        Type(app, "MixedStandard", "60");
        TouchAside(app);
        Assert.Null(app.Tap("button1"));
        Assert.True(Phone.Until(() => unit.Regulator[13] == 60, 15));
    }

    [Fact]
    public void TheServiceScreenWritesTheTypedValueAndIgnoresASecondSendWhilePending()
    {
        using var unit = new Unit(ServiceCells);
        var app = Open(unit, "Serv", "[Serv]");
        // The field shows 15 while cell 18 holds 5, and the typed 30 is expected to arrive as 20.
        Assert.Contains("Text1 TextView \"Posun křivky\"\n  ArticleNumber1 EditText \"15\" text white background blue", app.Show());

        Type(app, "ArticleNumber1", "30");
        Type(app, "Month", "x");
        TouchAside(app);
        app.WaitFor("Month EditText \"7\"", 1);
        app.WaitFor("Time TextView \"1\"", 10);
        Assert.Null(app.Tap("button1"));
        app.WaitFor("prompt TextView \"ukládání..\"", 1);
        // The second edit and send happen while the first send is still pending, so cell 19 must
        // stay 12 and the field must show 12 again.
        Assert.Null(app.Tap("button4"));
        app.WaitFor("SendLayout", 1);
        Type(app, "ArticleNumber2", "20");
        Assert.Null(app.Tap("button1"));
        Assert.Null(app.Tap("button4"));

        app.WaitFor("prompt TextView \"aktualizace..\"", 10);
        app.WaitFor("prompt TextView \"získání..\"", 10);
        Assert.Equal(new byte[] { 20, 12, 7, 32 }, new[] { unit.Regulator[18], unit.Regulator[19], unit.Regulator[20], unit.Regulator[22] });
        app.WaitFor("TrueControl TextView \"Regulátor pracuje podle nastavení z mobilu\" text red", 10);
        app.WaitFor("ArticleNumber1 EditText \"30\" text white background red", 1);
        Assert.Contains("ArticleNumber2 EditText \"12\"", app.Show());
    }
}
