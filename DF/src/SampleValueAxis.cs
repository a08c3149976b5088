using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using Utilities;
using System.Drawing;
using DF.Properties;

namespace DF
{
	public class SampleValueAxis : UserControl, ISynchPropertyChangedListener
	{
		private static String mFormatString = "#0.0#";
		public static Cursor NormalCursor = null;

		// for logging
		private static Logger logger = new Logger( "YAxis" );

		private double mFirstSampleValue = -100;	// Y-axis values
		private double mLastSampleValue = 100;
		private double mBottomSampleValue = -50;
		private double mTopSampleValue = 50;
		private double mTickmarkWidth = 10.0f;
		private double mScaleFactor = 1.0f;
		private double mUnitsScale = 1.0;
		private double mZoomFactor = (0.5 * 1.0f);	// ranges from 0.0-1.0
		private int mNumZoomLevels = 100;
		public delegate void YChangedEventHandler( object sender, YAxisChangedEventArgs e );
		public event YChangedEventHandler YAxisChanged;
		private int mBottomMargin = 4;	// pels
		private int mTopMargin = 4;	// pels
		private float mFontSize = 10.0f;	// for the ruler labels

		/// <summary>
		/// Must stay ascending; CalcTickmarkDelta takes the first entry that is wide enough.
		/// </summary>
		private static Double[] niceNumbers = 
			{1e-9, 2e-9, 5e-9, 1e-8, 2e-8, 5e-8,1e-7, 2e-7, 5e-7, 
				1e-6, 2e-6, 5e-6,1e-5, 2e-5, 5e-5, 1e-4, 2e-4, 5e-4,
				1e-3, 2e-3, 5e-3,
				1e-2, 2e-2, 5e-2,
				1e-1, 2e-1, 5e-1,
				1d, 2d, 5d,
				1e1, 2e1, 5e1,
				1e2,2e2, 5e2,
				1e3, 2e3, 5e3,
				1e4, 2e4, 5e4,
				1e5,2e5, 5e5,
				1e6, 2e6, 5e6,
				1e7, 2e7, 5e7,
				1e8,2e8, 5e8,
				1e9,2e9,5e9,
				1e10,2e10,5e10,
				1e11,2e11,5e11,
				1e12,2e12,5e12,
				1e13,2e13,5e13,
				1e14,2e14,5e14,
				1e15,1e16,1e17,1e18};

		private int m_lastLayoutHeight = -1;

		private const int kMinTickmarkPels = 10;	// at least 10 pels between tickmarks

		private double mMinZoomFactor = (0.01 * 1.0f);
		private double kMinZoomFactor = 1e-9;
		private int mBaseLineXPos = 10;	// the vertical baseline for the ruler
		private int mMediumTickDelta = 2;	// gratuitous, but it helps me distrib large and medium tics
		private int mTickmarksPerLabel = 5;
		private double mFirstTickSampleValue = 1.0;
		private int mMaxTickmarkLength = 15;

		private int mZoomFactorsIndex;
		private double[] mZoomFactors;
		private bool mDoneSetup;
		private bool mRealSampleValuesSet;
		private Font mLabelFont;
		protected LabelWidgetList mLabelWidgets = new LabelWidgetList();
		private Color mFGColor = Color.DarkBlue;

		private System.ComponentModel.IContainer components = null;

		#region Public Properties

		public double FirstSampleValue
		{
			get { return mFirstSampleValue; }
			private set { mFirstSampleValue = value; }
		}

		public double LastSampleValue
		{
			get { return mLastSampleValue; }
			private set { mLastSampleValue = value; }
		}

		public double BottomSampleValue
		{
			get { return mBottomSampleValue; }
			private set { mBottomSampleValue = value; ; }
		}

		public double TopSampleValue
		{
			get { return mTopSampleValue; }
			private set { mTopSampleValue = value; ; }
		}

		public double WholeSampleValueRange
		{
			// this range is fixed, by samples, for this device
			get { return mLastSampleValue - mFirstSampleValue; }
		}
		public double VisibleSampleValueRange
		{
			// this might change when we zoom. It is floating point
			//	because it is sampleValues, or something like that!

			// TopSampleValue - BottomSampleValue is not guaranteed to be an integer.
			get { return this.mTopSampleValue - this.mBottomSampleValue; }
		}

		public double TickmarkWidth
		{
			// this is the, apparently floating point, width of a tickmark.
			get { return mTickmarkWidth; }
			private set {  mTickmarkWidth = value; }
		}

		public double ScaleFactor
		{
			get
			{
				return mScaleFactor;
			}
		}


		private SensorBase mNominalSensor;
		public SensorBase NominalSensor
		{
			get
			{
				return mNominalSensor;
			}
			set
			{
				mNominalSensor = value;
			}
		}

		private OutputManagerChannel mNominalOMChannel;
		public OutputManagerChannel NominalOMChannel
		{
			get { return mNominalOMChannel; }
			set { mNominalOMChannel = value; }
		}

		public double UnitsScale
		{
			get
			{
				return mUnitsScale;
			}
			set
			{
				mUnitsScale = value;
			}
		}

		public double ZoomFactor
		{
			get { return this.mZoomFactor; }
		}

		public int NumZoomLevels
		{
			get { return this.mNumZoomLevels; }
			protected set { mNumZoomLevels = value; }
		}

		public int BottomMargin
		{
			get { return mBottomMargin; }
			protected set { this.mBottomMargin = value; }
		}

		public int TopMargin
		{
			get { return mTopMargin; }
			protected set { mTopMargin = value; }
		}

		private bool mInDragSampleValue = false;
		public bool InDragSampleValue	// mainly to know if we can draw a trace fixer
		{
			get { return mInDragSampleValue; }
			protected set { mInDragSampleValue = value; }
		}

		public bool CanZoomIn
		{
			get
			{
				return this.ZoomFactor > mMinZoomFactor;
			}
		}
		public bool CanZoomOut
		{
			get
			{
				return this.ZoomFactor < 1.0;
			}
		}

		public int MinimumWidth
		{
			get
			{
				return 85;
			}
		}

		public static String FormatString
		{
			get { return mFormatString; }
			set { mFormatString = value; }
		}

		public float FontSize
		{
			get { return mFontSize; }
			set { mFontSize = value; }
		}

		#endregion

		#region Sample Value Axis Markers for analysis
		private List<Control> mMarkerTailControls;
		public List<Control> MarkerTailControls
		{
			get { return mMarkerTailControls; }
		}

		private YMarker mTM;
		public YMarker TM
		{
			get { return mTM; }
			set { mTM = value; }
		}
		private YMarker mBM;
		public YMarker BM
		{
			get { return mBM; }
			set { mBM = value; }
		}

		private bool mShowMarkersWhilePlotting = false;
		public bool ShowMarkersWhilePlotting
		{
			get { return mShowMarkersWhilePlotting; }
			set { mShowMarkersWhilePlotting = value; }
		}

		private EShowYMarkers mShowMarkers;
		public EShowYMarkers ShowMarkers
		{
			set
			{
				mShowMarkers = value;
				// eShowTM and eShowBM are bit flags. The owning PipelineOutputBase is repainted
				// with its children so marker tails drawn on other controls follow.
				if (mShowMarkers != EShowYMarkers.eShowNone && TM != null)
				{
					TM.Enabled = (mShowMarkers & EShowYMarkers.eShowTM) != 0;
					BM.Enabled = (mShowMarkers & EShowYMarkers.eShowBM) != 0;
				}
				else
				{
					TM.Enabled = false;
					BM.Enabled = false;
				}
				var parent = Utilities.Utilities.GetTypedParentControl(this, typeof(PipelineOutputBase))
					as PipelineOutputBase;
				if (parent != null)
				{
					parent.Invalidate(true);
				}
			}
			get { return mShowMarkers; }
		}

		private bool mDoingMarkerChanged = false;
		#endregion

		public SampleValueAxis()
		{
			InitializeComponent();

			// TM and BM are created here, so this must come before WireInEvents subscribes to
			// them.
			InitUIStuff();

			WireInEvents();

			this.mZoomFactors = new double[this.mNumZoomLevels];

			// This sets mDoneSetup; DoLayout still waits for SetNewSampleValues.
			ComputeIndependents(this.mBottomSampleValue);	// first call
		}

		String UnitsString
		{
			get
			{
				// "Volts" is used only when there is no NominalSensor.
				String result = "Volts";
				if (NominalSensor != null)
				{
					result = NominalSensor.Units(NominalOMChannel);
				}
				if (NominalOMChannel != null)
				{
					foreach (ChannelDataPath cdp in NominalOMChannel.OwnerCDPs)
					{
						foreach (DFFilterBase insfb in cdp.InputFilterStackBlock.FilterInstances)
						{
							result = insfb.AdjustUnit(result);
						}
						foreach (DFFilterBase insfb in cdp.OutputFilterStackBlock.FilterInstances)
						{
							result = insfb.AdjustUnit(result);
						}
					}
				}

				return result;
			}
		}

		#region YAxis events
		public void OnYAxisChanged(object sender, YAxisChangedEventArgs e)
		{
			if (YAxisChanged != null)
			{
				YAxisChanged(this, e);
			}
		}

		/// <summary>
		/// Called internally under various circumstances, such as when 
		///		we have changed the axis layout.
		/// </summary>
		protected void RaiseYAxisChanged(bool inSampleValueChanged, bool inZoomChanged)
		{
			YAxisChangedEventArgs args = new YAxisChangedEventArgs(inSampleValueChanged, inZoomChanged);

			OnYAxisChanged(this, args);
		}

		protected void RaiseYAxisMarkerChanged(YMarker inMarker)
		{
			YAxisChangedEventArgs args = new YAxisChangedEventArgs(inMarker);

			OnYAxisChanged(this, args);
		}

		#endregion

		#region Public conversion routines

		public virtual double SampleValueToY(double inSampleValue)
		{
			// Turns a span of sample values into pixels. A smaller zoom factor shows a smaller
			// range, so the same span gets more pixels. At 2.265 px/unit and zoom 0.5, a span of
			// 10 gives 45.3, rounded to 45.
			return Utilities.Utilities.RoundI(mScaleFactor * inSampleValue / mZoomFactor);
		}

		public virtual int SampleValueToYPos(double inSampleValue)
		{
			// Screen y grows downward, so BottomSampleValue lands at Height - BottomMargin and
			// larger values move up.
			double inters = SampleValueToY(inSampleValue - BottomSampleValue);
			return (int)(this.Size.Height - inters - BottomMargin);
		}

		public virtual double YToSampleValue(double inY)
		{
			return inY / mScaleFactor * mZoomFactor;
		}

		public virtual double YPosToSampleValue(int inYPos)
		{
			// This is the inverse of SampleValueToYPos. The pixel offset above the bottom margin
			// is added to the rounded pixel of BottomSampleValue before converting back, so the
			// result carries that rounding.
			int relativeypos = this.Size.Height - inYPos - BottomMargin;
			int baseypos = (int)SampleValueToY(BottomSampleValue);
			return YToSampleValue(baseypos + relativeypos);
		}

		#endregion Public conversion routines

		#region Public conversions: called from the outside to set us up

		/// <summary>
		/// Public routine to set new Y axis sample values limits. Used typically when an input is plugged
		///	into us, reporting back its modified sample data on its outputs
		/// </summary>
		/// <param name="inNewFirstSampleValue"></param>
		/// <param name="inNewLastSampleValue"></param>
		public void SetNewSampleValues(double inNewFirstSampleValue, double inNewLastSampleValue, bool inUseSensorDefaultScale)
		{
			FirstSampleValue = inNewFirstSampleValue;
			LastSampleValue = inNewLastSampleValue;
			mRealSampleValuesSet = true;

			// The order is: lay out for the new limits, reset markers to ±5% of the new range,
			// centre on 0, show the whole range, then optionally fit the sensor's default range.
			// That last step also needs NominalOMChannel.
			RecalcSampleValueLayout();
			ResetMarkers(); UpdateMarkers();
			CenterValueAxis(0);
			SetZoomFactor(1.0, false, false, true);
			double bottom, top;
			if (inUseSensorDefaultScale && NominalSensor != null &&
				NominalSensor.GetDefaultYRange(out bottom, out top, NominalOMChannel.OriginChannel.Number, false))
			{
				ZoomToFit(bottom, top, true);
			}
		}

		public String FormatValueStringFromVolts(double inVoltsValue, ChannelBase inChan)
		{
			double sensorvalue = inVoltsValue;

			SensorBase sen = null;
			ChannelBase chan = inChan;
			if (inChan == null)
			{
				sen = NominalSensor;
			}
			else
			{
				sen = inChan.OwnerCDPs[0].Sensor;
			}
			if (chan == null)
			{
				chan = sen.OwnedCDPDs[0].IChan;
			}

			return FormatValueStringFromSensor(sensorvalue, chan);
		}

		public String FormatValueStringFromSensor(double inSensorValue, ChannelBase inChan)
		{
			SensorBase sen = NominalSensor;
			// Uses the sensor on the channel's first data path when there is one; otherwise it
			// uses NominalSensor.
			if (inChan != null &&
				(inChan.OwnerCDPs.Count > 0) &&
				inChan.OwnerCDPs[0].Sensor != null)
			{
				sen = inChan.OwnerCDPs[0].Sensor;
			}
			return FormatValueStringGivenSensor(inSensorValue, inChan, sen);
		}
		public static String FormatValueStringGivenSensor(double inSensorValue, ChannelBase inChan, SensorBase inSen)
		{
			double sensorvalue = inSensorValue;
			String unitstring = "v";
			unitstring = inSen.UnitsShort(inChan);

			OutputManagerChannel oogeter = inChan as OutputManagerChannel;
			if (oogeter != null)
			{
				// we want to print the display units so tweak the unitstring.
				foreach (ChannelDataPath cdp in oogeter.OwnerCDPs)
				{
					foreach (DFFilterBase insfb in cdp.InputFilterStackBlock.FilterInstances)
					{
						unitstring = insfb.AdjustUnitShort(unitstring);
					}
					foreach (DFFilterBase insfb in cdp.OutputFilterStackBlock.FilterInstances)
					{
						unitstring = insfb.AdjustUnitShort(unitstring);
					}
				}
			}

			sensorvalue = Math.Round(sensorvalue, kMinTickmarkPels);

			return Utilities.Utilities.EngineeringFormat(
				Utilities.Utilities.EngineeringRound(sensorvalue)) + unitstring;
		}
		#endregion Public conversions: to setup axis

		#region Public: move and zoom, some auto

		public void CenterValueAxis(double inNewCenterValue)
		{
			double temp = inNewCenterValue - VisibleSampleValueRange / 2.0;
			
			GoToSampleValue(temp, false, true);
		}

		public virtual void GoToSampleValue(double inNewSampleValue, bool inDrag, bool inForceUpdate)
		{
			bool doforce = inForceUpdate;
			bool didsomething = false;
			mInDragSampleValue = inDrag;
			// Clamps the bottom so the window stays inside [First, Last - visible range]. The Min
			// is applied last, so it wins when the window is wider than the whole range.
			double maxvalue = this.LastSampleValue - this.VisibleSampleValueRange;
			double visrange = this.VisibleSampleValueRange;
			double temp = Math.Max(inNewSampleValue, FirstSampleValue);
			temp = Math.Min(temp, maxvalue);
			// The layout is redone and the event raised only when the bottom actually moves.
			didsomething = (temp != mBottomSampleValue);
			if (didsomething)
			{
				mBottomSampleValue = temp;
				mTopSampleValue = mBottomSampleValue + visrange;
				DoLayout();
				doforce = true;
				this.Update();
			}

			if (doforce & didsomething)
			{
				RaiseYAxisChanged(true, false);
			}
		}

		public virtual bool SetZoomFactor(double inNewZoomFactor, bool indrag, bool inSaveZoom, bool inCallUpdaters)
		{
			double newvalue = 0;

			// Zoom is the fraction of the whole range that is visible. It is clamped to
			// [mMinZoomFactor, 1], where 1 shows everything. If the clamped value equals the
			// current one, nothing is laid out, raised or announced.
			newvalue = Math.Max(inNewZoomFactor, mMinZoomFactor);
			newvalue = Math.Min(newvalue, 1.0);

			bool didsomething = (newvalue != mZoomFactor);
			if (!didsomething)
				return false;

			// they are different!  Ok, we have work to do!
			mZoomFactor = newvalue;

			// recalculate the various dependent values in YAxis class
			ComputeIndependents(this.BottomSampleValue);
			DoLayout();

			// recalculate and redraw if possible
			this.Invalidate(true);
			if (inCallUpdaters)
			{
				UpdateMarks();

				this.Update();

				RaiseYAxisChanged(false, true);
				YAxisChangedEventArgs e = new YAxisChangedEventArgs(false, true);
				// Linked axes get this through SynchPropertyChangedCB and set the same zoom. Their
				// own announcement stops echoing because an axis whose clamped zoom is unchanged
				// returns false without announcing again.
				SynchManager.Get().AnnounceSynchPropertyChanged(this, SynchManager.ESynchProperty.eSPYaxisZoom, e);
			}
			return true;
		}

		/// <summary>
		/// Do a zoom centered around whatever value is in the middle of the screen.
		/// </summary>
		/// <param name="inNewZoomFactor"></param>
		/// <returns>true if something happened.</returns>
		public virtual bool SetZoomFactorCentered(double inNewZoomFactor, bool inDrag, bool inSaveZoom, bool inCallUpdaters)
		{
			double oldcentervalue = this.BottomSampleValue + this.VisibleSampleValueRange / 2.0;

			return SetZoomFactor(inNewZoomFactor, inDrag, oldcentervalue, inSaveZoom);
		}

		/// <summary>
		/// Do a zoom centered around the given value, or the middle of the screen if it is not visible.
		/// </summary>
		/// <param name="inNewZoomFactor"></param>
		/// <returns>true if something happened.</returns>
		public virtual bool SetZoomFactor(double inNewZoomFactor, bool inDrag, double inCenterSampleValue, bool inSaveZoom)
		{
			double centervalue = inCenterSampleValue;
			bool didsomething = false;

			if (inCenterSampleValue < BottomSampleValue ||
				inCenterSampleValue >= TopSampleValue)
			{
				centervalue = BottomSampleValue +
					VisibleSampleValueRange / 2.0;
			}

			// Keeps the centre value at the same fraction of the window. For example, a centre of
			// 25 in a 0..100 window is at 0.25; after zooming to a range of 50, the new bottom is
			// 25 - 12.5 = 12.5. This is computed after SetZoomFactor because
			// VisibleSampleValueRange has changed by then. GoToSampleValue can still clamp the
			// result.
			double oldsamplevalueinc = (double)(centervalue - BottomSampleValue) / (double)this.VisibleSampleValueRange;

			didsomething = SetZoomFactor(inNewZoomFactor, inDrag, inSaveZoom, true);

			// now, adjust the start range to preserve the centered value
			double newvaluewidth = oldsamplevalueinc * (double)VisibleSampleValueRange;
			double newsamplevalue = (double)centervalue - newvaluewidth;
			if (didsomething)
			{
				GoToSampleValue(newsamplevalue, inDrag, true);
				this.Invalidate(true);
				UpdateMarks();

				YAxisChangedEventArgs e = new YAxisChangedEventArgs(true, true);
				SynchManager.Get().AnnounceSynchPropertyChanged(this, SynchManager.ESynchProperty.eSPYaxisZoom, e);
			}
			return didsomething;
		}

		public virtual void ZoomToFit(double inNewBottomSampleValue, double inNewTopSampleValue, bool inSaveZoom)
		{
			// For example, -10..10 inside -100..100 gives zoom 0.1. Zoom is set first so the
			// visible range is final before the bottom is placed.
			double zoomfactor = (double)(inNewTopSampleValue - inNewBottomSampleValue) / (double)(LastSampleValue - FirstSampleValue);

			SetZoomFactor(zoomfactor, false, false, true);

			GoToSampleValue(inNewBottomSampleValue, false, false);

			if (inSaveZoom)
			{
				SaveZoomFactor(this.ZoomFactor);
			}

		}

		/// <summary>
		/// Save this zoomFactor factor on the ring buffer so we can periodically clean 
		/// it up if needed.
		/// </summary>
		/// <param name="inZoomFactor"></param>
		public virtual void SaveZoomFactor(double inZoomFactor)
		{
			// This is a ring of mNumZoomLevels entries; after that the oldest entry is
			// overwritten.
			this.mZoomFactors[mZoomFactorsIndex] = inZoomFactor;
			mZoomFactorsIndex++;

			if (mZoomFactorsIndex >= mNumZoomLevels)
			{
				mZoomFactorsIndex = 0;
			}
		}

		public virtual double RoundZoomFactor(double inRequestedZoom)
		{
			double result = 0;
			double numzoomlevels = (double)this.mNumZoomLevels;
			double adjustedzoominincrement = 0;

			double adjzoomfactor = Math.Log10(inRequestedZoom);

			// Zoom levels are spaced evenly in log10 between mMinZoomFactor and 1. With min 0.01
			// and 100 levels, each step is 0.02 decades, a factor of about 1.047. IEEERemainder
			// can be negative, so this rounds to the nearest step, not down.
			adjustedzoominincrement = Math.Abs(Math.Log10(1.0) - Math.Log10(mMinZoomFactor)) / numzoomlevels;

			double neededincrements = Math.IEEERemainder(adjzoomfactor, adjustedzoominincrement);

			result = adjzoomfactor - neededincrements;

			return Math.Pow(10, result);
		}

		/// <summary>
		/// Set a new zoomFactor based on a linear series of zoomFactors.
		/// </summary>
		/// <param name="inUp">tells which way we want to go.</param>
		public void BumpZoomFactor(bool inUp)
		{
			double newzoom = this.NextZoomLevel(inUp, -1);

			SetZoomFactorCentered(newzoom, false, false, true);
		}

		public virtual double NextZoomLevel(bool inIn, double inZoomFactor)
		{
			double result = 0;
			double numzoomlevels = (double)this.mNumZoomLevels;
			double adjustedzoominincrement = 0;
			double adjzoomfactor = 0;

			// -1 means "use the current zoom". Zooming in makes the factor smaller. The result is
			// not clamped here; SetZoomFactor clamps it.
			if (inZoomFactor == -1)
			{
				adjzoomfactor = Math.Log10(this.mZoomFactor);
			}
			else
			{
				adjzoomfactor = Math.Log10(inZoomFactor);
			}
			adjustedzoominincrement = Math.Abs(Math.Log10(1.0) - Math.Log10(mMinZoomFactor)) / numzoomlevels;

			if (inIn)
			{
				result = adjzoomfactor - adjustedzoominincrement;
			}
			else
			{
				result = adjzoomfactor + adjustedzoominincrement;
			}

			return Math.Pow(10, result);
		}

		/// <summary>
		/// Called from various routines to move the sample value axis so 
		///	that we can see where we are going.
		/// </summary>
		/// <param name="inNewSampleValue">new requested sample value to see.</param>
		/// <param name="inForceMove">force the move, even if currently visible.</param>
		public virtual void ScrollToSampleValue(double inNewSampleValue, bool inForceMove)
		{
			double sampletosee = inNewSampleValue;

			if (this.BottomSampleValue <= sampletosee && sampletosee <= this.TopSampleValue && !inForceMove)
			{
				// already visible in new view area, don't bother
				return;
			}

			// Centres the requested value when it has to move.
			GoToSampleValue(sampletosee - VisibleSampleValueRange / 2,
				false, inForceMove);
		}
		#endregion

		#region Implementation of ISynchPropertChangedListener
		public void SynchToProperty(SynchManager.ESynchProperty inProperty)
		{
			// If I'm not already synched
			if (!SynchManager.Get().IsSunkToProperty(this, inProperty))
			{
				// synch me up, Scotty
				SynchManager.Get().SynchToProperty(this, inProperty);
			}
		}
		public void UnsynchFromProperty(SynchManager.ESynchProperty inProperty)
		{
			if (SynchManager.Get().IsSunkToProperty(this, inProperty))
			{
				SynchManager.Get().UnsynchFromProperty(this, inProperty);
			}
		}

		/// <summary>
		/// Called by SynchManager when someone's property changes.
		/// </summary>
		/// <param name="inNewSyncher">another axis that has changed this property on itself.</param>
		/// <param name="inSynchProperty">the property being radiated around our little web.</param>
		/// <param name="inArgs">added args, such as the window size, etc.</param>
		void ISynchPropertyChangedListener.SynchPropertyChangedCB(ISynchPropertyChangedListener inNewSyncher, 
			SynchManager.ESynchProperty inSynchProperty, EventArgs inArgs)
		{
			// An axis ignores its own announcement.
			if (inNewSyncher == this)
			{
				return;
			}

			switch (inSynchProperty)
			{
				case SynchManager.ESynchProperty.eSPYaxisZoom:
					{
						SampleValueAxis newsyncher = inNewSyncher as SampleValueAxis;
						// make sure we use the same zoom
						this.SetZoomFactorCentered(newsyncher.ZoomFactor, false, false, true);

						this.Invalidate();
						break;
					}
				default:
					{
						break;
					}
			}
		}
		#endregion Implementation of ISynchPropertChangedListener

		#region Private support routines

		void InitUIStuff()
		{
			mLabelFont = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Regular, GraphicsUnit.Point);
			SetStyle(ControlStyles.UserPaint
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.DoubleBuffer, true);

			mMarkerTailControls = null;
			mMarkerTailControls = new List<Control>();

			TM = new TopMarker(this);
			BM = new BottomMarker(this);
			this.ShowMarkers = EShowYMarkers.eShowBoth;
			ResetMarkers();
			UpdateMarkers();
		}

		void ResetMarkers()
		{
			int vertwidth = Size.Width / 3;
			int markerheight = 15;
			int Ypos = 0;

			// first, set the two sample value positions
			double exval = 0.05 * WholeSampleValueRange;

			Ypos = TM.Location.Y;
			TM.Location = new Point(vertwidth * 2, Ypos);
			TM.Size = new Size(vertwidth, markerheight);
			TM.ID = "T";
			TM.Enabled = (this.ShowMarkers & EShowYMarkers.eShowTM) != 0;

			Ypos = BM.Location.Y;
			BM.Location = new Point(vertwidth * 2, Ypos);
			BM.Size = new Size(vertwidth, markerheight);
			BM.ID = "B";
			BM.Enabled = (this.ShowMarkers & EShowYMarkers.eShowBM) != 0;

			// top marker always higher voltage than bottom
			TM.Value = exval;
			BM.Value = exval * -1;
		}

		public void GetMarkersInView()
		{
			// top marker always higher voltage than bottom
			double cent = BottomSampleValue + VisibleSampleValueRange / 2.0;
			// Puts the markers 10% of the visible range above and below the centre, for example 60
			// and 40 for a window of 0..100.
			double box10p = 0.1 * VisibleSampleValueRange;

			TM.Value = cent + box10p;
			BM.Value = cent - box10p;

			RaiseYAxisChanged(false, true);
		}

		public void UpdateMarkers()
		{
			BM.DoUpdate();
			TM.DoUpdate();
		}

		public void PaintMarkerTails(Control inTargetControl, Graphics inG)
		{
			// The cursors are static and loaded once, on the first tail paint.
			if (NormalCursor == null)
			{
				NormalCursor = new Cursor(new MemoryStream(Resources.drag_upd));
				mZoomCursor = new Cursor(new MemoryStream(Resources.ZoomVert));
				this.Cursor = NormalCursor;
			}
			// In chart plotter mode, tails are drawn only when ShowMarkersWhilePlotting is set.
			if (!ShowMarkersWhilePlotting)
			{
				if (DFController.Get().ChartPlotterMode)
				{
					return;
				}
			}
			TM.RefreshTail(inTargetControl, inG);
			BM.RefreshTail(inTargetControl, inG);
		}

		private void WireInEvents()
		{
			this.Paint += SampleValueAxis_Paint;
			this.Layout += SampleValueAxis_Layout;
			this.MouseDown += SampleValueAxis_MouseDown;
			this.MouseUp += SampleValueAxis_MouseUp;
			this.MouseMove += SampleValueAxis_MouseMove;

			TM.MarkerChanged += Any_MarkerChanged;
			BM.MarkerChanged += Any_MarkerChanged;
		}

		void Any_MarkerChanged(object sender, YMarkerChangedEventArgs e)
		{
			var marker = sender as YMarker;
			if (mDoingMarkerChanged)
			{
				// recursion trap
				return;
			}
			mDoingMarkerChanged = true;
			if (e.mState == YMarker.EYMarkerState.eDoingDrag ||
				e.mState == YMarker.EYMarkerState.eStartDrag)
			{
				// keep the difference at least 1 pixel apart!
				double minvalue = YToSampleValue(1);
				if (marker == BM &&
					TM.Value <= BM.Value + minvalue)
				{
					TM.DragTo(BM.Value + minvalue);
				}
				if (marker == TM &&
					BM.Value >= TM.Value - minvalue)
				{
					BM.DragTo(TM.Value - minvalue);
				}
			}
			// Listeners for the axis get the value change only once, at the end of the drag; the
			// marker event is raised at every stage.
			if (e.mState == YMarker.EYMarkerState.eEndDrag)
			{
				RaiseYAxisChanged(true, false);
			}

			if (e.mState == YMarker.EYMarkerState.eDoingDrag ||
				e.mState == YMarker.EYMarkerState.eStartDrag ||
				e.mState == YMarker.EYMarkerState.eEndDrag)
			{
				RaiseYAxisMarkerChanged(marker);
			}

			mDoingMarkerChanged = false;
		}


		Point mScreenMouseDownPos = new Point(0, 0);
		Point mScreenMousePreviousPos = new Point(0, 0);
		double mMouseDownZoom = 0;
		double mSavedZoomCenterTime = 0, mSavedPanTime = 0;
		private static Cursor mZoomCursor;

		void SampleValueAxis_MouseDown(object sender, MouseEventArgs e)
		{
			// Markers get the mouse first; a click they take does not start a pan or zoom.
			if (TM.HandleMouseDown(sender, e) ||
				BM.HandleMouseDown(sender, e))
			{
				return;
			}

			// Drag moves are measured from these saved values, not from the previous move, so
			// rounding does not pile up over a long drag.
			this.mScreenMouseDownPos = this.Parent.PointToScreen(e.Location);
			this.mScreenMousePreviousPos = new Point(0, 0);
			this.mMouseDownZoom = ZoomFactor;
			this.mSavedZoomCenterTime = this.BottomSampleValue +
				this.VisibleSampleValueRange / 2.0;
			this.mSavedPanTime = this.BottomSampleValue; ;
		}

		void SampleValueAxis_MouseMove(object sender, MouseEventArgs e)
		{
			// BM only sees the move if TM did not take it.
			bool markerTMhandled = TM.HandleMouseMove(sender, e);
			bool markerBMhandled = false;
			if (!markerTMhandled)
			{
				markerBMhandled = BM.HandleMouseMove(sender, e);
			}
			if (markerTMhandled || markerBMhandled)
			{
				return;
			}
			// Moves without the left button held are ignored, since the saved drag-start values
			// only apply during a press.
			if ((Control.MouseButtons & System.Windows.Forms.MouseButtons.Left) !=
				MouseButtons.Left)
			{
				return;
			}

			Point adjusted = this.Parent.PointToScreen(e.Location);
			int deltay = adjusted.Y - mScreenMouseDownPos.Y;

			int halfheight = Size.Height * 2;

			if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
			{
				// drag is zoom
				double deltazoom = (double)deltay / (double)halfheight;

				SetZoomFactor(mMouseDownZoom - deltazoom,
					true, 
					mSavedZoomCenterTime, false);

				this.Cursor = mZoomCursor;
			}
			else
			{
				// drag is pan
				double timeinc = YToSampleValue(deltay);

				GoToSampleValue(timeinc + mSavedPanTime, true, true);

				this.Cursor = NormalCursor;
			}

			this.mScreenMousePreviousPos = e.Location;
		}

		void SampleValueAxis_MouseUp(object sender, MouseEventArgs e)
		{
			if (TM.HandleMouseUp(sender, e) ||
				BM.HandleMouseUp(sender, e))
			{
				return;
			}
			this.Cursor = NormalCursor;
		}

		void SampleValueAxis_Layout(object sender, LayoutEventArgs e)
		{
			if (e.AffectedControl == this)
			{
				// ok to redraw and relayout?
				if (this.Visible &&
					this.Height != m_lastLayoutHeight)	// only if height changed!
				{
					m_lastLayoutHeight = this.Height;	// remember when we last Laid-Out
					RecalcSampleValueLayout();
				}
			}
		}

		/// <summary>
		/// The painting routine: this causes labels and tick marks to be drawn in the external boundaries set by our 
		///		control.  Whenever this object gets laid out, we update internal layout via DoLayout().
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void SampleValueAxis_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle selfrect = new Rectangle(new Point(0, 0), this.Size);

			// Painting order is background, ruler, labels, then markers on top.
			g.FillRectangle(Brushes.LightGray, selfrect);

			DrawRuler(e);
			DrawLabels(g);

			TM.Paint(sender, e);
			BM.Paint(sender, e);
		}

		void DrawRuler(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Pen drawpen = new Pen(Color.DarkBlue);
			Rectangle selfrect = new Rectangle(new Point(0, 0), this.Size);

			// draw the baseline. Coincidentally, I know that it is running vertically at horiz position 1, using pen x
			g.DrawLine(drawpen,
				new Point(mBaseLineXPos, 0),
				new Point(mBaseLineXPos, selfrect.Height));

			int tickmarkcount = 0;

			int largemarklength = this.mMaxTickmarkLength;
			int mediummarklength = largemarklength / 2;

			// Runs two tick widths past the top so ticks at the top edge are still drawn. Every
			// mTickmarksPerLabel-th tick, counted from the first tick, is drawn long to line up
			// with a label.
			for (double tickSample = mFirstTickSampleValue;
				tickSample <= TopSampleValue + TickmarkWidth * 2;
				tickSample += TickmarkWidth)
			{
				int ypos = SampleValueToYPos(tickSample);
				int ticklength = mediummarklength;
				if (tickmarkcount % mTickmarksPerLabel == 0)
				{
					ticklength = largemarklength;
				}

				g.DrawLine(drawpen,
					new Point(mBaseLineXPos, ypos),
					new Point(mBaseLineXPos - ticklength, ypos));

				tickmarkcount++;
			}

			mLabelFont.Dispose();
		}

		/// <summary>
		/// This is the routine that gets called whenever the Y-axis needs to be laid out.  Script is as follows:
		///		* compute independent and dependent values
		///		* compute layout-related numbers by calling DoLayout() (if we need to)
		///		* repaint and redraw the upper left corner of the widget, where our labels are drawn
		/// </summary>
		protected void RecalcSampleValueLayout()
		{
			DoLayout();

			this.Invalidate(true); // refresh!

			this.UpdateMarks();

			this.UpdateMarkers();

			this.RaiseYAxisChanged(true, true);
		}

		// note that we control much of the computation so we get to be sure that
		//	independent variables are in the proper value ranges and can freely
		//	be readjusted
		private void ComputeIndependents(double inBottomSampleValue)
		{
			double pixelrange = WholeSampleValueRange;
			// WholeSampleValueRange is read before and after the bottom is clipped, and the bottom
			// does not change it, so changeddelta is 0 here and the zoom is kept unless the clip
			// below changes it.
			double oldzoom = mZoomFactor;

			// first, clip the bottom value
			mBottomSampleValue = Math.Max(this.FirstSampleValue, inBottomSampleValue);

			// now, adjust the zoom factor to match the new values, and adjust the top to match
			double changeddelta = ((double)WholeSampleValueRange - pixelrange) / (double)WholeSampleValueRange;
			this.mZoomFactor = mZoomFactor - mZoomFactor * changeddelta; ;
			if (oldzoom == 1)
			{
				mZoomFactor = oldzoom;
			}

			// clip it, can't be too wide
			mZoomFactor = Math.Min(Math.Max(mZoomFactor, 0.0), 1.0);

			// The visible window is zoom × whole range. With a whole range of 200, zoom 0.5 and
			// bottom 50, top would be 150; that is past Last (100), so the window slides down to
			// 0..100 and keeps its size.
			double rangeinframes = WholeSampleValueRange * mZoomFactor;
			mTopSampleValue = mBottomSampleValue + rangeinframes;

			// Now, don't let the value go out of range.
			if (mTopSampleValue > this.mLastSampleValue)
			{
				this.mTopSampleValue = this.mLastSampleValue;
				mBottomSampleValue = mTopSampleValue - rangeinframes;
			}

			this.mDoneSetup = true;
		}

		void DoLayoutLabels()
		{
			String nestring;
			Graphics g;
			ChannelBase chan;

			chan = NominalOMChannel;
			g = this.CreateGraphics();
			this.mTickmarksPerLabel = 30;
			// Tickmarks per label starts at 30, is capped to a quarter of the visible tick count,
			// rounded to a multiple of 5, and kept at least 2. For example, with range 100 and
			// tick width 1 there are 100 ticks, giving 25; a range of 20 gives 5; a range of 8
			// gives 2 → 0 → 2.
			int numtickmarks = (int)(VisibleSampleValueRange / TickmarkWidth);
			this.mTickmarksPerLabel =
				Math.Min(mTickmarksPerLabel, (int)numtickmarks / 4);

			// round to a multiple of 5
			this.mTickmarksPerLabel = (int)Math.Round((double)mTickmarksPerLabel / 5.0);
			this.mTickmarksPerLabel = this.mTickmarksPerLabel * 5;
			// make sure it is always at least 2.
			this.mTickmarksPerLabel = Math.Max(mTickmarksPerLabel, 2);

			this.mMediumTickDelta = 12331;	// something clearly odd. 
			// Later tests override earlier ones. By this point the count is either 2 or a multiple
			// of 5, so at least one test always matches and the placeholder never stays.
			if ((mTickmarksPerLabel % 5) == 0)
			{
				mMediumTickDelta = 5;
			}
			if ((mTickmarksPerLabel % 2) == 0)
			{
				mMediumTickDelta = 2;
			}
			if ((mTickmarksPerLabel % kMinTickmarkPels) == 0)
			{
				mMediumTickDelta = 5;
			}
			if ((mTickmarksPerLabel % 15) == 0)
			{
				mMediumTickDelta = 5;
			}
			if ((mTickmarksPerLabel % 30) == 0)
			{
				mMediumTickDelta = 5;
			}

			this.SuspendLayout();

			double tickvalue = TickmarkWidth * mTickmarksPerLabel;

			// the bottom sample value needs to be in WholeTickVoltageRange.
			double voltage = BottomSampleValue;

			// Snaps the first label to a multiple of the label step. For example, with First -100,
			// bottom -37 and step 25: trunc(63/25)·25 = 50, plus trunc(-100/25)·25 = -100, gives
			// -50. That is below the window but keeps labels on even values.
			mFirstTickSampleValue = (
				Math.Truncate((BottomSampleValue - FirstSampleValue) / tickvalue)
				* tickvalue);

			// tickmark sample is too large, get a nearby tickmark sample on even boundary
			double adjustsample = Math.Truncate(FirstSampleValue / tickvalue) * tickvalue;
			mFirstTickSampleValue += adjustsample;

			if (mFirstTickSampleValue < FirstSampleValue)
			{
				// This value is out of range, so start at the first sample value
				mFirstTickSampleValue = this.FirstSampleValue;
			}

			int markercount = 0;
			this.mLabelWidgets.Clear();

			mLabelFont.Dispose();
			mLabelFont = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Regular, GraphicsUnit.Point);

			for (double tickSample = mFirstTickSampleValue;
				tickSample < TopSampleValue + tickvalue;
				tickSample += tickvalue)
			{
				markercount++;
				int ypos = SampleValueToYPos(tickSample);
				SizeF stringsize = new SizeF();

				// taylor the format to what we have on the screen.
				double samplevalue = tickSample;
				voltage = this.LabelValueForSensor(samplevalue);
				nestring = this.FormatValueStringFromSensor(voltage, chan);

				// get the string size at this font
				float rightx = -1;
				float fsize = FontSize;
				// Shrinks the font one point at a time from FontSize until the label fits between
				// the left edge and the long tickmark, stopping at 8 points even if it still does
				// not fit.
				for (; rightx < 0 && fsize >= 8; fsize--)
				{
					mLabelFont.Dispose();
					mLabelFont = new Font(FontFamily.GenericSansSerif, fsize, FontStyle.Regular, GraphicsUnit.Point);
					stringsize = g.MeasureString(nestring, mLabelFont);

					rightx = mBaseLineXPos - stringsize.Width - this.mMaxTickmarkLength;
				}

				rightx = mBaseLineXPos - stringsize.Width - this.mMaxTickmarkLength;
				// we will right align this string, since it is better visually
				float adjustposition = (float)(0.5 * stringsize.Height);
				Point pos = new Point((int)rightx + 1, (int)(ypos - adjustposition));

				Rectangle rect = new Rectangle(0, 0,
					(int)stringsize.Width,
					(int)stringsize.Height);

				LabelWidget lw = new LabelWidget(nestring, pos, rect.Size);
				lw.FontSize = fsize++;

				mLabelWidgets.Add(lw);
			}

			g.Dispose();

			this.ResumeLayout(false);
			this.Invalidate(true);
		}

		void DrawLabels(Graphics g)
		{
			Brush drawbrush = new SolidBrush(this.mFGColor);

			foreach (LabelWidget lw in this.mLabelWidgets)
			{
				mLabelFont.Dispose();
				mLabelFont = new Font(FontFamily.GenericSansSerif, lw.FontSize, FontStyle.Regular, GraphicsUnit.Point);
				g.DrawString(lw.mText, mLabelFont, drawbrush, lw.mLocation);

			}
		}

		public void DoLayout()
		{
			// Nothing is laid out until the constructor has finished setup and real limits have
			// come in through SetNewSampleValues.
			if (!this.mDoneSetup)
				return;
			if (!this.mRealSampleValuesSet)
				return;

			// The order matters. The scale and window must be current before CalcTickmarkDelta
			// converts spans to pixels, and DoLayoutLabels needs the new TickmarkWidth.
			ComputeScale();

			// we may need to adjust the top and bottom values to match pixel boundaries
			ComputeIndependents(this.BottomSampleValue);

			mBaseLineXPos = this.Width - 1;
			// Long ticks are 10% of the width; at MinimumWidth 85 that is 8 px.
			this.mMaxTickmarkLength = (int)(0.10f * this.Width);

			CalcTickmarkDelta();

			DoLayoutLabels();

			UpdateMarkers();
		}

		private void ComputeScale()
		{
			if (!this.mDoneSetup)
				return;
			if (!this.mRealSampleValuesSet)
				return;

			// compute scale factor, pixels per frame, at 100% zoomFactor
			int availableheight = Math.Max(this.ClientSize.Height - BottomMargin - TopMargin, 1);
			// This is pixels per sample value at zoom 1. For example, height 461 minus 4+4 margins
			// gives 453 px; over -100..100 that is 2.265 px per unit. availableheight is kept at
			// least 1 so a collapsed control never gives a zero or negative scale.
			mScaleFactor = (double)(availableheight) / (double)(WholeSampleValueRange);

			// compute the exact zoomFactor that fits exactly one pixel per frame
			int numzoomsteps = 16;	// arrived at empirically
			// With 453 px this gives 453 / 65535 ≈ 0.0069. SetZoomFactor, CanZoomIn and the
			// zoom-step size all read this value, so it changes whenever the height changes.
			this.mMinZoomFactor = availableheight / (double)((1 << numzoomsteps) - 1);
		}

		private void CalcTickmarkDelta()
		{
			int i;
			ChannelBase chan = NominalOMChannel.OriginChannel;
			double maxseconds = 1.0;	// of tickmarks
			this.TickmarkWidth = 1.0;

			// simply find a waveform tickmark value that corresponds to 
			//	a nice voltage number
			for (i = 0; i < niceNumbers.Length; i++)
			{
				// Spacing is measured as a distance from the sensor's zero output, so an offset in
				// SensorToVoltage does not count as spacing.
				double zerovoltage = this.NominalSensor.SensorToVoltage(0.0, chan);
				double thevoltage = Math.Abs(this.NominalSensor.SensorToVoltage(niceNumbers[i], chan) - zerovoltage);
				double checkforsize = SampleValueToY(thevoltage);
				if (checkforsize >= kMinTickmarkPels)
				{
					maxseconds = thevoltage;
					break;
				}
			}
			this.TickmarkWidth = maxseconds;
		}

		private double LabelValueForSensor(double inVoltsSample)
		{
			double sampvalue = inVoltsSample;
			double result = sampvalue;

			return result;
		}


		private void UpdateMarks()
		{
		}
		#endregion Private support routines

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.Name = "TimeAxis";
			this.Size = new System.Drawing.Size(168, 461);
			this.ResumeLayout(false);
		}
	}
}
