// Stand-in for Infragistics.UltraGauge.Resources (the gauge model of the Infragistics gauge control):
// gauges, scales, needles, ranges, brush and stroke elements as plain objects keeping their values.
using System.Collections.Generic;
using System.Drawing;

namespace Infragistics.UltraGauge.Resources
{
    public abstract class Gauge
    {
    }

    public class BrushElementCollection : List<BrushElement>
    {
    }

    public abstract class BrushElement
    {
    }

    public class SolidFillBrushElement : BrushElement
    {
        public Color Color { get; set; }
    }

    public abstract class RadialGradientBrushElementBase : BrushElement
    {
        public PointF CenterPoint { get; set; }
        public PointF FocusScales { get; set; }
    }

    public class RadialGradientBrushElement : RadialGradientBrushElementBase
    {
        public Color CenterColor { get; set; }
        public Color SurroundColor { get; set; }
    }

    // Elements painted with a list of brushes; BrushElement is the first of them.
    public abstract class BrushedElement
    {
        public BrushedElement() { BrushElements = new BrushElementCollection(); }

        public BrushElementCollection BrushElements { get; private set; }

        public BrushElement BrushElement
        {
            get { return BrushElements.Count > 0 ? BrushElements[0] : null; }
            set { BrushElements.Clear(); if (value != null) BrushElements.Add(value); }
        }
    }

    public class StrokeElement : BrushedElement
    {
        public double Thickness { get; set; }
        public Color Color { get; set; }
    }

    public class GaugeShadow
    {
        public int Depth { get; set; }
    }

    public enum SegmentMode { SevenSegment, FourteenSegment, SixteenSegment }

    public class SegmentedDigitalGauge : Gauge
    {
        public int Digits { get; set; }
        public double DigitSpacing { get; set; }
        public SegmentMode Mode { get; set; }
        public string Text { get; set; }
        public BrushElement BrushElement { get; set; }
        public BrushElement FontBrushElement { get; set; }
        public BrushElement UnlitBrushElement { get; set; }
    }

    public class RadialGauge : Gauge
    {
        public RadialGauge()
        {
            Dial = new RadialGaugeDial();
            Scales = new List<RadialGaugeScale>();
            StrokeElement = new StrokeElement();
        }

        public RadialGaugeDial Dial { get; private set; }
        public List<RadialGaugeScale> Scales { get; private set; }
        public StrokeElement StrokeElement { get; set; }
    }

    public class RadialGaugeDial : BrushedElement
    {
        public RadialGaugeDial() { StrokeElement = new StrokeElement(); }
        public double StartAngle { get; set; }
        public StrokeElement StrokeElement { get; private set; }
    }

    public class NumericAxis
    {
        public double EndValue { get; set; }
        public double TickmarkInterval { get; set; }
    }

    public enum RadialLabelOrientation { Horizontal, Vertical }

    public class RadialGaugeLabels : BrushedElement
    {
        public RadialGaugeLabels() { Shadow = new GaugeShadow(); }
        public double Extent { get; set; }
        public double Frequency { get; set; }
        public double PostInitial { get; set; }
        public string FormatString { get; set; }
        public RadialLabelOrientation Orientation { get; set; }
        public GaugeShadow Shadow { get; private set; }
    }

    public class RadialGaugeTickmarks : BrushedElement
    {
        public RadialGaugeTickmarks() { StrokeElement = new StrokeElement(); }
        public double Frequency { get; set; }
        public StrokeElement StrokeElement { get; private set; }
    }

    public class RadialGaugeScale
    {
        public RadialGaugeScale()
        {
            Axes = new List<NumericAxis>();
            Labels = new RadialGaugeLabels();
            MajorTickmarks = new RadialGaugeTickmarks();
            MinorTickmarks = new RadialGaugeTickmarks();
            Markers = new List<RadialGaugeMarker>();
            Ranges = new List<RadialGaugeRange>();
        }

        public List<NumericAxis> Axes { get; private set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public RadialGaugeLabels Labels { get; private set; }
        public RadialGaugeTickmarks MajorTickmarks { get; private set; }
        public RadialGaugeTickmarks MinorTickmarks { get; private set; }
        public List<RadialGaugeMarker> Markers { get; private set; }
        public List<RadialGaugeRange> Ranges { get; private set; }
    }

    public abstract class GaugeMarker : BrushedElement
    {
        public GaugeMarker() { Visible = true; }
        public object Value { get; set; }
        public object Precision { get; set; }
        public bool Visible { get; set; }
    }

    public class RadialGaugeMarker : GaugeMarker
    {
    }

    public class RadialGaugeNeedleAnchor : BrushedElement
    {
        public double Radius { get; set; }
    }

    public class RadialGaugeNeedle : RadialGaugeMarker
    {
        public RadialGaugeNeedle()
        {
            Anchor = new RadialGaugeNeedleAnchor();
            BackAnchor = new RadialGaugeNeedleAnchor();
        }

        public RadialGaugeNeedleAnchor Anchor { get; private set; }
        public RadialGaugeNeedleAnchor BackAnchor { get; private set; }
        public double StartWidth { get; set; }
        public double MidWidth { get; set; }
        public double MidExtent { get; set; }
        public double EndExtent { get; set; }
    }

    public class RadialGaugeRange : BrushedElement
    {
        public RadialGaugeRange()
        {
            Shadow = new GaugeShadow();
            StrokeElement = new StrokeElement();
        }

        public object StartValue { get; set; }
        public object EndValue { get; set; }
        public double InnerExtentStart { get; set; }
        public double InnerExtentEnd { get; set; }
        public GaugeShadow Shadow { get; private set; }
        public StrokeElement StrokeElement { get; set; }
    }
}
