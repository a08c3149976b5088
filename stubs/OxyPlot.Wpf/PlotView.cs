// Stand-in for OxyPlot.Wpf.PlotView (the WPF plot control of OxyPlot): it attaches its Model, lets
// OxyPlot.Core update and render the plot (axes, series, legend) and draws what it is told with WPF's
// DrawingContext. No mouse interaction, tracker or zoom. The XAML namespace http://oxyplot.org/wpf maps to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : FrameworkElement, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, ModelChanged));

        // Kept apart from the dependency property: models invalidate the plot from other threads.
        private PlotModel mModel;

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public PlotModel ActualModel
        {
            get { return mModel; }
        }

        Model IView.ActualModel
        {
            get { return mModel; }
        }

        public IController ActualController
        {
            get { return null; }
        }

        public OxyRect ClientArea
        {
            get { return new OxyRect(0, 0, ActualWidth, ActualHeight); }
        }

        private static void ModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            if (view.mModel != null)
                ((IPlotModel)view.mModel).AttachPlotView(null);
            view.mModel = (PlotModel)e.NewValue;
            if (view.mModel != null)
                ((IPlotModel)view.mModel).AttachPlotView(view);
            view.InvalidatePlot(true);
        }

        public void InvalidatePlot(bool updateData = true)
        {
            PlotModel model = mModel;
            if (model == null)
                return;
            lock (model.SyncRoot)
                ((IPlotModel)model).Update(updateData);
            Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext dc)
        {
            PlotModel model = mModel;
            if (model == null)
                return;
            lock (model.SyncRoot)
                ((IPlotModel)model).Render(new DrawingRenderContext(dc, VisualTreeHelper.GetDpi(this).PixelsPerDip), ActualWidth, ActualHeight);
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }
    }

    /// <summary>
    /// Draws OxyPlot's lines, polygons and texts on a WPF drawing context.
    /// </summary>
    internal class DrawingRenderContext : RenderContextBase
    {
        private readonly DrawingContext mDc;

        private readonly double mPixelsPerDip;

        private bool mClipped;

        public DrawingRenderContext(DrawingContext dc, double pixelsPerDip)
        {
            mDc = dc;
            mPixelsPerDip = pixelsPerDip;
            RendersToScreen = true;
        }

        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            Draw(points, OxyColors.Undefined, stroke, thickness, dashArray, lineJoin, false);
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            Draw(points, fill, stroke, thickness, dashArray, lineJoin, true);
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, OxyPlot.HorizontalAlignment halign, OxyPlot.VerticalAlignment valign, OxySize? maxSize)
        {
            FormattedText formatted = Format(text, fontFamily, fontSize, fontWeight, fill);
            if (maxSize != null)
            {
                formatted.MaxTextWidth = Math.Max(1, maxSize.Value.Width);
                formatted.MaxTextHeight = Math.Max(1, maxSize.Value.Height);
                formatted.Trimming = TextTrimming.CharacterEllipsis;
            }

            double dx = halign == OxyPlot.HorizontalAlignment.Center ? -formatted.Width / 2 : halign == OxyPlot.HorizontalAlignment.Right ? -formatted.Width : 0;
            double dy = valign == OxyPlot.VerticalAlignment.Middle ? -formatted.Height / 2 : valign == OxyPlot.VerticalAlignment.Bottom ? -formatted.Height : 0;
            mDc.PushTransform(new TranslateTransform(p.X, p.Y));
            mDc.PushTransform(new RotateTransform(rotate));
            mDc.DrawText(formatted, new Point(dx, dy));
            mDc.Pop();
            mDc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
                return OxySize.Empty;
            FormattedText formatted = Format(text, fontFamily, fontSize, fontWeight, OxyColors.Black);
            return new OxySize(formatted.Width, formatted.Height);
        }

        public override bool SetClip(OxyRect clippingRect)
        {
            ResetClip();
            mDc.PushClip(new RectangleGeometry(new Rect(clippingRect.Left, clippingRect.Top, clippingRect.Width, clippingRect.Height)));
            mClipped = true;
            return true;
        }

        public override void ResetClip()
        {
            if (mClipped)
                mDc.Pop();
            mClipped = false;
        }

        private void Draw(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool closed)
        {
            if (points.Count < 2)
                return;

            var geometry = new StreamGeometry();
            using (StreamGeometryContext g = geometry.Open())
            {
                g.BeginFigure(new Point(points[0].X, points[0].Y), fill.IsVisible(), closed);
                g.PolyLineTo(points.Skip(1).Select(s => new Point(s.X, s.Y)).ToList(), true, false);
            }

            Pen pen = null;
            if (stroke.IsVisible() && thickness > 0)
            {
                pen = new Pen(ToBrush(stroke), thickness);
                pen.LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter;
                if (dashArray != null)
                    pen.DashStyle = new DashStyle(dashArray.Select(d => d / thickness), 0);
            }

            mDc.DrawGeometry(fill.IsVisible() ? ToBrush(fill) : null, pen, geometry);
        }

        private FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight, OxyColor color)
        {
            var typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, fontWeight >= 700 ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal, FontStretches.Normal);
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, ToBrush(color), mPixelsPerDip);
        }

        private static Brush ToBrush(OxyColor c)
        {
            return new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B));
        }
    }
}
