/*
 * Runs the whole app against a Unit whose state bytes are chosen in advance. It checks the Info
 * screen's texts and colours, the reopening of the Info file, the screen switches by tab buttons
 * and by long swipes, and the texts that change when the unit's state changes.
 */
using Xunit;

public class ScreenTests
{
    [Fact]
    public void TheInfoScreenShowsTheStatesValuesScaledAndItsConditions()
    {
        using var unit = new Unit((28, 1), (29, 5), (4, 250), (5, 90), (6, 120), (7, 40), (8, 150), (10, 0), (11, 30),
            (24, 220), (30, 32));
        var app = Phone.Connect(unit);
        string screen = app.Show();
        Phone.Until(() => false, 0.2);
        // Within a second Bridge.Info is replaced, and the earlier stream can no longer be read.
        var opened = Bridge.Info;
        Assert.True(Phone.Until(() => Bridge.Info != opened, 1));
        Assert.False(opened.CanRead);

        // Byte 4 of 250 shows as 250-256 = -6.
        Assert.Contains("TXT1 TextView \"Venkovní teplota\"\n  X4_F1 TextView \"-6\" text blue\n", screen);
        Assert.Contains("X3_F1 TextView \"Přehřátí\" background red\n", screen);
        Assert.Contains("X4_F2 TextView \"60\"\n", screen);
        Assert.Contains("X3_F2 TextView \"50\"\n", screen);
        Assert.Contains("X4_F3 TextView \"130\"\n", screen);
        Assert.Contains("TXT6 TextView \"Rozdíl kotel - vratná voda\"\n  X3_F3 TextView \"50\"\n", screen);
        Assert.Contains("X4_F4 TextView \"Kotel vypnut\"\n", screen);
        Assert.Contains("X3_F4 TextView \"30\" background #FF00C800\n", screen);
        Assert.Contains("X4_AB TextView \"0\"\n", screen);
        Assert.Contains("X3_AB TextView \"Zapnuto\" text #FF1AB23C\n", screen);
        Assert.DoesNotContain("Čas provozu", screen);
        Assert.Contains("TXT15 TextView \"Teplota vody v zimě\"\n  LANGUAGE TextView \"0\"\n", screen);

        // The new bytes reach the app only with later telegrams, which come at least 4 s apart, so
        // the wait allows 15 s.
        unit.Regulator[6] = 140;
        unit.Regulator[28] = 2;
        screen = app.WaitFor("TXT15 TextView \"Letní provoz\"", 15);
        Assert.Contains("TXT2 TextView \"Teplota teplé vody\"\n  X3_F1 TextView \"140\"", screen);
    }

    [Fact]
    public void TheTabsAndLongSwipesOpenTheScreens()
    {
        using var unit = new Unit((28, 1), (29, 5));
        var app = Phone.Connect(unit);

        Assert.Null(app.Tap("User"));
        app.WaitFor("[User]", 1);
        Assert.Null(app.Tap("Image"));
        app.WaitFor("[image]", 1);
        Assert.Null(app.Tap("Serv"));
        app.WaitFor("[Serv]", 1);
        // Leftward swipes of 300 px go from Serv to Main and then to image, and rightward swipes
        // go back the other way.
        Swipe(app, 600, 300);
        app.WaitFor("[Main]", 1);
        Swipe(app, 600, 300);
        app.WaitFor("[image]", 1);
        Swipe(app, 300, 600);
        app.WaitFor("[Main]", 1);
        Swipe(app, 300, 600);
        app.WaitFor("[Serv]", 1);
        // 190 px is under the 200 px a swipe needs, so Serv stays.
        Swipe(app, 300, 490);
        Phone.Until(() => false, 0.2);
        Assert.StartsWith("[Serv]", app.Show());
        Assert.Null(app.Tap("Info"));
        app.WaitFor("[Main]", 1);
    }

    /// <summary>
    /// Two events for one finger: it goes down at from, then a history-1 move to to.
    /// </summary>
    static void Swipe(VelriTia.MainActivity app, float from, float to)
    {
        app.OnTouchEvent(new Android.Views.MotionEvent(new[] { from }, new[] { 300f }, 0));
        app.OnTouchEvent(new Android.Views.MotionEvent(new[] { to }, new[] { 300f }, 1));
    }
}
