using System;
using System.Collections;
using System.Windows.Forms;
using DistributionViewer;

// A Form that shows two dot sets: a red grid on a sphere and a green circle turned by alpha.
// Drag with the mouse to turn the view.
static class Program
{
    static DistributionData Grid(SURFACE_TYPE surface, int color, double alpha)
    {
        DistributionData data = new DistributionData();
        data.surfaceType = (int)surface;
        data.alpha = alpha;
        data.width = 36;
        data.height = 18;
        data.dotList = new ArrayList();
        for (int x = 0; x < 36; x++)
            for (int y = 0; y <= 18; y++)
                data.dotList.Add(new DistributionDot { x = x, y = y, color = color });
        return data;
    }

    [STAThread]
    static void Main()
    {
        Form form = new Form { Text = "DistributionViewer", ClientSize = new System.Drawing.Size(480, 480) };
        DistributionViewerControl viewer = new DistributionViewerControl { Dock = DockStyle.Fill };
        form.Controls.Add(viewer);
        form.Load += delegate
        {
            viewer.InitializeViewer();
            viewer.AddDistribution(Grid(SURFACE_TYPE.SPHERE, 0xFF0000, 0));
            viewer.AddDistribution(Grid(SURFACE_TYPE.CIRCLE, 0x00FF00, 60));
        };
        form.FormClosed += delegate { viewer.DeinitializeViewer(); };
        Application.Run(form);
    }
}
