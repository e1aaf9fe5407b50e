/*
 * Hosts a WinForms control that draws lists of coloured dots, one pixel each, mapped onto a
 * sphere, cone, disc or flat square, and lets the user spin the view by dragging. InitializeViewer
 * must come before AddDistribution, because it replaces distributionList with an empty list; it
 * also allocates an unmanaged SoftwareRender sized to the client area. Paint, Resize and mouse
 * drags all lead to RedrawAll. RedrawAll builds the camera turn from cameraRY and cameraRX,
 * applies each data's own turn and then the camera's, and presents the buffer to the window
 * handle. Every event handler here that draws or moves the camera does nothing while render is
 * null, and DeinitializeViewer frees the buffer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MiveBex_Framework.Math;
using MiveBex_Framework.Graphics;

namespace DistributionViewer
{
    // CONSTANTS

    public enum SURFACE_TYPE
    {
        /// <summary>
        /// Values start at 1, so a surfaceType of 0 matches no case in RedrawAll and those dots are
        /// skipped.
        /// </summary>
        SPHERE = 1,
        CONE,
        CIRCLE,
        PATTERN
    }

    public enum CREATION_TYPE
    {
        AROUND_CENTER = 1,
        HORIZONTAL,
        VERTICAL,
        DEPTH
    }

    public partial class DistributionViewerControl : UserControl
    {
        private System.ComponentModel.Container components;

        /// <summary>
        /// Unmanaged memory from InitializeRender, released in DeinitializeRender; null means not
        /// initialized.
        /// </summary>
        unsafe private SoftwareRender* render = null;
        private ArrayList distributionList = new ArrayList();

        /// <summary>
        /// Camera angles in degrees, grown by one per pixel of mouse drag: cameraRY from horizontal
        /// moves, cameraRX from vertical ones.
        /// </summary>
        private float cameraRX = 0.0f;
        private float cameraRY = 0.0f;

        private bool firstInitialization = true;

        /// <summary>
        /// 1 while a drag is in progress, -1 otherwise; only MouseMove reads it.
        /// </summary>
        private int toolActive = -1;
        private int oldX;
        private int oldY;


        // CONTROL CONSTRUCTOR
        unsafe public DistributionViewerControl()
        {
            InitializeComponent();

            render = null;

            distributionList = new ArrayList();

            firstInitialization = true;

            toolActive = -1;

            cameraRY = 0.0f;
            cameraRX = 0.0f;

        }

        public void AddDistribution(DistributionData data)
        {
            distributionList.Add(data);
        }

        public void ClearDistributions()
        {
            distributionList.Clear();
        }

        /// <summary>
        /// Zeroes both angles without redrawing, so the new view appears at the next paint, resize
        /// or drag.
        /// </summary>
        unsafe public void ResetCamera()
        {
            if (render != null)
            {
                cameraRY = 0.0f;
                cameraRX = 0.0f;
            }
        }

        // initialization void
        public void InitializeViewer()
        {
            InitializeRender();

            // Any data added before this call is dropped here.
            distributionList = new ArrayList();
            toolActive = -1;

            cameraRY = 0.0f;
            cameraRX = 0.0f;
        }

        public void DeinitializeViewer()
        {
            DeinitializeRender();
        }

        unsafe void InitializeRender()
        {
            // Frees any earlier buffer first, so calling InitializeViewer twice keeps only one
            // allocation.
            DeinitializeRender();

            // AllocHGlobal does not zero memory, so the struct is assigned a fresh value before
            // SetSize uses it.
            render = (SoftwareRender*)Marshal.AllocHGlobal(sizeof(SoftwareRender));
            *render = new SoftwareRender();
            render->SetSize(ClientSize.Width, ClientSize.Height);
        }

        unsafe void DeinitializeRender()
        {
            if (render != null)
            {
                // Free runs before FreeHGlobal because the struct can't be used once its memory is
                // released; nulling render makes the handlers stop drawing.
                render->Free();
                Marshal.FreeHGlobal((IntPtr)render);
                render = null;
            }
        }

        /// <summary>
        /// Draws every dot, one pixel each, on its data's surface at unit size, turned by the
        /// data's alpha and beta and then by the camera, and shows the buffer on the control.
        /// </summary>
        unsafe void RedrawAll()
        {
            // turns[0] is the data's own turn, turns[1] the camera's.
            Matrix4* turns = stackalloc Matrix4[2];
            CreateMatrixByAlphaGamma(&turns[1], cameraRY, cameraRX);

            // Integer division: a client width of 321 gives centerX 160.
            double centerX = ClientSize.Width / 2;
            double centerY = ClientSize.Height / 2;
            // The shapes reach about 1 from the origin, so they span two thirds of the shorter
            // side; a 320 by 312 client gives scale 104.
            double scale = System.Math.Min(ClientSize.Width, ClientSize.Height) / 3.0;

            render->Clear(BackColor.ToArgb());
            foreach (DistributionData data in distributionList)
            {
                CreateMatrixByAlphaBeta(&turns[0], (float)data.alpha, (float)data.beta);
                foreach (DistributionDot dot in data.dotList)
                {
                    // u and v are the dot's position as fractions of width and height; a covers a
                    // full turn, b runs from -90 to +90 degrees. For example, x 25 with width 100
                    // gives u 0.25 and a = pi/2.
                    double u = dot.x / data.width;
                    double v = dot.y / data.height;
                    double a = u * 2.0 * System.Math.PI;
                    double b = (v - 0.5) * System.Math.PI;
                    double[] point;
                    switch ((SURFACE_TYPE)data.surfaceType)
                    {
                        case SURFACE_TYPE.SPHERE:
                            // b acts as latitude and a as longitude: v 0.5 lands on the equator,
                            // while v 0 and v 1 land on the poles at y -1 and +1.
                            point = new double[] { System.Math.Cos(b) * System.Math.Cos(a), System.Math.Sin(b), System.Math.Cos(b) * System.Math.Sin(a) };
                            break;
                        case SURFACE_TYPE.CONE:
                            // The radius shrinks from 1 at v 0 to 0 at v 1 while the height runs
                            // from -0.5 to +0.5, so v 1 is the tip.
                            point = new double[] { (1.0 - v) * System.Math.Cos(a), v - 0.5, (1.0 - v) * System.Math.Sin(a) };
                            break;
                        case SURFACE_TYPE.CIRCLE:
                            // v is the radius: v 0 is the centre and v 1 the rim, in the z = 0
                            // plane.
                            point = new double[] { v * System.Math.Cos(a), v * System.Math.Sin(a), 0.0 };
                            break;
                        case SURFACE_TYPE.PATTERN:
                            point = new double[] { u - 0.5, v - 0.5, 0.0 };
                            break;
                        default:
                            // The continue applies to the dot loop, so a dot of unknown surface
                            // type is skipped and the next dot is drawn.
                            continue;
                    }

                    // Applies the data's turn first and the camera's second. Matrices are stored
                    // column by column, so row r of the product reads m[r], m[4+r] and m[8+r], and
                    // the fourth column is ignored. x, y and z are copied first because point is
                    // overwritten row by row.
                    for (int k = 0; k < 2; k++)
                    {
                        float* m = turns[k].matrix;
                        double x = point[0], y = point[1], z = point[2];
                        for (int row = 0; row < 3; row++)
                            point[row] = m[row] * x + m[4 + row] * y + m[8 + row] * z;
                    }

                    // Screen y grows downward, so y is subtracted to put positive y at the top.
                    render->SetPixel((int)System.Math.Round(centerX + scale * point[0]),
                        (int)System.Math.Round(centerY - scale * point[1]), dot.color);
                }
            }
            render->Present(Handle);
        }

        /// <summary>
        /// Builds a turn about the z axis by beta, followed by one about the y axis by alpha, in
        /// the column order RedrawAll reads. For example, alpha 90 and beta 0 send the point
        /// (1,0,0) to (0,0,-1).
        /// </summary>
        unsafe void CreateMatrixByAlphaBeta(Matrix4* matrix, float alpha, float beta)
        {
            float cosBeta, sinBeta, cosAlpha, sinAlpha;

            // Inputs are degrees and are converted to radians here.
            float unitAlpha = (float)((alpha * 3.1415927410125732) / 180.0);
            float unitBeta = (float)((beta * 3.1415927410125732) / 180.0);

            cosAlpha = (float)System.Math.Cos(unitAlpha);
            sinAlpha = (float)System.Math.Sin(unitAlpha);

            cosBeta = (float)System.Math.Cos(unitBeta);
            sinBeta = (float)System.Math.Sin(unitBeta);

            // column 0
            matrix->matrix[0] = cosBeta * cosAlpha;
            matrix->matrix[1] = -sinBeta;
            matrix->matrix[2] = -sinAlpha * cosBeta;
            matrix->matrix[3] = 0.0f;

            // column 1
            matrix->matrix[4] = sinBeta * cosAlpha;
            matrix->matrix[5] = cosBeta;
            matrix->matrix[6] = -sinAlpha * sinBeta;
            matrix->matrix[7] = 0.0f;

            // column 2
            matrix->matrix[8] = sinAlpha;
            matrix->matrix[9] = 0.0f;
            matrix->matrix[10] = cosAlpha;
            matrix->matrix[11] = 0.0f;

            // column 3
            matrix->matrix[12] = 0.0f;
            matrix->matrix[13] = 0.0f;
            matrix->matrix[14] = 0.0f;
            matrix->matrix[15] = 1.0f;
        }

        /// <summary>
        /// Uses the same two turns as CreateMatrixByAlphaBeta in the opposite order: first about
        /// the y axis by alpha, then about the z axis by beta.
        /// </summary>
        unsafe void CreateMatrixByBetaAlpha(Matrix4* matrix, float alpha, float beta)
        {
            float cosBeta, sinBeta, cosAlpha, sinAlpha;

            float unitAlpha = (float)((alpha * 3.1415927410125732) / 180.0);
            float unitBeta = (float)((beta * 3.1415927410125732) / 180.0);

            cosAlpha = (float)System.Math.Cos(unitAlpha);
            sinAlpha = (float)System.Math.Sin(unitAlpha);

            cosBeta = (float)System.Math.Cos(unitBeta);
            sinBeta = (float)System.Math.Sin(unitBeta);

            // column 0
            matrix->matrix[0] = cosBeta * cosAlpha;
            matrix->matrix[1] = -cosAlpha * sinBeta;
            matrix->matrix[2] = -sinAlpha;
            matrix->matrix[3] = 0.0f;

            // column 1
            matrix->matrix[4] = sinBeta;
            matrix->matrix[5] = cosBeta;
            matrix->matrix[6] = 0.0f;
            matrix->matrix[7] = 0.0f;

            // column 2
            matrix->matrix[8] = cosBeta * sinAlpha;
            matrix->matrix[9] = -sinAlpha * sinBeta;
            matrix->matrix[10] = cosAlpha;
            matrix->matrix[11] = 0.0f;

            // column 3
            matrix->matrix[12] = 0.0f;
            matrix->matrix[13] = 0.0f;
            matrix->matrix[14] = 0.0f;
            matrix->matrix[15] = 1.0f;
        }

        /// <summary>
        /// Turns about the x axis by gamma, then about the y axis by alpha. RedrawAll passes
        /// cameraRY as alpha and cameraRX as gamma, so horizontal drags spin the view about y and
        /// vertical drags about x.
        /// </summary>
        unsafe void CreateMatrixByAlphaGamma(Matrix4* matrix, float alpha, float gamma)
        {
            float cosGamma, sinGamma, cosAlpha, sinAlpha;

            float unitAlpha = (float)((alpha * 3.1415927410125732) / 180.0);
            float unitGamma = (float)((gamma * 3.1415927410125732) / 180.0);

            cosAlpha = (float)System.Math.Cos(unitAlpha);
            sinAlpha = (float)System.Math.Sin(unitAlpha);

            cosGamma = (float)System.Math.Cos(unitGamma);
            sinGamma = (float)System.Math.Sin(unitGamma);

            // column 0
            matrix->matrix[0] = cosAlpha;
            matrix->matrix[1] = 0.0f;
            matrix->matrix[2] = -sinAlpha;
            matrix->matrix[3] = 0.0f;

            // column 1
            matrix->matrix[4] = sinGamma * sinAlpha;
            matrix->matrix[5] = cosGamma;
            matrix->matrix[6] = sinGamma * cosAlpha;
            matrix->matrix[7] = 0.0f;

            // column 2
            matrix->matrix[8] = cosGamma * sinAlpha;
            matrix->matrix[9] = -sinGamma;
            matrix->matrix[10] = cosGamma * cosAlpha;
            matrix->matrix[11] = 0.0f;

            // column 3
            matrix->matrix[12] = 0.0f;
            matrix->matrix[13] = 0.0f;
            matrix->matrix[14] = 0.0f;
            matrix->matrix[15] = 1.0f;
        }


        ///<summary>Initialize component</summary> 
        private void InitializeComponent()
        {
            this.AllowDrop = true;
            this.Name = "DistributionViewerControl";
            this.Size = new System.Drawing.Size(320, 312);
            this.Resize += new System.EventHandler(this.DistributionViewerControl_Resize);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DistributionViewerControl_MouseUp);
            this.Load += new System.EventHandler(this.DistributionViewerControl_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.DistributionViewerControl_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DistributionViewerControl_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DistributionViewerControl_MouseDown);

        }

        private void DistributionViewerControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            unsafe
            {
                if (render != null)
                {
                    RedrawAll();

                }
            }
        }

        private void DistributionViewerControl_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// The buffer is resized before redrawing so that it matches the centre and scale RedrawAll
        /// derives from the new client size.
        /// </summary>
        private void DistributionViewerControl_Resize(object sender, System.EventArgs e)
        {
            unsafe
            {
                if (render != null)
                {
                    render->SetSize(ClientSize.Width, ClientSize.Height);
                    RedrawAll();
                }
            }
        }

        /// <summary>
        /// Any mouse button starts a drag, and the press position is the reference for the first
        /// move.
        /// </summary>
        private void DistributionViewerControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            unsafe
            {
                if (render != null)
                {
                    toolActive = 1;
                    oldX = e.X;
                    oldY = e.Y;
                }
            }
        }

        private void DistributionViewerControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            unsafe
            {
                if (render != null)
                {
                    if (toolActive == 1)
                    {
                        // Each event adds the movement since the last event, e.g. 10 pixels right
                        // and 5 down add 10 to cameraRY and 5 to cameraRX.
                        cameraRY = (e.X - oldX) + cameraRY;
                        cameraRX = (e.Y - oldY) + cameraRX;
                        RedrawAll();

                        // Moving the reference after each step keeps the deltas per event rather
                        // than from the press.
                        oldX = e.X;
                        oldY = e.Y;
                    }
                }
            }
        }

        private void DistributionViewerControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            unsafe
            {
                if (render != null)
                {
                    toolActive = -1;
                }
            }
        }
    }


    public class DistributionDot
    {
        /// <summary>
        /// Position in the owning data's width and height units; RedrawAll divides by them.
        /// </summary>
        public double x;
        public double y;
        /// <summary>
        /// Handed to SetPixel unchanged.
        /// </summary>
        public int color;
        public DistributionDot()
        {
        }
    }

    public class DistributionData
    {
        /// <summary>
        /// Cast to SURFACE_TYPE in RedrawAll.
        /// </summary>
        public int surfaceType;
        public int creationType;
        /// <summary>
        /// Degrees for the data's own turn, used as the z-axis (beta) and y-axis (alpha) angles in
        /// CreateMatrixByAlphaBeta.
        /// </summary>
        public double alpha;
        public double beta;
        public double width;
        public double height;
        public int layerColor;
        public int layerStep;
        /// <summary>
        /// The constructor does not create this list; it must hold DistributionDot items before the
        /// data is drawn, or RedrawAll throws.
        /// </summary>
        public ArrayList dotList;
        public DistributionData()
        {
        }

    }


}
