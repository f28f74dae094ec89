/*
 * Calls Gesturing directly, without the UI thread or a unit, and checks each gesture by the shown
 * rectangle of the 1000x600 image. The gestures are two-finger zooms through Zooming, one-finger
 * pans through ImgMoving, double taps through DoubleClick, and screen swipes through MoveLayout.
 * The helpers reset the fields a gesture keeps between calls, and the tick counts
 * Bridge.DoubleClick and Bridge.Delay, so each case starts afresh. xUnit builds a new instance for
 * each test, so gest and view start new in every test.
 */
using System.Linq;
using Android.Views;
using Android.Widget;
using VelriTia;
using Xunit;

public class GestureTests
{
    readonly MainActivity screen = new MainActivity();
    readonly Gesturing gest;
    ImageView view;

    public GestureTests()
    {
        view = new ImageView(screen);
        view.SetImageResource(Resource.Drawable.Elektrické);
        // The resources must be set before Basics, and Basics leaves rect at the whole image,
        // 0,0-1000,600.
        gest = new Gesturing { resourc = screen.Resources };
        gest.Basics(Resource.Drawable.Elektrické);
    }

    string Shown => gest.rect.ToString();

    void Fingers(float x1, float y1, float x2, float y2) => gest.Zooming(new[] { x1, y1 }, new[] { x2, y2 }, 2, ref view);

    void Spread(int steps)
    {
        Fingers(400, 300, 600, 300);
        // Each step moves each finger 20 px outward, so Spread(10) ends with the fingers at 200
        // and 800.
        for (int i = 1; i <= steps; i++) Fingers(400 - 20 * i, 300, 600 + 20 * i, 300);
    }

    [Fact]
    public void ASpreadZoomsInAroundItsMidpointNeverPast2xAndAPinchZoomsOutToTheWholeImage()
    {
        // Bringing the fingers 5 px closer cannot zoom out past the whole image, so the rect is
        // unchanged.
        Fingers(400, 300, 600, 300);
        Fingers(405, 300, 595, 300);
        Assert.Equal("0,0-1000,600", Shown);
        // At 240 px apart against 200 at the start, the rect is 950x570 around the midpoint
        // 500,300.
        Fingers(380, 300, 620, 300);
        Assert.Equal("25,15-975,585", Shown);
        // Further spreading stops at 2x, which is 500x300 around the centre.
        for (int i = 2; i <= 15; i++) Fingers(400 - 20 * i, 300, 600 + 20 * i, 300);
        Assert.Equal("250,150-750,450", Shown);
        for (int i = 14; i >= 0; i--) Fingers(400 - 20 * i, 300, 600 + 20 * i, 300);
        Assert.Equal("0,0-1000,600", Shown);

        // One finger at 0,0 ends the two-finger gesture, so the next pair of points starts a new
        // spread.
        gest.Zooming(new[] { 0f, 0f }, new[] { 0f, 0f }, 1, ref view);
        // A spread around 100,100 near the corner would put the 950x570 rect at negative x and y,
        // so it is held at 0,0.
        Fingers(50, 100, 150, 100);
        Fingers(30, 100, 170, 100);
        Assert.Equal("0,0-950,570", Shown);

        gest.Zooming(new[] { 0f, 0f }, new[] { 0f, 0f }, 1, ref view);
        // The midpoint 1200,300 lies right of the image, and the rect is left as the earlier case
        // left it.
        Fingers(1100, 300, 1300, 300);
        Fingers(1000, 300, 1400, 300);
        Assert.Equal("0,0-950,570", Shown);
    }

    [Fact]
    public void ADragPansTheZoomedImageAgainstTheFingerAndStopsAtItsEdges()
    {
        Spread(10);
        Assert.Equal("250,150-750,450", Shown);
        // The finger moves by -100,-50, so the rect moves by +100,+50: from 250,150 to 350,200.
        gest.ImgMoving(ref view, 1, 500, 300);
        gest.ImgMoving(ref view, 1, 400, 250);
        Assert.Equal("350,200-850,500", Shown);
        // These drags go past the image's edges, and the rect is held against the bottom-right
        // corner, then the top-left one.
        gest.ImgMoving(ref view, 1, 0, 0);
        Assert.Equal("500,300-1000,600", Shown);
        gest.ImgMoving(ref view, 1, 900, 700);
        Assert.Equal("0,0-500,300", Shown);

        // With no earlier point, a drag that starts at x 1100, beyond the image width, leaves the
        // rect as it is.
        gest.xPrev = -1;
        gest.ImgMoving(ref view, 1, 1100, 300);
        gest.ImgMoving(ref view, 1, 900, 300);
        Assert.Equal("0,0-500,300", Shown);
    }

    /// <summary>A tap after the given ticks since the last one, and with the given ticks since a zoom.</summary>
    void Tap(int x, int y, byte sinceTap = 10, byte sinceZoom = 5)
    {
        Bridge.DoubleClick = sinceTap;
        Bridge.Delay = sinceZoom;
        gest.DoubleClick(ref view, x, y, 0);
    }

    [Fact]
    public void ADoubleTapZooms2xAtTheTapAndAnotherShowsTheWholeImage()
    {
        // Four ticks after a zoom is too soon: the tap is ignored and DrevX stays -1, while the
        // default of 5 is enough.
        Tap(200, 100, sinceZoom: 4);
        Assert.Equal(-1, gest.DrevX);

        Tap(200, 100);
        Tap(205, 103, 2);
        Tap(200, 100, 3);
        Tap(260, 100, 3);
        Assert.Equal("0,0-1000,600", Shown);
        // This tap zooms 2x around 205,103. The centred 500x300 rect would start at -45,-47, so it
        // is held at 0,0.
        Tap(205, 103, 3);
        Assert.Equal("0,0-500,300", Shown);

        // After DrevX is cleared, a double tap on the zoomed image shows the whole image again.
        gest.DrevX = -1;
        Tap(600, 300, sinceZoom: 4);
        Tap(600, 300);
        Tap(602, 300, 3);
        Assert.Equal("0,0-1000,600", Shown);
    }

    /// <summary>A swipe from one x to another, as a new touch and its moves.</summary>
    byte Swipe(byte layout, int from, int to, int fingers = 1)
    {
        // Clears the per-touch fields, as a new touch would. The move to the same x is repeated,
        // so the test can check that one touch changes the screen only once.
        gest.prevX = -1;
        gest.once = false;
        gest.MvTest = false;
        gest.MoveLayout(view, from, 300, fingers, ref layout);
        gest.MoveLayout(view, to, 300, fingers, ref layout);
        gest.MoveLayout(view, to, 300, fingers, ref layout);
        return layout;
    }

    [Fact]
    public void SwipesOfOver200PixelsGoToTheNeighbouringScreenOncePerTouchUnlessTheDiagramCanPan()
    {
        // Moving 201 px to the left takes 3, 12 and 48 to 8, 32 and 128. Moving 201 px to the
        // right takes 192, 48 and 12 to 32, 8 and 2.
        Assert.Equal(new byte[] { 8, 32, 128 }, new byte[] { 3, 12, 48 }.Select(l => Swipe(l, 600, 399)));
        Assert.Equal(new byte[] { 32, 8, 2 }, new byte[] { 192, 48, 12 }.Select(l => Swipe(l, 300, 501)));
        // Nothing changes in these cases: a rightward swipe from 3, a leftward swipe from 192, a
        // move of exactly 200 px, or a swipe with two fingers.
        Assert.Equal(new byte[] { 3, 192, 48, 48 }, new[] { Swipe(3, 300, 501), Swipe(192, 600, 399), Swipe(48, 600, 400), Swipe(48, 600, 300, 2) });

        // Once the image is zoomed, the same swipes pan it and the layout stays 192.
        Spread(3);
        Assert.Equal(new byte[] { 192, 192 }, new[] { Swipe(192, 300, 600), Swipe(192, 600, 300) });
    }
}
