/*
 * Starts the app through Phone with no device in range, with Bluetooth off, or with location
 * refused, and checks which screen text and dialogs appear.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void WithNoDeviceInRangeTenDiscoveriesEndInTheNotFoundDialog()
    {
        var app = Phone.Start();
        string screen = app.WaitFor("Vyhledávám", 5);
        Assert.Contains("Start aplikace", screen);
        Assert.DoesNotContain("dialog", screen);

        app.WaitFor("dialog \"Aplikace nemůže najít zařízení", 20);
        // The control has run exactly ten discoveries by the time the not-found dialog shows.
        Assert.Equal(10, app.control.discovering);
    }

    [Fact]
    public void WithBluetoothOffTheAppAsksToSwitchItOn()
    {
        var app = Phone.Start(bluetooth: false);
        app.WaitFor("dialog \"Aplikace vyžaduje zapnutí bluetooth.\"", 5);
    }

    [Fact]
    public void WithLocationRefusedTheAppAsksForItAndBuildsNothing()
    {
        var app = Phone.Start(location: false);
        Assert.Contains("dialog \"Aplikace vyžaduje právo na používání lokace.\"", app.Show());
        // The condition is never true, so this only waits half a unit, giving the app time to
        // build a control.
        Phone.Until(() => false, 0.5);
        Assert.Null(app.control);
        Assert.DoesNotContain("Vyhledávám", app.Show());
        // The test fails if a touch at (5, 5) on this screen throws.
        app.OnTouchEvent(new Android.Views.MotionEvent(new[] { 5f }, new[] { 5f }, 0));
    }
}
