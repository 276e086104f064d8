// Stand-in for OxyPlot.WindowsForms.PlotView (the OxyPlot.WindowsForms package is not served
// here): a WinForms control that shows its PlotModel, drawn by the served OxyPlot.SkiaSharp
// render context into the control's bitmap. It has no mouse or keyboard interaction.
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using OxyPlot.SkiaSharp;
using SkiaSharp;

namespace OxyPlot.WindowsForms
{
    public class PlotView : Control, IPlotView
    {
        private PlotModel model;
        private bool updateDataFlag = true;
        private readonly PlotController controller = new PlotController();

        public PlotView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        /// <summary>The model shown; it is attached to this view, so its InvalidatePlot redraws here.</summary>
        public PlotModel Model
        {
            get => model;
            set
            {
                if (model == value)
                    return;
                if (model != null)
                    ((IPlotModel)model).AttachPlotView(null);
                model = value;
                if (model != null)
                    ((IPlotModel)model).AttachPlotView(this);
                InvalidatePlot(true);
            }
        }

        public PlotModel ActualModel => model;

        Model IView.ActualModel => model;

        public IPlotController ActualController => controller;

        IController IView.ActualController => controller;

        public OxyRect ClientArea => new OxyRect(0, 0, ClientSize.Width, ClientSize.Height);

        /// <summary>Redraws the plot; with updateData the series read their sources again.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            updateDataFlag |= updateData;
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                if (IsHandleCreated)
                    BeginInvoke(new Action(Invalidate));
            }
            else
            {
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int width = ClientSize.Width, height = ClientSize.Height;
            if (width <= 0 || height <= 0)
                return;
            var background = model?.Background.IsVisible() == true ? model.Background : OxyColors.White;
            if (model == null)
            {
                e.Graphics.Clear(Color.FromArgb(background.A, background.R, background.G, background.B));
                return;
            }

            using var bitmap = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            try
            {
                var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
                using var surface = SKSurface.Create(info, data.Scan0, data.Stride);
                surface.Canvas.Clear(new SKColor(background.R, background.G, background.B, background.A));
                using var context = new SkiaRenderContext { SkCanvas = surface.Canvas, RenderTarget = RenderTarget.Screen };
                lock (model.SyncRoot)
                {
                    ((IPlotModel)model).Update(updateDataFlag);
                    updateDataFlag = false;
                    ((IPlotModel)model).Render(context, new OxyRect(0, 0, width, height));
                }
                surface.Canvas.Flush();
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            e.Graphics.DrawImageUnscaled(bitmap, 0, 0);
        }

        protected override void Dispose(bool disposing)
        {
            // Frees the model for another view.
            if (disposing && model != null)
                ((IPlotModel)model).AttachPlotView(null);
            base.Dispose(disposing);
        }

        public void SetCursorType(CursorType cursorType)
        {
            Cursor = cursorType switch
            {
                CursorType.Pan => Cursors.Hand,
                CursorType.ZoomRectangle => Cursors.SizeNWSE,
                CursorType.ZoomHorizontal => Cursors.SizeWE,
                CursorType.ZoomVertical => Cursors.SizeNS,
                _ => Cursors.Arrow,
            };
        }

        public void SetClipboardText(string text) => Clipboard.SetText(text);

        // This stand-in wires no controller to mouse input, so no tracker or zoom rectangle is
        // ever asked for.
        public void ShowTracker(TrackerHitResult trackerHitResult) { }

        public void HideTracker() { }

        public void ShowZoomRectangle(OxyRect rectangle) { }

        public void HideZoomRectangle() { }
    }
}
