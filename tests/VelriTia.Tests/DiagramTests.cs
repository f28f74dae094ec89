/*
 * Drives the diagram screen of the whole app, connected to a Unit. The first test taps the Image
 * tab, switches diagrams with button2, zooms with two fingers, pans with one, and watches the
 * state text follow state byte 28. The second test puts each vote value into both the unit and
 * Bridge.Msg and sets control.time back to 0, as a telegram does, so the votes text changes
 * without waiting for the unit's next telegram.
 */
using Android.Views;
using VelriTia;
using Xunit;

public class DiagramTests
{
    /// <summary>
    /// Takes 2 or 4 coordinates: for 400,300,600,300 the x array is {400,600} and the y array
    /// {300,300}; for 300,300 the length is 1, so only {xy[0]} and {xy[1]} are kept and the event
    /// has one finger. History 0 starts a touch and 1 moves it.
    /// </summary>
    static void Touch(MainActivity app, int history, params float[] xy) =>
        app.OnTouchEvent(new MotionEvent(new[] { xy[0], xy[xy.Length - 2] }[..(xy.Length / 2)], new[] { xy[1], xy[xy.Length - 1] }[..(xy.Length / 2)], history));

    [Fact]
    public void TheDiagramScreenShowsTheStateSwitchesTheDiagramAndZoomsAndPans()
    {
        using var unit = new Unit((28, 1), (29, 5));
        var app = Phone.Connect(unit);
        Assert.Null(app.Tap("Image"));
        string screen = app.WaitFor("[image]", 1);
        Assert.Contains("imageView1 ImageView Elektrické 1000x600 shows 0,0-1000,600\n  state TextView \"1\"\n  votes TextView \"1010\"\n"
            + "  WhatState TextView \"Zimní provoz: kotel topí do topného okruhu a podle potřeby ohřívá teplou vodu.\"\n"
            + "  button2 Button \"->Elektrické schéma zapojení\" text blue", screen);

        Assert.Null(app.Tap("button2"));
        Assert.Contains("imageView1 ImageView Funkční 1000x600 shows 0,0-1000,600", app.Show());
        Assert.Contains("button2 Button \"->Funkční schéma zapojení\" text #FF00AA00", app.Show());
        Assert.Null(app.Tap("button2"));
        Assert.Contains("button2 Button \"->Elektrické schéma zapojení\" text blue", app.Show());

        // Widening the fingers by 40 px on each side shows 900x540 of the 1000x600 image, still
        // centred on its midpoint 500,300.
        Touch(app, 0, 400, 300, 600, 300);
        Touch(app, 1, 360, 300, 640, 300);
        Assert.Contains("imageView1 ImageView Elektrické 1000x600 shows 50,30-950,570", app.Show());
        // Dragging 250 px to the right moves the shown part left by 50 px, and it stops at the
        // image's left edge x 0.
        Touch(app, 0, 300, 300);
        Touch(app, 1, 550, 300);
        Assert.Contains("imageView1 ImageView Elektrické 1000x600 shows 0,30-900,570", app.Show());
        // A 250 px drag would be a long enough swipe, but the zoomed diagram could pan, so the
        // screen stays on [image].
        Phone.Until(() => false, 0.2);
        Assert.StartsWith("[image]", app.Show());

        // The 15 s wait leaves room for the unit's next telegram, which comes at least 4 s after
        // the last exchange.
        unit.Regulator[28] = 2;
        app.WaitFor("state TextView \"2\"\n  votes TextView \"1010\"\n  WhatState TextView \"Letní provoz", 15);
    }

    [Fact]
    public void TheVotesAreShownAsFourBinaryDigitsBitZeroFirst()
    {
        using var unit = new Unit((28, 1), (29, 5));
        var app = Phone.Connect(unit);
        Assert.Null(app.Tap("Image"));
        app.WaitFor("votes TextView \"1010\"", 1);
        // Bit 0 is written first, so 1 shows as "1000" and 6 (bits 1 and 2) as "0110". The
        // starting 5 shows as "1010".
        foreach ((byte votes, string text) in new[] { ((byte)0, "0000"), ((byte)1, "1000"), ((byte)6, "0110"), ((byte)15, "1111") })
        {
            // What a telegram does: new state bytes, and the time since the last one back to 0.
            Phone.Until(() => false, 0.1);
            // Waits until time has counted up to 3 again, so that setting it to 0 below is a real
            // change.
            Assert.True(Phone.Until(() => app.control.time >= 3, 1));
            unit.Regulator[29] = votes;
            Bridge.Msg[29] = votes;
            app.control.time = 0;
            app.WaitFor("votes TextView \"" + text + "\"", 1);
        }
    }
}
