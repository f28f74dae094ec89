/*
 * Checks the Bluetooth link against a Unit: the connection screens, the replies the app sends to
 * the unit's telegrams, that each telegram gets its reply, and what the app shows when the unit
 * disappears.
 */
using System;
using System.Linq;
using Xunit;

public class LinkTests
{
    [Fact]
    public void TheAppConnectsOpensTheInfoScreenAndRepliesToEachTelegram()
    {
        using var unit = new Unit((28, 1), (29, 5), (12, 80), (20, 7));
        var app = Phone.Start(inRange: unit.Device);
        Assert.Contains("Serial Adaptor připojen \n        Čekám na telegram...", app.WaitFor("Čekám na telegram", 10));
        app.WaitFor("[Main]", 15);
        app.WaitFor("TXT1 TextView \"Venkovní teplota\"", 1);

        // The unit's Writable table maps reply bytes 15 and 19 to state bytes 12 and 20, so they
        // echo 80 and 7. Byte 6 is 0, so no write flag is set.
        byte[] reply = unit.Replies.First();
        Assert.Equal(new byte[] { 238, 85, 0x33, 59, 0x21, 0, 0 }, reply.Take(7));
        Assert.Equal(80, reply[15]);
        Assert.Equal(7, reply[19]);
        Assert.Equal(0, reply.Sum(b => b) % 256);
        Assert.DoesNotContain(unit.Lines, l => l.StartsWith("reply refused"));

        Assert.True(Phone.Until(() => unit.Replies.Length >= 3, 20));
        // Only the first word of each log line is kept. Two telegrams in a row would mean one of
        // them went unanswered.
        string exchanges = string.Join(" ", unit.Lines.Select(l => l.Split(' ')[0]));
        Assert.DoesNotContain("telegram telegram", exchanges);
    }

    [Fact]
    public void NormalExchangesDoNotCountAsFaultsSoTheAppKeepsRunning()
    {
        using var unit = new Unit((28, 1), (29, 5));
        var app = Phone.Connect(unit);
        // Seven replies at the 4 s rhythm take about 28 s. The wait also ends early if
        // Process.Kill was called.
        Assert.True(Phone.Until(() => unit.Replies.Length >= 7 || Phone.Killed, 60));
        Assert.False(Phone.Killed);
        app.WaitFor("Time TextView \"2\"", 5);
    }

    [Fact]
    public void WithoutTelegramsTheConnectionScreenReturnsAndTheFifthFailedConnectShowsTheDialog()
    {
        var unit = new Unit((28, 1), (29, 5));
        var app = Phone.Connect(unit);
        // The unit is disposed here rather than by using, so the app loses it while still running.
        unit.Dispose();

        app.WaitFor("Time TextView \"16\" text white", 30);
        app.WaitFor("Time TextView \"17\" text black", 2);
        // The dialog appears with four single-failure messages already on the screen, so it is the
        // fifth failure that shows it.
        string screen = app.WaitFor("dialog \"Nepodařilo se navázat připojení.\"", 25);
        Assert.StartsWith("[Load]", screen);
        Assert.Equal(4, screen.Split("Nepodařilo se připojit k zařízení.").Length - 1);
    }
}
