/*
 * Tests drive a viewer control hosted on a visible Form and check drawing by copying single pixels
 * back from the screen. Each ViewerTests case gets its own form and viewer from the constructor
 * and tears both down in Dispose. A case starts the viewer, adds one-dot data sets, turns or
 * resizes the view, then reads the pixels where the dots should or should not land.
 * ModuleUninitializerTests adds handlers inside a child AppDomain and checks the order in which
 * they run when that domain unloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CrtImplementationDetails;
using DistributionViewer;
using Xunit;

// A 300x300 viewer: the centre is (150, 150) and one unit is 100 pixels.
public class ViewerTests : IDisposable
{
    class DragViewer : DistributionViewerControl
    {
        public void Drag(int dx, int dy)
        {
            // The drag starts at the centre, so dx and dy are the whole mouse travel; 180 pixels
            // sideways is expected to mirror a dot from (175, 150) to (125, 150).
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 150, 150, 0));
            OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 150 + dx, 150 + dy, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 150 + dx, 150 + dy, 0));
        }
    }

    const int Red = 0xFF0000, Green = 0x00FF00, Blue = 0x0000FF, Yellow = 0xFFFF00;
    /// <summary>
    /// The form sits at the screen origin and is larger than the viewer, so every pixel At reads is
    /// on screen.
    /// </summary>
    readonly Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(700, 700) };
    readonly DragViewer viewer = new DragViewer { Size = new Size(300, 300), BackColor = Color.White };

    public ViewerTests()
    {
        form.Controls.Add(viewer);
        form.Show();
        // Pumping messages lets the form show and paint before any pixel is copied from the
        // screen.
        Application.DoEvents();
    }

    public void Dispose()
    {
        viewer.DeinitializeViewer();
        form.Dispose();
    }

    /// <summary>
    /// Each data set holds one dot at (u, v) with width and height 1, plus an optional alpha and
    /// beta turn.
    /// </summary>
    static DistributionData Dot(SURFACE_TYPE surface, double u, double v, int color, double alpha = 0, double beta = 0)
    {
        return new DistributionData { surfaceType = (int)surface, width = 1, height = 1, alpha = alpha, beta = beta,
            dotList = new ArrayList { new DistributionDot { x = u, y = v, color = color } } };
    }

    int At(int x, int y)
    {
        using (Bitmap pixel = new Bitmap(1, 1))
        {
            using (Graphics graphics = Graphics.FromImage(pixel))
                graphics.CopyFromScreen(viewer.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
            // Masking off alpha makes the result comparable with the 24-bit colour constants and
            // with 0xFFFFFF for background.
            return pixel.GetPixel(0, 0).ToArgb() & 0xFFFFFF;
        }
    }

    // The dot lands at (175, 150).
    void StartWithDotRightOfCentre()
    {
        viewer.InitializeViewer();
        viewer.AddDistribution(Dot(SURFACE_TYPE.PATTERN, 0.75, 0.5, Red));
    }

    int Redrawn(int x, int y)
    {
        // Refresh repaints at once, so the screen already shows the current state when At reads
        // it.
        viewer.Refresh();
        return At(x, y);
    }

    [Fact]
    public void StartAndDraw_DrawsDotsAddedAfterInitializeViewerOnly()
    {
        // The tests expect this dot, added before InitializeViewer, never to be drawn at (125,
        // 150).
        viewer.AddDistribution(Dot(SURFACE_TYPE.PATTERN, 0.25, 0.5, Blue));
        StartWithDotRightOfCentre();

        Assert.Equal(Red, Redrawn(175, 150));
        Assert.Equal(0xFFFFFF, At(125, 150));
    }

    [Fact]
    public void ClearDistributions_LeavesNoDot()
    {
        StartWithDotRightOfCentre();
        Assert.Equal(Red, Redrawn(175, 150));

        viewer.ClearDistributions();
        Assert.Equal(0xFFFFFF, Redrawn(175, 150));
    }

    [Fact]
    public void Drag_TurnsAboutYHorizontallyAndAboutXVertically()
    {
        StartWithDotRightOfCentre();
        viewer.AddDistribution(Dot(SURFACE_TYPE.PATTERN, 0.5, 0.75, Green));

        // No Refresh follows the drag, so the drag itself is expected to redraw; red flips
        // sideways while green keeps its row.
        viewer.Drag(180, 0);
        Assert.Equal(Red, At(125, 150));
        Assert.Equal(Green, At(150, 125));

        // A vertical drag then moves green from y 125 to 175, while red stays at (125, 150).
        viewer.Drag(0, 180);
        Assert.Equal(Red, At(125, 150));
        Assert.Equal(Green, At(150, 175));
    }

    [Fact]
    public void ResetCamera_PutsTheDotBack()
    {
        StartWithDotRightOfCentre();
        viewer.Drag(180, 0);
        Assert.Equal(0xFFFFFF, At(175, 150));

        viewer.ResetCamera();
        Assert.Equal(Red, Redrawn(175, 150));
    }

    [Fact]
    public void Resize_DrawsWhereTheNewSizePutsTheDot()
    {
        StartWithDotRightOfCentre();
        viewer.Size = new Size(600, 600);
        Application.DoEvents();

        // At 600x600 the centre is (300, 300) and one unit is 200 pixels, so the dot lands 50
        // pixels right, at (350, 300).
        Assert.Equal(Red, Redrawn(350, 300));
    }

    [Fact]
    public void DeinitializeViewer_StopsDrawingAndDragging()
    {
        StartWithDotRightOfCentre();
        viewer.DeinitializeViewer();

        viewer.Drag(180, 0);
        Assert.Equal(0xFFFFFF, Redrawn(175, 150));
        Assert.Equal(0xFFFFFF, At(125, 150));
    }

    [Fact]
    public void Surfaces_AndTheDataTurn_PlaceDotsByTheirRules()
    {
        viewer.InitializeViewer();
        viewer.AddDistribution(Dot(SURFACE_TYPE.SPHERE, 0.5, 0.75, Red));
        viewer.AddDistribution(Dot(SURFACE_TYPE.CONE, 0.5, 0.25, Green));
        viewer.AddDistribution(Dot(SURFACE_TYPE.CIRCLE, 0.25, 0.5, Blue));
        viewer.AddDistribution(Dot(SURFACE_TYPE.SPHERE, 0, 0.5, Yellow, 90, 45));
        viewer.Refresh();

        Assert.Equal(Red, At(79, 79));
        Assert.Equal(Green, At(75, 175));
        Assert.Equal(Blue, At(150, 100));
        Assert.Equal(Yellow, At(150, 221));
    }
}

public class ModuleUninitializerTests
{
    /// <summary>
    /// Deriving from MarshalByRefObject makes the child domain call this instance through a proxy,
    /// so its lines are visible to the test.
    /// </summary>
    public class Log : MarshalByRefObject
    {
        public readonly List<string> Lines = new List<string>();
        public void Add(string line) { Lines.Add(line); }
    }

    static void AddHandlers()
    {
        // DoCallBack takes no arguments, so the log is handed over as domain data.
        Log log = (Log)AppDomain.CurrentDomain.GetData("log");
        ModuleUninitializer._ModuleUninitializer.AddHandler(delegate { log.Add("first"); });
        ModuleUninitializer._ModuleUninitializer.AddHandler(delegate { log.Add("last"); });
    }

    [Fact]
    public void Handlers_RunLastAddedFirst_WhenTheDomainUnloads()
    {
        Log log = new Log();
        AppDomain child = AppDomain.CreateDomain("child", null, AppDomain.CurrentDomain.SetupInformation);
        child.SetData("log", log);
        child.DoCallBack(AddHandlers);
        Assert.Empty(log.Lines);

        AppDomain.Unload(child);
        // Unloading runs the handlers in reverse order of adding.
        Assert.Equal(new[] { "last", "first" }, log.Lines);
    }
}
