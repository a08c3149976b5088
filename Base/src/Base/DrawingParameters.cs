using System;
using System.Drawing;

namespace Base {
	/// <summary>This class represents the drawing parameters of a signal line that
	/// will be drawn over a background grid.</summary>
	[System.Serializable]
	public class DrawingParameters {
		////////////////////////
		// COLOR
		////////////////////////

		[System.Xml.Serialization.XmlIgnore]
		public Color BackgroundColor {
			get { return mBackgroundColor; }
			set { mBackgroundColor = value; }
		}
		/// <summary>
		/// Color has no XmlSerializer form, so each Color property is ignored and written through a
		/// string twin under its own element name. ToHtml writes a known colour by name and any
		/// other as #RRGGBB, so alpha is not kept.
		/// </summary>
		[System.Xml.Serialization.XmlElement("BackgroundColor")]
		public string BackgroundColorHtml {
			get { return ColorTranslator.ToHtml(BackgroundColor); }
			// Runs on deserialization; the value read replaces the field default below.
			set { BackgroundColor = ColorTranslator.FromHtml(value); }
		}
		/// <summary>This is the color drawn at the bottom of the signal display plot.  If it is
		/// the same color as BackgroundColor, then the signal is in focus.  Otherwise,
		/// signal-clipping has occurred or no sensor is connected.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Color BackgroundColor2 {
			get { return mBackgroundColor2; }
			set { mBackgroundColor2 = value; }
		}
		[System.Xml.Serialization.XmlElement("BackgroundColor2")]
		public string BackgroundColor2Html {
			get { return ColorTranslator.ToHtml(BackgroundColor2); }
			set { BackgroundColor2 = ColorTranslator.FromHtml(value); }
		}
		[System.Xml.Serialization.XmlIgnore]
		public Color FGLineColor {
			get { return mFGLineColor; }
			set { mFGLineColor = value; }
		}
		[System.Xml.Serialization.XmlElement("FGLineColor")]
		public string FGLineColorHtml {
			get { return System.Drawing.ColorTranslator.ToHtml(FGLineColor); }
			set { FGLineColor = System.Drawing.ColorTranslator.FromHtml(value); }
		}
		/// <summary>
		/// No initializer, so a new instance has a thickness of 0 until it is set or read from XML.
		/// </summary>
		private int mFGLineThickness;
		public int FGLineThickness {
			get { return mFGLineThickness; }
			set { mFGLineThickness = value; }
		}
		[System.Xml.Serialization.XmlIgnore]
		public Color FGColor {
			get { return mFGColor; }
			set { mFGColor = value; }
		}
		[System.Xml.Serialization.XmlElement("FGColor")]
		public string FGColorHtml {
			get { return ColorTranslator.ToHtml(FGColor); }
			set { FGColor = ColorTranslator.FromHtml(value); }
		}
		/// <summary>The background line color is drawn at or near the maximum magnitude of the
		/// foreground signal.  It serves to differentiate between plot values
		/// of 0 and 1 and also to occlude the lines that make up the background grid.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Color BGLineColor {
			get { return mBGLineColor; }
			set { mBGLineColor = value; }
		}
		[System.Xml.Serialization.XmlElement("BGLineColor")]
		public string BGLineColorHtml {
			get { return ColorTranslator.ToHtml(BGLineColor); }
			set { BGLineColor = ColorTranslator.FromHtml(value); }
		}

		////////////////////////
		// TEXT
		////////////////////////

		private Font mFGFont;
		/// <summary>
		/// Font has no parameterless constructor, so the serializer cannot handle it directly;
		/// FGFontXml carries it instead.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Font FGFont {
			get { return mFGFont; }
			set { mFGFont = value; }
		}
		[System.Xml.Serialization.XmlElement("FGFont")]
		public Utilities.XmlSerializableFont FGFontXml {
			// The getter runs when writing XML and the setter when reading it.
			get { return Utilities.XmlSerializableFont.FromFont(FGFont); }
			set { FGFont = value.ToFont(); }
		}
		[System.Xml.Serialization.XmlIgnore]
		public Color FGFontColor {
			get { return mFGFontColor; }
			set { mFGFontColor = value; }
		}
		[System.Xml.Serialization.XmlElement("FGFontColor")]
		public string FGFontColorHtml {
			get { return ColorTranslator.ToHtml(FGFontColor); }
			set { FGFontColor = ColorTranslator.FromHtml(value); }
		}

		private Font mBGFont;
		[System.Xml.Serialization.XmlIgnore]
		public Font BGFont {
			get { return mBGFont; }
			set { mBGFont = value; }
		}
		[System.Xml.Serialization.XmlElement("BGFont")]
		public Utilities.XmlSerializableFont BGFontXml {
			get { return Utilities.XmlSerializableFont.FromFont(BGFont); }
			set { BGFont = value.ToFont(); }
		}
		[System.Xml.Serialization.XmlIgnore]
		public Color BGFontColor {
			get { return mBGFontColor; }
			set { mBGFontColor = value; }
		}
		[System.Xml.Serialization.XmlElement("BGFontColor")]
		public string BGFontColorHtml {
			get { return ColorTranslator.ToHtml(BGFontColor); }
			set { BGFontColor = ColorTranslator.FromHtml(value); }
		}

		////////////////////////
		// GRIDLINES
		////////////////////////

		protected bool mPlotVGrid;
		/// <summary>
		/// Both grid flags start false on a new instance.
		/// </summary>
		public bool PlotVGrid { 
			get { return mPlotVGrid; }
			set { mPlotVGrid = value; }
		}
		protected bool mPlotHGrid;
		public bool PlotHGrid { 
			get { return mPlotHGrid; }
			set { mPlotHGrid = value; }
		}

		/// <summary>
		/// These defaults stay in effect for any element absent from the XML being read, since the
		/// serializer only assigns elements it finds.
		/// </summary>
		private Color mBackgroundColor = Color.Wheat;
		private Color mBackgroundColor2 = Color.Black;
		private Color mFGLineColor = Color.Black;
		private Color mFGColor = Color.MediumBlue;
		private Color mBGLineColor = Color.LightGray;
		private Color mFGFontColor = Color.Black;
		private Color mBGFontColor = Color.LightGray;

	}
}
