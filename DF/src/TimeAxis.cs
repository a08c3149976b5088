/*
 * Horizontal time ruler control that converts sample times to pixels for a scrollable, zoomable
 * view. It keeps a scroll bar, a zoom slider, three draggable markers and other synchronized axes
 * in step with that view. The view is LeftTime plus VisibleTimeWidth inside FirstTime..LastTime,
 * and ZoomFactor is their ratio; pixel conversion, tick choice and scroll-bar values all derive
 * from these after ComputeScale sets pixels per sample at full zoom-out. Changes go through
 * GoToTime and the protected SetZoomFactor, which clamp the values, run DoLayout, UpdateHScrollBar
 * and UpdateMarkers, and raise TimeAxisChanged; MoveTime and the public SetZoomFactor also
 * announce to SynchManager, whose callback applies another axis's position, zoom or markers here.
 * Controller time ticks drive scope or strip-chart following while data flows, and mouse, wheel,
 * scroll-bar and slider input feed the same paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Base;
using Utilities;
using DF.Properties;
using static DF.DFFeedback;

namespace DF
{
    /// <summary>
    /// Implements ISynchPropertyChangedListener so SynchManager can push position, zoom and marker
    /// changes from another TimeAxis into this one. Mouse, layout and controller handlers are
    /// attached only by PrepForRun, so the owner must call it before the control responds to input.
    /// </summary>
    public class TimeAxis : UserControl, ISynchPropertyChangedListener
    {
        /// <summary>
        /// Repaints the control and its children every 500 ms, but only between the controller's
        /// time-advancing start and stop signals handled in TimeAxis_CDSNewTimeAdvanced.
        /// </summary>
        private Timer mUpdateTimer;
        /// <summary>
        /// Used only as the wheel debounce timer interval, in milliseconds.
        /// </summary>
        private const int mNumDescreteZoomLevels = 100;

        public delegate void TimeAxisChangedEventHandler(object sender, TimeAxisChangedEventArgs e);

        /// <summary>
        /// Data range bounds; SetNewTimes keeps FirstTime at or above zero and LastTime at least
        /// one control width of samples past the new first time.
        /// </summary>
        private SampleTime mFirstTime = new SampleTime(0);
        private SampleTime mLastTime = new SampleTime(10000);
        /// <summary>
        /// LeftTime and VisibleTimeWidth define the view; RightTime is their sum, and ZoomFactor is
        /// VisibleTimeWidth over the whole range.
        /// </summary>
        private SampleTime mLeftTime = new SampleTime(1000);
        private SampleTime mVisibleTimeWidth = new SampleTime(1000);
        /// <summary>
        /// Preferred initial view length, overwritten from preferences in SetupForStartDF.
        /// </summary>
        private double mInitialVisibleTimeMs = 5000;
        /// <summary>
        /// Sample spacing between adjacent ruler ticks, chosen by CalcTickmarkDelta from
        /// nice_numbers.
        /// </summary>
        private SampleTime mTickmarkWidth = new SampleTime(20);
        /// <summary>
        /// Pixels per sample when the whole range is visible, set by ComputeScale; it stays 1.0
        /// until setup completes, because ComputeScale returns early before that.
        /// </summary>
        private double mScaleFactor = 1.0f;
        /// <summary>
        /// Mirrors mScaleFactor: the zoom factor at which one sample covers one pixel, the furthest
        /// zoom-in allowed.
        /// </summary>
        private double mMinZoomFactor = 0.01;
        private bool mInDragTime = false;
        private TimeScrollBar mTimeSB = null;
        private ZoomControl mTimeZoomControl = null;
        /// <summary>
        /// Size of the saved zoom ring, read from preferences once when the field is initialized.
        /// </summary>
        private int mNumSavedZoomLevels = AppPrefs.Get().Prefs.CycleZoomCount;
        private MarkerReadoutPanel mMarkerReadoutWindow = null;
        private int mLeftMargin = 5;
        private int mRightMargin = 5;
        private XMarker mCTI;
        private LeftMarker mIn;
        private RightMarker mOut;
        private bool mShowMarkers = true;
        private bool mLockLRDelta = false;
        /// <summary>
        /// Playback tracking values updated by controller tick events; ScrollToTimeCurrent is where
        /// the stream has reached and ScrollToTimeStop the point past which ticks are ignored.
        /// </summary>
        private SampleTime mScrollToTimeDelta = new SampleTime(1);
        private SampleTime mScrollToTimeStop = new SampleTime(2);
        private SampleTime mScrollToTimeCurrent = new SampleTime(1);
        /// <summary>
        /// When true the view jumps a page at a time as playback leaves it; when false it scrolls
        /// continuously with the playhead.
        /// </summary>
        private bool mScopeMode = true;
        /// <summary>
        /// Fraction of the visible width at which the current time is held during continuous
        /// strip-chart scrolling.
        /// </summary>
        private double mPlayheadRelativePosition = 0.85;
        /// <summary>
        /// Controls in this list are expected to call PaintMarkerTails while they paint, so the
        /// marker lines extend across them.
        /// </summary>
        private List<Control> mMarkerTailControls = null;
        private SampleTime.SampleTimeDisplayFormat mSampleTimeFormat = SampleTime.SampleTimeDisplayFormat.Seconds;
        private TimeImagerInfo mTimeImagerInfo = null;

        /// <summary>
        /// Vertical layout positions in pixels, recomputed from the control height in DoLayout.
        /// </summary>
        private int mBaseLineY = 20;
        private int mLabelY = 10;
        private int mTickmarkY = 20;
        /// <summary>
        /// Every this-many tickmarks is drawn at medium height; set in DoLayoutLabels from the
        /// tickmarks-per-label count.
        /// </summary>
        private int mMediumTickDelta = 2;
        /// <summary>
        /// Tickmarks between labels; recomputed by DoLayoutLabels from how many ticks fit in the
        /// view.
        /// </summary>
        private int mTickmarksPerLabel = 10;
        private SizeF mMaxLabelSize = new Size(5, 5);
        /// <summary>
        /// Time of the first drawn tick and label, aligned to a label grid anchored at FirstTime.
        /// </summary>
        private SampleTime mFirstTickTime = new SampleTime(1);
        private Pen mTickPen = new Pen(mFGColor);
        private Pen mPlayheadPen = new Pen(mFGColor, 3.0f);
        private ToolTip mToolTip = new ToolTip();

        //general event handling
        private bool mInTimeChanged = false;

        //mouse wheeling
        private const int WHEEL_DELTA = 120;
        /// <summary>
        /// Wheel notches accumulated until mTimer fires, so a burst of notches becomes one zoom
        /// step.
        /// </summary>
        private int mWheelTickCount = 0;
        private Timer mTimer = null;
        
        //marker stuff
        private bool mDoingMarkerChanged = false;
        /// <summary>
        /// Hit width and top edge for user marks; DrawUserMarks recomputes both from the height at
        /// each paint, and the mouse handlers hit-test with whatever the last paint set.
        /// </summary>
        private int kMarkerWidth = 30;
        private int kMarkerTopPadding = 160;

        //cycle through zooms
        private int mSavedZoomFactorsIndex = 0;
        /// <summary>
        /// Read position for CycleZoom, kept separate from the write position
        /// mSavedZoomFactorsIndex used by SaveZoomFactorInList.
        /// </summary>
        private int mCurrentZoomFactorsIndex = 0;
        /// <summary>
        /// Ring of zoom factors that CycleZoom steps through; seeded in the constructor and
        /// overwritten by SaveZoomFactorInList.
        /// </summary>
        private double[] mSavedZoomFactors = null;
        /// <summary>
        /// Set by ComputeIndependents; until then DoLayout, ComputeScale and UpdateHScrollBar
        /// return immediately.
        /// </summary>
        private bool mDoneSetup = false;
        /// <summary>
        /// Makes WireInEvents subscribe only once and tells Dispose whether controller events need
        /// removing.
        /// </summary>
        private bool mEventsWired = false;

        //label stuff
        private Font mLabelFont;

        //zoom handling
        private const double kMinZoomFactor = 1E-08;
        /// <summary>
        /// The scroll bar and its marker and leading positions all use a fixed 0..10000 integer
        /// scale.
        /// </summary>
        private const int kSBMaxSize = 10000;  //slider width
        /// <summary>
        /// Zoom factor and left time captured at mouse down; drags apply the total pixel offset to
        /// these rather than accumulating small steps.
        /// </summary>
        private double mMouseDownZoom = 0;
        private SampleTime mMouseDownTime = new SampleTime(0);

        //scroll time management
        private const int kNumScrollTimes = 5;
        private TimeSpan[] mScrollTimes = new TimeSpan[kNumScrollTimes];
        private int mCurrentScrollTime = 0;
        private DateTime mLastScrollTime = new DateTime();

        //random other
        private bool mDoingLayout = false;
        /// <summary>
        /// Cursors are static, loaded from resources by the first PrepForRun call and then shared
        /// by every instance.
        /// </summary>
        private static Cursor mNormalCursor;
        private static Cursor mZoomCursor;
        /// <summary>
        /// Mouse-down position in screen coordinates, so drag offsets stay valid when the pointer
        /// leaves the control.
        /// </summary>
        private Point mScreenMouseDownPos = new Point(0, 0);
        private static Color mFGColor = Color.DarkBlue;
        private static Logger logger = new Logger("TimeAxis");

        /// <summary>
        /// Label text and positions computed by DoLayoutLabels and drawn by DrawLabels.
        /// </summary>
        private LabelWidgetList mLabelWidgets = new LabelWidgetList();

        /// <summary>
        /// Minimum pixel spacing between adjacent ticks; CalcTickmarkDelta picks the first spacing
        /// that reaches it.
        /// </summary>
        const int kMinTickmarkPels = 20;

        private IContainer components = null;

        /// <summary>
        /// Cap on the visible width in seconds; it is multiplied by the sample rate, with any rate
        /// within 100 of 2000 treated as exactly 2000.
        /// </summary>
        public static readonly int MAX_VISIBLE_TIME_SEC = 120;

        /// <summary>
        /// Candidate tick spacings in samples: steps of 1, 2, 4 and 5 per decade up to 5E+14, then
        /// single decades. They are ascending, and CalcTickmarkDelta takes the first wide enough,
        /// so the order matters.
        /// </summary>
        private static double[] nice_numbers = 
        {
            1, 2, 4, 5, 10, 20, 40, 50, 
            100, 200, 400, 500, 1000, 2000, 4000, 5000,
            10000, 20000, 40000, 50000, 100000, 200000, 400000, 500000,
            1E+6, 2E+6, 4E+6, 5E+6,
            1E+7, 2E+7, 4E+7, 5E+7,
            1E+8, 2E+8, 4E+8, 5E+8,
            1E+9, 2E+9, 4E+9, 5E+9,
            1E+10, 2E+10, 4E+10, 5E+10,
            1E+11, 2E+11, 4E+11, 5E+11,
            1E+12, 2E+12, 4E+12, 5E+12,
            1E+13, 2E+13, 4E+13, 5E+13,
            1E+14, 2E+14, 4E+14, 5E+14,
            1E+15, 1E+16, 1E+17, 1E+18
        };

        //---------------------------------------
        //construction
        public TimeAxis()
        {
            // InitUIStuff creates the markers and must run before ResetForNewAcquire, which
            // positions them.
            InitializeComponent();

            InitUIStuff();

            // Seeds the zoom ring with evenly spaced factors, for example 0, 0.25, 0.5 and 0.75
            // when it holds four; a 0 entry is raised to MinZoomFactor by SetZoomFactor when
            // cycled to.
            mSavedZoomFactors = new double[mNumSavedZoomLevels];

            for (int i = 0; i < mNumSavedZoomLevels; i++)
            {
                mSavedZoomFactors[i] = (double)i / (double)mNumSavedZoomLevels;
            }
            // The stored integer preference is cast straight to the display format enum.
            mSampleTimeFormat = (SampleTime.SampleTimeDisplayFormat)AppPrefs.Get().Prefs.SampleTimeFormat;
            // Sets default times and runs the first layout, which is also where the setup flag
            // gets set.
            ResetForNewAcquire();

            // The timer is created here but started only when the controller signals that time is
            // advancing.
            mUpdateTimer = new Timer();
            mUpdateTimer.Interval = 500;
            mUpdateTimer.Tick += new EventHandler(mUpdateTimer_Tick);


        }

        void mUpdateTimer_Tick(object sender, EventArgs e)
        {
            // Invalidating children too keeps the marker controls repainted alongside the ruler
            // while data advances.
            this.Invalidate(true);
        }
        //------------------------------------------
        //time handling
        //----------------------------

        /// <summary>
        /// The first available data sample time
        /// </summary>

        public SampleTime FirstTime
        {
            get { return mFirstTime; }
            private set { mFirstTime = value; }
        }
        /// <summary>
        /// The last available data sample time
        /// </summary>
        public SampleTime LastTime
        {
            get { return mLastTime; }
            private set { mLastTime = value; }
        }
        /// <summary>
        /// The left time of the current view
        /// </summary>
        public SampleTime LeftTime
        {
            get { return mLeftTime; }
            private set { mLeftTime = value; }
        }
        /// <summary>
        /// The right time of the current view
        /// </summary>
        public SampleTime RightTime
        {
            // Derived on each read, so it moves whenever LeftTime or VisibleTimeWidth changes.
            get { return LeftTime + VisibleTimeWidth; }
        }

        /// <summary>
        /// Length of the data range; SetNewTimes keeps it at least the control width in samples, so
        /// dividing by it is safe after that.
        /// </summary>
        public SampleTime WholeTimeWidth
        {
            get { return (LastTime - FirstTime); }
        }

        public SampleTime VisibleTimeWidth
        {
            get { return mVisibleTimeWidth; }

            private set
            {
                // Caps the width at 120 s of samples; a rate of 1990 is snapped to 2000, giving a
                // cap of 240000 samples. Every assignment, including the ZoomFactor setter, passes
                // through this cap.
                mVisibleTimeWidth = SampleTime.Min(value, new SampleTime(MAX_VISIBLE_TIME_SEC * ((Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate)));
            }
        }

        public int EffectiveClientWidth
        {
            // Drawable width between the margins, never below 1 so the scale computed from it
            // stays nonzero.
            get { return Math.Max(ClientSize.Width - LeftMargin - RightMargin, 1); }
        }

        public double InitialVisibleTimeMs
        {
            get { return mInitialVisibleTimeMs; }
            set { mInitialVisibleTimeMs = value; }
        }
        public SampleTime TickmarkWidth
        {
            get { return mTickmarkWidth; }
            private set { mTickmarkWidth = value; }
        }
        public SampleTime FirstGridTime
        {
            get { return mFirstTickTime; }
        }

        public double ZoomFactor
        {
            // Fraction of the whole range that is visible; 5000 visible of 10000 gives 0.5.
            get { return (double)VisibleTimeWidth / (double)WholeTimeWidth; }

            // Goes through the VisibleTimeWidth setter, so the stored factor can come out smaller
            // than the value assigned when the 120 s cap applies.
            set { VisibleTimeWidth = new SampleTime(value * (double)WholeTimeWidth); }
        }

        public double MinZoomFactor
        {
            get { return mMinZoomFactor; }
        }

        public int NumSavedZoomLevels
        {
            get { return mNumSavedZoomLevels; }
            protected set { mNumSavedZoomLevels = value; }
        }

        public int LeftMargin
        {
            get { return mLeftMargin; }
            protected set { mLeftMargin = value; }
        }


        public int RightMargin
        {
            get { return mRightMargin; }
            protected set { mRightMargin = value; }
        }


        public bool InDragTime
        {
            get { return mInDragTime; }
            protected set { mInDragTime = value; }
        }


        public TimeScrollBar TimeSB
        {
            get { return mTimeSB; }
            set
            {
                mTimeSB = value;

                if (mTimeSB != null)
                {
                    // Each assignment of a non-null bar subscribes this axis to that bar's Scroll
                    // event.
                    mTimeSB.Scroll += new ScrollEventHandler(TimeScrollBar_Scroll);
                }
            }
        }
        public ZoomControl TimeZoomControl
        {
            get { return mTimeZoomControl; }

            set
            {
                mTimeZoomControl = value;

                if (mTimeZoomControl != null)
                {
                    // Scroll drives zoom changes while the slider moves; MouseUp saves the settled
                    // zoom into the ring.
                    mTimeZoomControl.Scroll += new ScrollEventHandler(TimeZoomControl_Scroll);
                    mTimeZoomControl.MouseUp += new MouseEventHandler(mTimeZoomControl_MouseUp);
                }
            }
        }

        public MarkerReadoutPanel MarkerReadoutWindow 
        {
            get { return mMarkerReadoutWindow; }
            set { mMarkerReadoutWindow = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowMarkers
        {
            get { return mShowMarkers; }
            set
            {
                // Only the left and right markers and the scroll bar's marker display are toggled;
                // the CTI marker keeps its state.
                mShowMarkers = value;

                if (TimeSB != null)
                {
                    TimeSB.ShowMarkers = value;
                }

                if (mShowMarkers)
                {
                    LM.Enabled = true;
                    RM.Enabled = true;
                }
                else
                {
                    LM.Enabled = false;
                    RM.Enabled = false;
                }
                Invalidate(true);
            }
        }

        public int DataZoomFactor
        {
            // Samples per pixel at the current zoom, rounded and at least 1; at 0.25 pixels per
            // sample this gives 4.
            get { return Math.Max(1, Utilities.Utilities.RoundI((double)XToTime(1))); }

        }

        public bool FullZoomedOut
        {
            // Counts as fully zoomed out when within one minimum-zoom step of 1.
            get { return ZoomFactor >= 1 - MinZoomFactor; }
        }

        public bool FullZoomedIn
        {
            // Compared against the rounded minimum, the smallest factor the protected
            // SetZoomFactor can produce.
            get { return ZoomFactor <= RoundZoomForSubsampling(MinZoomFactor); }
        }

        public XMarker CTI
        {
            get { return mCTI; }
        }

        public LeftMarker LM
        {
            get { return mIn; }
        }


        public RightMarker RM
        {
            get { return mOut; }
        }

        public bool LockLRDelta
        {
            get { return mLockLRDelta; }
            set
            {
                mLockLRDelta = value;
                // The lock bar painted between the markers depends on this flag, hence the
                // repaint.
                Invalidate();
            }
        }

        //child controls whose tails should get painted by the TimeAxis during paint
        public List<Control> MarkerTailControls
        {
            get { return mMarkerTailControls; }
        }

        //day/time support
        public TimeImagerInfo TimeImagerInfo
        {
            get { return mTimeImagerInfo; }
            set { mTimeImagerInfo = value; }
        }

        public SampleTime ScrollToTimeDelta
        {
            get { return mScrollToTimeDelta; }
            protected set { mScrollToTimeDelta = value; }
        }

        public SampleTime ScrollToTimeStop
        {
            get { return mScrollToTimeStop; }
            protected set { mScrollToTimeStop = value; }
        }

        public SampleTime ScrollToTimeCurrent
        {
            get { return mScrollToTimeCurrent; }
            protected set { mScrollToTimeCurrent = value; }
        }

        public bool ScopeMode
        {
            get { return mScopeMode; }
            set { mScopeMode = value; }
        }

        public double PlayheadRelativePosition
        {
            get { return mPlayheadRelativePosition; }
            set { mPlayheadRelativePosition = value; }
        }

        public SampleTime.SampleTimeDisplayFormat SampleTimeFormat
        {
            get { return mSampleTimeFormat; }

            set
            {
                // Persisted to preferences immediately; tick spacing and label text depend on the
                // format, so layout, scroll bar, markers, readouts and the readout window are all
                // rebuilt.
                mSampleTimeFormat = value;
                AppPrefs.Get().Prefs.SampleTimeFormat = (int)value;

                // Reapplies the current range without its own update step so the explicit update
                // calls below run once.
                SetNewTimes(FirstTime, LastTime, false);
                DoLayout();
                UpdateHScrollBar();
                UpdateMarkers();
                Invalidate(true);
                RaiseUpdateReadouts();
                if(MarkerReadoutWindow != null)
                {
                    MarkerReadoutWindow.UpdateDisplay();
                }
            }
        }

        #region Events
        public event TimeAxisChangedEventHandler TimeAxisChanged;
        public void OnTimeAxisChanged(object sender, TimeAxisChangedEventArgs e)
        {
            // Reentrancy guard: a change raised by a handler while this event is still being
            // delivered is dropped.
            if (mInTimeChanged)
            {
                return;
            }

            mInTimeChanged = true;
            if (TimeAxisChanged != null)
            {
                TimeAxisChanged(this, e);
            }
            mInTimeChanged = false;

        }
        protected void RaiseTimeAxisChanged(bool inTimeChanged, bool inZoomChanged, SampleTime inDelta)
        {
            // The delta carries how far LeftTime moved, for listeners that shift content instead
            // of recomputing it.
            TimeAxisChangedEventArgs te = new TimeAxisChangedEventArgs(inTimeChanged, inZoomChanged, true);
            te.mDeltaTime = inDelta;
            OnTimeAxisChanged(this, te);

        }

        protected void RaiseTimeAxisChanged(bool inTimeChanged, bool inZoomChanged)
        {
            TimeAxisChangedEventArgs te = new TimeAxisChangedEventArgs(inTimeChanged, inZoomChanged, true);
            OnTimeAxisChanged(this, te);
        }

        protected void RaiseUpdateReadouts()
        {
            // Neither time nor zoom is flagged; listeners only refresh their readouts.
            TimeAxisChangedEventArgs te = new TimeAxisChangedEventArgs(false, false, true);
            OnTimeAxisChanged(this, te);
        }

        protected void RaiseTimeAxisMarkerChanged(XMarker inMarker)
        {
            // Carries the marker that changed instead of time or zoom flags.
            TimeAxisChangedEventArgs te = new TimeAxisChangedEventArgs(inMarker);
            OnTimeAxisChanged(this, te);

        }


        #endregion
        //--------------------------------------------------------------------------------
        //location handling
        //-----------------
        /// <summary>
        /// Convert a sample time offset into an x distance offset in pixels
        /// </summary>
        /// <param name="t">time offset in samples</param>
        /// <returns></returns>
        public virtual int TimeToX(SampleTime t)
        {
            // Pixels per sample at this zoom is mScaleFactor / ZoomFactor; with 600 px over 60000
            // samples (scale 0.01) and zoom 0.1, 1000 samples map to 100 px.
            return Utilities.Utilities.RoundI(mScaleFactor * (double)t / ZoomFactor);
        }

        //convert a time to an x position, with all scrolling etc.
        public virtual int TimeToXPos(SampleTime t)
        {
            // Offset from the view's left edge, shifted right by the left margin.
            return TimeToX(t - LeftTime) + LeftMargin;
        }
        public virtual SampleTime XToTime(int x)
        {
            // Inverse of TimeToX: pixels divided by pixels per sample at the current zoom.
            return new SampleTime((x / mScaleFactor) * ZoomFactor);
        }

        public virtual SampleTime XPosToTime(int x)
        {
            // The left edge is converted to a whole pixel count before the offset is added, so the
            // result carries that rounding; the left margin is removed from x first.
            int delta = x - LeftMargin;
            int leftSample = TimeToX(LeftTime);

            return XToTime(leftSample + delta);
        }

        public void SetNewTimes(SampleTime inNewFirstTime, SampleTime inNewLastTime, bool inDoUpdate)
        {
            //save off where we are if we are close to full
            bool wasFullZoomedOut = (ZoomFactor > 0.95);
            int w = Size.Width;
            // LastTime is kept at least one sample per pixel of control width past the requested
            // first time; with width 619, a range of 100 to 300 becomes 100 to 719.
            SampleTime minTime = inNewFirstTime + new SampleTime(w);
            FirstTime = SampleTime.Max(inNewFirstTime, new SampleTime(0));
            LastTime = SampleTime.Max(inNewLastTime, minTime); //don't allow empty ranges

            // Also shrinks a view that is wider than the new range.
            if ((VisibleTimeWidth > WholeTimeWidth) || wasFullZoomedOut)
            {
                VisibleTimeWidth = WholeTimeWidth;
            }

            // Callers passing false, such as the SampleTimeFormat setter, run the update steps
            // themselves.
            if (inDoUpdate)
            {
                DoLayout();
                UpdateHScrollBar();
                UpdateMarkers();
                Invalidate();
                RaiseTimeAxisChanged(true, true);
            }
        }

        protected virtual void GoToTime(SampleTime inNewTime, bool inDrag, bool inForceUpdate)
        {
            //don't scroll past the end if there is a subsampledata
            SampleTime streamEndTime = WholeTimeWidth - VisibleTimeWidth + FirstTime;

            SampleTime t = inNewTime;
            // Clamped into FirstTime..streamEndTime, then capped at streamEndTime once more.
            SampleTime res = Utilities.Utilities.Clamp<SampleTime>(t, FirstTime, streamEndTime);
            res = SampleTime.Min(res, streamEndTime);

            // Forcing lets callers refresh layout and notify listeners even when LeftTime does not
            // change.
            if (inForceUpdate || res != LeftTime)
            {
                SampleTime delta = res - LeftTime;
                LeftTime = res;

                DoLayout();
                UpdateHScrollBar();

                // During a mouse drag the control and its children are repainted immediately on
                // each move.
                if (InDragTime)
                {
                    Invalidate(true);
                }

                // Raised locally only; MoveTime adds the SynchManager announcement for other axes.
                RaiseTimeAxisChanged(true, false, delta);
                UpdateZoomReadouts();
            }
        }

        //do a synchronized time move
        public virtual void MoveTime(SampleTime inNewTime, bool inDrag, bool inForceUpdate)
        {
            // The local move comes first so LeftTime is final before other axes copy it in their
            // synch callback.
            GoToTime(inNewTime, inDrag, inForceUpdate);

            TimeAxisChangedEventArgs tpargs = new TimeAxisChangedEventArgs(true, false, true);
            SynchManager.Get().AnnounceSynchPropertyChanged(this,
                                                            SynchManager.ESynchProperty.eSPTimeAxisPosition,
                                                            tpargs);
            Invalidate(true);
        }


        public virtual void SetZoomFactor(double inNewZoomFactor, bool inDrag, SampleTime inCenterTime, bool inSaveZoom)
        {
            //center on the given time if visible
            //otherwise center on the middle of the view
            SampleTime center = inCenterTime;

            // RightTime itself counts as outside here, unlike IsTimeVisible, which includes it.
            if (!(inCenterTime >= LeftTime && inCenterTime < RightTime))
            {
                center = LeftTime + (VisibleTimeWidth / 2);
            }

            // Keeps the center time at the same fraction of the view: with LeftTime 1000, width
            // 2000 and center 1500, oplace is 0.25, and at a new width of 1000 the left edge
            // becomes 1250.
            double oplace = ((double)(center - LeftTime)) / (double)VisibleTimeWidth;
            // The protected overload clamps, rounds and sets the width without layout; the forced
            // GoToTime below performs the layout and notification.
            SetZoomFactor(inNewZoomFactor, inDrag, inSaveZoom, false);

            double lpsf = (oplace * (double)VisibleTimeWidth);
            SampleTime newLeft = new SampleTime((double)center - lpsf);

            //don't drag while playing in strip chart mode
            if (DFController.Get().DataFlowing && DFController.Get().ChartPlotterMode)
            {
                newLeft = DFController.Get().CurrentDFTime;
            }

            GoToTime(newLeft, inDrag, true);
            Invalidate(true);
            UpdateMarkers();

            // Both zoom and position are announced because the left edge usually moves along with
            // the zoom.
            TimeAxisChangedEventArgs tpargs = new TimeAxisChangedEventArgs(true, true, true);
            SynchManager.Get().AnnounceSynchPropertyChanged(this,
                                                            SynchManager.ESynchProperty.eSPTimeAxisZoom,
                                                            tpargs);

            SynchManager.Get().AnnounceSynchPropertyChanged(this,
                                                            SynchManager.ESynchProperty.eSPTimeAxisPosition,
                                                            tpargs);
        }


        protected virtual void SetZoomFactor(double inNewZoomFactor, bool indrag, bool inSaveZoom, bool inDoUpdate)
        {
            //note: to allow objects to be the same size as
            // a pixel, lowered the threshold for zooming in
            // to be the width of one sample
            //clamp the zoom factor to be between zooming in as far as possible and 1

            double newZoomFactor = 0.0f;
            // Clamped to MinZoomFactor..1, then rounded to a whole number of samples per pixel.
            newZoomFactor = Math.Max(inNewZoomFactor, MinZoomFactor);
            newZoomFactor = Math.Min(newZoomFactor, 1);
            newZoomFactor = RoundZoomForSubsampling(newZoomFactor);

            // Returns early when the rounded factor equals the current one, so neither the update
            // steps nor the readout refresh run.
            if (newZoomFactor == ZoomFactor)
            {
                return;
            }

            // Written as a width so the 120 s cap still applies.
            VisibleTimeWidth = new SampleTime(newZoomFactor * (double)WholeTimeWidth);

            // Classifies the visible span in seconds for the controller: over 300 s is Huge, over
            // 120 s Long, under 1 s Tiny, otherwise Typical, using the same 2000-snapped rate.
            if ((double)VisibleTimeWidth > ((Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate) * 300)
            {
                DFController.Get().TimeVisible = DFController.EFuzzyTimeInterval.Huge;
            }
            else if ((double)VisibleTimeWidth > ((Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate) * 120)
            {
                DFController.Get().TimeVisible = DFController.EFuzzyTimeInterval.Long;
            }
            else if ((double)VisibleTimeWidth < ((Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate) * 1)
            {
                DFController.Get().TimeVisible = DFController.EFuzzyTimeInterval.Tiny;
            }
            else
            {
                DFController.Get().TimeVisible = DFController.EFuzzyTimeInterval.Typical;
            }

            if (inSaveZoom)
            {
                SaveZoomFactorInList(ZoomFactor);
            }

            // Re-clamps LeftTime at or above FirstTime after the width change.
            ComputeIndependents(LeftTime);

            if (inDoUpdate)
            {
                DoLayout();
                UpdateHScrollBar();
                UpdateMarkers();
                Invalidate(true);
                RaiseTimeAxisChanged(false, true);
            }

            //let anyone who cares (such at the zoom indicator know)
            UpdateZoomReadouts();
        }

        private void UpdateZoomReadouts()
        {
            if (MarkerReadoutWindow != null)
            {
                MarkerReadoutWindow.UpdateDisplay();
            }

            // The tooltip shows the visible width as a duration and the tick spacing as a
            // formatted time.
            StringBuilder sb = new StringBuilder();
            sb.Append("Width: ");
            sb.AppendLine(FormatTimeStringRel(RightTime - LeftTime));
            sb.Append("Per division");
            sb.Append(": ");
            sb.Append(FormatTimeString(TickmarkWidth));
            
            mToolTip.SetToolTip(this, sb.ToString());

        }

        //set correct times at start of DF
        public void SetupForStartDF(bool inSetZoom)
        {
            //init zoom factor from the preferred initial visible time
            InitialVisibleTimeMs = 1000.0 * Base.AppPrefs.Get().Prefs.InitialZoomSec;

            // The range update runs layout and notifies before the position and optional width are
            // applied.
            SetNewTimes(DFController.Get().FirstAvailableTime,
                        DFController.Get().LastAvailableTime, true);

            // Forced so listeners are notified even if LeftTime is already at the current time.
            GoToTime(DFController.Get().CurrentDFTime, false, true);

            if (inSetZoom)
            {
                // Sets the width directly without zoom rounding; at 2000 samples per second and
                // 5000 ms this is 10000 samples, still subject to the 120 s cap.
                VisibleTimeWidth = new SampleTime((InitialVisibleTimeMs / 1000) * ((Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate));
            }

            Invalidate(true);
        }

        public void UpdateForStopDF()
        {
            if (TimeSB != null)
            {
                // Puts the scroll bar's leading position at the end of its scale once data stops.
                TimeSB.LeadingTimeLocation = kSBMaxSize;
            }

            // The range now ends at the controller's current time rather than its last available
            // time.
            SetNewTimes(DFController.Get().FirstAvailableTime,
                        DFController.Get().CurrentDFTime, true);
        }



        private double RoundZoomForSubsampling(double inNewZoomFactor)
        {
            int newZoomSSRatio = 0;
            double newZoomFactor = inNewZoomFactor;
            //if we are doing data subsampling 
            //then the new time width needs to be modulo
            //the subampling rate
            ComputeScale();

            // Guards the division below; a zero scale or zero factor returns the minimum.
            if ((mScaleFactor * newZoomFactor) == 0)
            {
                return MinZoomFactor;
            }

            // Rounds to a whole number of samples per pixel: with scale 0.01 (600 px over 60000
            // samples), 0.0537 becomes round(5.37) = 5, so 0.05, a width of 3000 samples; ratios
            // rounding to 0 come back as MinZoomFactor.
            newZoomSSRatio = Utilities.Utilities.RoundI(newZoomFactor / mScaleFactor);

            newZoomFactor = mScaleFactor * newZoomSSRatio;

            return Math.Max(newZoomFactor, MinZoomFactor);
        }

        //use this when its important to have a zoomfactor saved on the list
        public virtual void ZoomToFit(SampleTime inNewLeftTime, SampleTime inNewRightTime, bool inSaveZoom)
        {
            // Factor that makes the requested span fill the view, before rounding.
            double newZoom = (double)(inNewRightTime - inNewLeftTime) / (double)(LastTime - FirstTime);
            newZoom = RoundZoomForSubsampling(newZoom);

            // Applies the zoom with layout and saving, then MoveTime positions the left edge and
            // announces the position.
            SetZoomFactor(newZoom, false, true, true);

            MoveTime(inNewLeftTime, false, true);

            //Notify everybody
            TimeAxisChangedEventArgs tpargs = new TimeAxisChangedEventArgs(false,
                                                                            true,
                                                                            true);

            // Zoom is announced separately here since MoveTime announces only position.
            SynchManager.Get().AnnounceSynchPropertyChanged(this,
                                                            SynchManager.ESynchProperty.eSPTimeAxisZoom,
                                                            tpargs);

            if (inSaveZoom)
            {
                SaveZoomFactorInList(ZoomFactor);
            }

            RaiseTimeAxisChanged(true, true);
        }

        //stack of saved zoom levels
        //this controls the order in which the zoom levels are cycled thru
        public virtual void SaveZoomFactorInList(double inZoomFactor)
        {
            // Overwrites the oldest slot; the index wraps at NumSavedZoomLevels so the ring keeps
            // a fixed size.
            mSavedZoomFactors[mSavedZoomFactorsIndex] = inZoomFactor;

            mSavedZoomFactorsIndex++;
            if (mSavedZoomFactorsIndex >= NumSavedZoomLevels)
            {
                mSavedZoomFactorsIndex = 0;
            }
        }

        //calc required zoom factor to display data at the give zoom resolution
        public double CalcZoomFactorFromDataZoom(int inDataZoomFactor)
        {
            double newVisTime = MinZoomFactor;
            double newZoomFactor = 0;

            // n samples per pixel corresponds to n times the one-sample-per-pixel factor; with
            // scale 0.01, n = 4 gives 0.04.
            newVisTime = (mScaleFactor * inDataZoomFactor) / 1.0;

            newZoomFactor = RoundZoomForSubsampling(newVisTime);

            return newZoomFactor;
        }

        //bumps and redraws to a new, based on an amount that over sampling is needed
        public void BumpDataZoomFactor(bool inUp, int inAmount)
        {
            // Works in samples per pixel: raising it zooms out, lowering it zooms in, and it never
            // goes below 1.
            int newDataZoom = DataZoomFactor;

            if (inUp)
            {
                newDataZoom += inAmount;
            }
            else
            {
                newDataZoom -= inAmount;
            }

            newDataZoom = Math.Max(newDataZoom, 1);

            // Zooms around the CTI marker's time if it is visible, otherwise around the middle of
            // the view, and saves the result in the ring.
            SetZoomFactor(CalcZoomFactorFromDataZoom(newDataZoom), false, CTI.Time, true);
        }

        //move by one screenfull
        public void MoveOneScreen(bool inForward)
        {
            // Steps 90% of a screen so 10% of the previous view stays in sight.
            SampleTime stepSize = VisibleTimeWidth * 0.9;

            if (inForward)
            {
                MoveTime(LeftTime + stepSize, false, true);
            }
            else
            {
                MoveTime(LeftTime - stepSize, false, true);
            }
        }

        public void CycleZoom()
        {
            // Reads and advances the cycle index, wrapping to 0 at the ring size.
            double newZoom = mSavedZoomFactors[mCurrentZoomFactorsIndex++];

            if (mCurrentZoomFactorsIndex >= NumSavedZoomLevels)
            {
                mCurrentZoomFactorsIndex = 0;
            }

            // Cycling does not save the zoom back, so the ring contents are left unchanged.
            SetZoomFactor(newZoom, false, CTI.Time, false);
        }


        public bool IsTimeVisible(SampleTime inTime)
        {
            // Inclusive at both ends.
            return (LeftTime <= inTime) && (inTime <= RightTime);
        }

        #region UIstuff

        private void InitUIStuff()
        {
            // 11-pixel label font; DoLayoutLabels measures its label size with it.
            mLabelFont = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Regular, GraphicsUnit.Pixel);

            // Double-buffered user painting avoids flicker during drags and playback repaints.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            mToolTip.AutoPopDelay = 3000;
            mToolTip.InitialDelay = 1000;
            mToolTip.ReshowDelay = 500;
            mToolTip.ShowAlways = true;
            mToolTip.SetToolTip(this, "Time Axis");

            mMarkerTailControls = null;
            mMarkerTailControls = new List<Control>();

            // Markers are child controls created here and positioned by ResetMarkers; their change
            // handlers are attached later in WireInEvents.
            mCTI = new XMarker(this);
            Controls.Add(mCTI);

            mIn = new LeftMarker(this);
            Controls.Add(LM);

            mOut = new RightMarker(this);
            Controls.Add(RM);

            ResetMarkers();
            UpdateMarkers();
        }

        /// <summary>
        /// Returns true in every case.
        /// </summary>
        public bool PrepForRun()
        {
            if (!DesignMode)
            {
                // Skipped in the designer, where the controller's times are not read.
                FirstTime = DFController.Get().FirstAvailableTime;
                LastTime = DFController.Get().LastAvailableTime;
            }

            // The handlers are subscribed on the first call only, so calling PrepForRun again does
            // not attach them twice.
            WireInEvents();

            // Cursors are static, so only the first instance reaching this loads them and sets its
            // own cursor; other instances receive them from the mouse handlers.
            if (mNormalCursor == null)
            {
                mNormalCursor = new Cursor(new MemoryStream(DF.Properties.Resources.drag_lfrt));
                mZoomCursor = new Cursor(new MemoryStream(DF.Properties.Resources.ZoomHoriz));
                this.Cursor = mNormalCursor;
            }

            return true;
        }
      
        //reset to canned positions
        private void ResetMarkers()
        {
            //part over
            int w = Size.Width / 4;

            // Places markers at quarter points: with width 619, w is 154, so LM sits at x 154, CTI
            // at 308 and RM at 462.
            CTI.Location = new Point((2 * w), 2 + CTI.VerticalOffset);
            // The CTI takes the middle time of the view, while LM and RM take times from their
            // pixel positions.
            CTI.Time = LeftTime + (VisibleTimeWidth / 2);
            CTI.Size = new Size(15, CTI.Height);
            CTI.Enabled = true;
            CTI.ID = "C";
            CTI.Pinned = false;

            LM.Location = new Point((int)w, 2 + LM.VerticalOffset);
            LM.Time = XPosToTime(w);
            LM.Size = new Size(15, LM.Height);
            LM.ID = "L";
            // LM and RM are pinned and the CTI is not.
            LM.Pinned = true;
            LM.Enabled = true;

            RM.Location = new Point((int)w * 3, 2 + RM.VerticalOffset);
            RM.Time = XPosToTime(w * 3);
            RM.Size = new Size(15, RM.Height);
            RM.ID = "R";
            RM.Pinned = true;
            RM.Enabled = true;

            UpdateMarkers();
        }
        private void WireInEvents()
        {
            if (mEventsWired)
                return;
            mEventsWired = true;
            // Mouse and layout handlers are attached only here, so the control ignores input until
            // PrepForRun runs.
            Layout += new LayoutEventHandler(TimeAxis_Layout);
            MouseDown += new MouseEventHandler(TimeAxis_MouseDown);
            MouseMove += new MouseEventHandler(TimeAxis_MouseMove);
            MouseUp += new MouseEventHandler(TimeAxis_MouseUp);
            MouseWheel += new MouseEventHandler(TimeAxis_MouseWheel);

            CTI.MarkerChanged += new XMarker.MarkerChangedEventHandler(Any_MarkerChanged);
            LM.MarkerChanged += new XMarker.MarkerChangedEventHandler(Any_MarkerChanged);
            RM.MarkerChanged += new XMarker.MarkerChangedEventHandler(Any_MarkerChanged);

            // Controller subscriptions are removed again in Dispose.
            DFController.Get().TimeTick += new DFController.TimeTickEventDelegate(TimeMaster_TimeTick);
            DFController.Get().CDSNewTimeAdvanced +=new DFController.CDSTimeAdvancedEventDelegate(TimeAxis_CDSNewTimeAdvanced);

            DFController.Get().DFFeedbackBlock.UserMarkerChanged += new UserMarkerEvent(DFFeedbackBlock_UserMarkerChanged);
        }

        void DFFeedbackBlock_UserMarkerChanged(object sender, UserMarkerEventArgs e)
        {
            // Repaints so added or edited user marks appear immediately.
            this.Invalidate(true);
        }

        //synching
        public void SynchToProperty(SynchManager.ESynchProperty inProperty)
        {
            // Avoids registering twice for the same property.
            if (SynchManager.Get().IsSunkToProperty(this, inProperty))
            {
                return;
            }

            SynchManager.Get().SynchToProperty(this, inProperty);
        }

        public void UnsynchFromProperty(SynchManager.ESynchProperty inProperty)
        {
            SynchManager.Get().UnsynchFromProperty(this, inProperty);
        }

        protected void TimeAxis_CDSNewTimeAdvanced(object sender, DFController.TimeAdvancedEventArgs e)
        {
            // The repaint timer runs only between the start and stop signals.
            switch (e.State)
            {
                case DFController.ETimeAdvancedState.eTAStarting:
                    mUpdateTimer.Start();
                    break;
                case DFController.ETimeAdvancedState.eTAStopping:
                    mUpdateTimer.Stop();
                    // On stop, a forced move to the current left edge re-clamps the view and
                    // notifies listeners.
                    GoToTime(LeftTime, false, true);
                    break;
            }
        }
        void ISynchPropertyChangedListener.SynchPropertyChangedCB(ISynchPropertyChangedListener inNewSyncher,
                                                                    SynchManager.ESynchProperty inSynchProperty,
                                                                    EventArgs inArgs)
        {
            // Skips announcements that originated from this axis.
            if (inNewSyncher == this)
            {
                return;
            }

            switch (inSynchProperty)
            {
                case SynchManager.ESynchProperty.eSPTimeAxisPosition:
                    {
                        // The announcer is read as a TimeAxis; its left time is applied with a
                        // forced local move, which is not re-announced.
                        TimeAxis t = inNewSyncher as TimeAxis;

                        GoToTime(t.LeftTime, false, true);
                        Invalidate();
                    }
                    break;

                case SynchManager.ESynchProperty.eSPTimeAxisZoom:
                    {
                        TimeAxis t = inNewSyncher as TimeAxis;
                        // Uses the protected overload, so the zoom is applied with layout but
                        // neither saved to the ring nor announced again.
                        SetZoomFactor(t.ZoomFactor, false, false, true);
                        Invalidate();
                    }
                    break;

                case SynchManager.ESynchProperty.eSPLRMarkers:
                    {
                        TimeAxis t = inNewSyncher as TimeAxis;

                        // Copies the other axis's left and right marker times.
                        LM.Time = t.LM.Time;
                        RM.Time = t.RM.Time;
                    }
                    break;

                case SynchManager.ESynchProperty.eSPCTIMarker:
                    {
                        TimeAxis t = inNewSyncher as TimeAxis;

                        // The drag state is copied along with the time so the CTI here mirrors an
                        // in-progress drag.
                        CTI.InDrag = t.CTI.InDrag;
                        CTI.Time = t.CTI.Time;
                    }
                    break;

                // Vertical-axis properties are not handled by a time axis.
                case SynchManager.ESynchProperty.eSPPOCVerticalScroll:
                case SynchManager.ESynchProperty.eSPYAxisPosition:
                case SynchManager.ESynchProperty.eSPYaxisZoom:
                case SynchManager.ESynchProperty.eSPYMarkers:

                case SynchManager.ESynchProperty.eSPLast:
                default:
                    break;
            }
        }
        #endregion


        #region Algorithms
        //--------------------------------------------------------------------
        //support routines
        //--------------------------------------------------------------------
	 private void TimeMaster_TimeTick(object sender, DFController.TimeTickEventArgs e)
        {
            DFController dfc = DFController.Get();

            switch(e.mTickType)
            {
                // At the start of ticks the tracking bounds come from the controller and the view
                // is reset to its start state without changing the zoom.
                case DFController.ETimeTickFunction.eTTStartTicks:
                    ScrollToTimeStop = dfc.LastAvailableTime;
                    ScrollToTimeCurrent = e.mNewCurrentTickTime;
                    ScrollToTimeDelta = e.mNewCurrentTickTime;
                    SetupForStartDF(false);
                    Invalidate(true);
                    break;

                case DFController.ETimeTickFunction.eTTTick:

                    // Ticks past the stop time are ignored.
                    if (ScrollToTimeCurrent > ScrollToTimeStop)
                    {
                        //we are done
                        return;
                    }

                    // The view follows ticks only in chart plotter mode.
                    if (dfc.ChartPlotterMode)
                    {
                        if (ScopeMode)
                        {
                            // Scope mode pages: when a tick falls outside the view, the left edge
                            // jumps to the tick time, provided that time lies inside the data
                            // range.
                            if ((e.mNewCurrentTickTime > RightTime) ||
                                (e.mNewCurrentTickTime < LeftTime))
                            {
                                if ((e.mNewCurrentTickTime >= FirstTime) &&
                                    (e.mNewCurrentTickTime <= LastTime))
                                {
                                    MoveTime(e.mNewCurrentTickTime, false, true);
                                }
                            }

                            ScrollToTimeCurrent = e.mNewCurrentTickTime;
                        }
                        else
                        {
                            // Strip mode holds the tick at PlayheadRelativePosition of the width:
                            // with width 2000 and 0.85, tick 10000 puts the left edge at 8300.
                            SampleTime shifts = VisibleTimeWidth * PlayheadRelativePosition;
                            GoToTime(e.mNewCurrentTickTime - shifts, true, false);
                            ScrollToTimeCurrent = e.mNewCurrentTickTime;
                        }

                        if (TimeSB != null)
                        {
                            // Leading position on the 0..10000 scale: with FirstTime 0, whole
                            // width 20000 and current 5000, this is 2500.
                            TimeSB.LeadingTimeLocation =
                                (int)(kSBMaxSize * (double)(ScrollToTimeCurrent - FirstTime) / (double)WholeTimeWidth);

                            TimeSB.Invalidate();
                        }
                    }

                        break;
                case DFController.ETimeTickFunction.eTTStopTicks:
                            break;
                
            }
        }

        private void TimeAxis_MouseWheel(object sender, MouseEventArgs e)
        {
            // Created on the first wheel event and reused afterwards.
            if (mTimer == null)
            {
                mTimer = new Timer();

                mTimer.Interval = mNumDescreteZoomLevels;
                mTimer.Tick += new EventHandler(mTimer_Tick);
            }

            // One notch is 120 units; integer division drops partial notches, so a delta of 60
            // adds nothing.
            int lin = e.Delta / WHEEL_DELTA;

            ((HandledMouseEventArgs)e).Handled = true;

            mWheelTickCount += lin;

            // The timer is not restarted while running, so notches arriving within 100 ms of the
            // first are combined into one step.
            if (!mTimer.Enabled)
            {
                mTimer.Start();
            }
        }

        private void mTimer_Tick(object sender, EventArgs e)
        {
            // A positive count raises samples per pixel (zoom out) and a negative one lowers it,
            // by the number of notches.
            BumpDataZoomFactor(mWheelTickCount > 0, Math.Abs(mWheelTickCount));
            mWheelTickCount = 0;
            mTimer.Stop();
        }

        private void Any_MarkerChanged(object sender, MarkerChangedEventArgs e)
        {
            XMarker tm = sender as XMarker;

            // Guard against reentry, because adjusting the other marker below can raise
            // MarkerChanged again.
            if (mDoingMarkerChanged)
            {
                return;
            }

            mDoingMarkerChanged = true;

            if ((e.mState == XMarker.EXMarkerState.eDoingDrag) || e.mState == XMarker.EXMarkerState.eTimeChanging)
            {
                // Keeps RM at least one sample right of LM: if LM is dragged to 500 while RM is at
                // 500, RM is dragged to 501; the RM branch mirrors this for LM.
                if ((tm == LM) && (RM.Time <= LM.Time + SampleTime.One))
                {
                    RM.DragTo(LM.Time + SampleTime.One);
                }
                if ((tm == RM) && (LM.Time >= RM.Time - SampleTime.One))
                {
                    LM.DragTo(RM.Time - SampleTime.One);
                }

                // With the lock on, the other marker moves by the same delta so their spacing
                // stays fixed.
                if (LockLRDelta)
                {
                    if (tm == LM)
                    {
                        RM.Time += e.mDeltaTime;
                    }
                    else if (tm == RM)
                    {
                        LM.Time += e.mDeltaTime;
                    }

                    Invalidate();
                }

                //don't allow zero width cut region
                if (LM.Time == RM.Time)
                {
                    // Breaks a tie by moving whichever marker can move: RM up when both sit at
                    // zero, otherwise LM down.
                    if (LM.Time == SampleTime.Zero)
                    {
                        RM.Time += SampleTime.One;
                    }
                    else
                    {
                        LM.Time -= SampleTime.One;
                    }
                }
            }

            // Only the end of a drag raises a time change.
            if (e.mState == XMarker.EXMarkerState.eEndDrag)
            {
                RaiseTimeAxisChanged(true, false);
            }

            if (MarkerReadoutWindow != null)
            {
                MarkerReadoutWindow.UpdateDisplay();
                RaiseUpdateReadouts();
            }


            // Left and right markers are synchronized as a pair, the CTI separately.
            if (tm == LM || tm == RM)
            {
                SynchManager.Get().AnnounceSynchPropertyChanged(this,
                                                                SynchManager.ESynchProperty.eSPLRMarkers,
                                                                e);
            }
            if (tm == CTI)
            {
                SynchManager.Get().AnnounceSynchPropertyChanged(this,
                                                                SynchManager.ESynchProperty.eSPCTIMarker,
                                                                e);
            }


            // The marker-changed event is raised for drag phases and time changes only.
            if (e.mState == XMarker.EXMarkerState.eDoingDrag
                || e.mState == XMarker.EXMarkerState.eStartDrag
                || e.mState == XMarker.EXMarkerState.eEndDrag
                || e.mState == XMarker.EXMarkerState.eTimeChanging)
            {
                RaiseTimeAxisMarkerChanged(tm);
            }

            mDoingMarkerChanged = false;
        }

        private void UpdateScrollingParams()
        {
            DateTime now = DateTime.Now;

            //save off this time and move to next index
            mScrollTimes[mCurrentScrollTime] = now - mLastScrollTime;
            mLastScrollTime = now;
            mCurrentScrollTime = (mCurrentScrollTime + 1) % kNumScrollTimes;

            //average up all the times
            TimeSpan totalTime = new TimeSpan();
            TimeSpan averageTime = new TimeSpan();

            for (int i = 0; i < kNumScrollTimes; i++)
            {
                totalTime += new TimeSpan(mScrollTimes[i].Ticks);
            }

            averageTime = new TimeSpan(totalTime.Ticks / kNumScrollTimes);

            DateTime dtAve = new DateTime(averageTime.Ticks);
        }

        //--------------------------------------------------------------------
        //event handlers
        //--------------------------------------------------------------------
        private void TimeAxis_MouseDown(object sender, MouseEventArgs e)
        {
            //setup weirdness for control-zooming offscreen
            mScreenMouseDownPos = this.Parent.PointToScreen(e.Location);

            // Zoom and left time are captured so MouseMove can apply total offsets from this
            // point.
            mMouseDownZoom = ZoomFactor;
            mMouseDownTime = LeftTime;

            //if control, cursor zooming
            if (ModifierKeys == Keys.Control)
            {
                // With Control held only the cursor changes here; zooming happens in MouseMove.
                Cursor = mZoomCursor;
                return;
            }
            //no modifier, time grabby
            else if (ModifierKeys == Keys.None)
            {
                Cursor = mNormalCursor;
                // No modifier starts a time drag; other modifier combinations start neither drag
                // nor zoom.
                mInDragTime = true;
            }
        }

        private void TimeAxis_MouseMove(object sender, MouseEventArgs e)
        {
            // While streaming in chart plotter mode the mouse neither drags nor zooms.
            if (DFController.Get().DataFlowing && DFController.Get().ChartPlotterMode)
            {
                Cursor = mNormalCursor;
                return;
            }
            else
            {
                //allow tooltip hovering
                if (ModifierKeys == Keys.Control)
                {
                    Cursor = mZoomCursor;
                }
                else if (ModifierKeys == Keys.None)
                {
                    // The upper 40% of the height always shows the drag cursor; below it, a hand
                    // shows over user marks within half a marker width of the pointer.
                    if (e.Location.Y < (int)(ClientSize.Height / 2.5))
                    {
                        Cursor = mNormalCursor;
                    }
                    else
                    {
                        SampleTime leftMark = XPosToTime(e.Location.X - (kMarkerWidth / 2));
                        SampleTime rightMark = XPosToTime(e.Location.X + (kMarkerWidth / 2));

                        if (DFController.Get().DFFeedbackBlock.GetUserMarksInRange(leftMark, rightMark).Count > 0)
                        {
                            Cursor = Cursors.Hand;
                        }
                        else
                        {
                            Cursor = mNormalCursor;
                        }
                    }
                }
            }

            // Dragging needs the left button; other buttons only update the cursor above.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // Offset in screen pixels from mouse down; both points go through
            // Parent.PointToScreen, so they share one coordinate space.
            int xOffsetFromMouseDown = this.Parent.PointToScreen(e.Location).X - mScreenMouseDownPos.X;
            int curHorizPixels = Size.Width;

            if (ModifierKeys == Keys.Control)
            {
                // Dragging right by a tenth of the width lowers the zoom factor by 0.1, for
                // example 0.5 to 0.4, zooming in; dragging left zooms out.
                double newZoomFactor = (double)xOffsetFromMouseDown / (double)curHorizPixels;

                // A manual zoom leaves chart plotter mode so playback stops driving the view.
                DFController.Get().LeaveChartPlotterMode();
                SetZoomFactor(mMouseDownZoom - newZoomFactor, true, CTI.Time, false);
                UpdateZoomControl();
            }
            else if (ModifierKeys == Keys.None)
            {
                // Content follows the pointer: dragging right moves LeftTime earlier by the offset
                // converted to samples at the current zoom.
                MoveTime(mMouseDownTime - XToTime(xOffsetFromMouseDown), true, true);
            }
        }

        private void TimeAxis_MouseUp(object sender, MouseEventArgs e)
        {
            Cursor = mNormalCursor;
            mInDragTime = false;

            //repaint full screen on mouse up for drag
            DoLayout();
            UpdateHScrollBar();
            UpdateMarkers();
            Parent.Invalidate(true);

            // Every mouse release saves the current zoom, plain clicks included.
            SaveZoomFactorInList(ZoomFactor);

            // A left click in the lower area over a user mark opens the editor for the first mark
            // found there.
            if (e.Button == MouseButtons.Left && e.Y > kMarkerTopPadding)
            {
                SampleTime leftMark = XPosToTime(e.Location.X - (kMarkerWidth / 2));
                SampleTime rightMark = XPosToTime(e.Location.X + (kMarkerWidth / 2));

                List<DBUserMarkItem> marks = DFController.Get().DFFeedbackBlock.GetUserMarksInRange(leftMark, rightMark);

                if (marks.Count > 0)
                {
                    List<string> sensors = new List<string>();

                    sensors.Add(marks[0].Sensor);

                    DFController.Get().DFFeedbackBlock.PromptEditUserMarker(marks[0], sensors, FormatTimeString(new SampleTime(marks[0].SampleNumber)));
                }
            }
        }
        #endregion

        #region Paint methods
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r2 = new Rectangle(new Point(0, 0), Size);

            // Nothing is drawn for a zero-size control.
            if (r2.Width == 0 || r2.Height == 0)
            {
                return;
            }
            e.Graphics.FillRectangle(Brushes.LightGray, r2);

            // Drawing order sets the layering: background, user marks, lock bar, labels, then
            // ruler ticks.
            DrawUserMarks(e); //drawn under the other markers

            DrawMarkerLock(g);
            DrawLabels(g);
            DrawRuler(e);
        }
        private void DrawMarkerLock(Graphics g)
        {
            if (!LockLRDelta)
            {
                return;
            }

            int leftMarkerPos = TimeToXPos(LM.Time);
            int rightMarkerPost = TimeToXPos(RM.Time);

            // The lock bar sits two-thirds of the way down, with the lock image centered between
            // the two markers.
            int lockLinePosY = (int)((2.0 * this.Height) / 3.0);

            using (Pen p = new Pen(Color.Gray.Darken(0.1), 5))
            {
                g.DrawLine(p, leftMarkerPos, lockLinePosY, rightMarkerPost, lockLinePosY);
            }

            g.DrawImageUnscaled(Resources._lock,
                                (leftMarkerPos + rightMarkerPost - Resources._lock.Width) / 2,
                                lockLinePosY - (Resources._lock.Height / 2));
        }

        private void DrawLabels(Graphics g)
        {
            using (Brush tb = new SolidBrush(mFGColor))
            {
                for (int i = 0; i < mLabelWidgets.Count; i++)
                {
                    LabelWidget labelWidget = mLabelWidgets[i];

                    g.DrawString(labelWidget.mText,
                                mLabelFont,
                                tb,
                                labelWidget.mLocation);
                }
            }
        }

        //draw linear ruler with time delta
        private void DrawRuler(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle rc = new Rectangle(new Point(0, 0), Size);

            // Baseline across the full width; ticks rise up from it.
            g.DrawLine(mTickPen, new Point(0, mBaseLineY), new Point(rc.Width, mBaseLineY));

            //loop thru all ticks
            int num = 0;
            // Tick heights: long ticks are half the control height, medium ticks 5 px shorter,
            // short ticks 10 px shorter.
            int y1 = Size.Height / 2;
            int y2 = y1 - 5;
            int y3 = y1 - 10;

            // Long ticks fall on multiples of the label spacing measured from time 0.
            int ltTicks = mTickmarksPerLabel * (int)TickmarkWidth;

            // Walks tick times from the first grid time to the right edge; with TickmarkWidth 100,
            // 10 ticks per label and medium every 2, tick 3000 is long, 3200 medium and 3100
            // short.
            for (long tm = (long)mFirstTickTime; tm <= (long)RightTime; tm += (long)TickmarkWidth)
            {
                //Draw Tick
                int x = TimeToXPos(new SampleTime(tm));
                int ticksize = y3;

                if (((tm / (long)TickmarkWidth) % mMediumTickDelta) == 0)
                {
                    ticksize = y2;
                }

                if (tm % ltTicks == 0)
                {
                    ticksize = y1;
                }

                g.DrawLine(mTickPen, new Point(x, mBaseLineY), new Point(x, mBaseLineY - ticksize));
                num++;
            }
        }

        public void DrawUserMarks(PaintEventArgs e)
        {
            
            List<DBUserMarkItem> marks = DFController.Get().DFFeedbackBlock.GetUserMarksInRange(LeftTime, RightTime);
            // Recomputed on each paint from the height; at height 68 they are 13 and 27, and the
            // mouse handlers reuse them for hit-testing.
            kMarkerWidth = (int)(ClientSize.Height / 5.0);
            kMarkerTopPadding = (int)(ClientSize.Height / 2.5);
            for (int i = 0; i < marks.Count; i++)
            {
                DBUserMarkItem mark = marks[i];
                int pos = TimeToXPos(new SampleTime(mark.SampleNumber));
                GraphicsPath gp = new GraphicsPath();

                // Outlines a tag from the top padding down to a point on the baseline at the
                // mark's time.
                gp.AddLine(pos+kMarkerWidth /2,kMarkerTopPadding,pos- kMarkerWidth/2,kMarkerTopPadding);
                gp.AddLine(pos-kMarkerWidth/2, kMarkerTopPadding, pos-kMarkerWidth/2, mBaseLineY - kMarkerWidth);
                gp.AddLine(pos-kMarkerWidth/2, mBaseLineY - kMarkerWidth / 2, pos, mBaseLineY);
                gp.AddLine(pos, mBaseLineY, pos + kMarkerWidth / 2, mBaseLineY - kMarkerWidth / 2);
                gp.CloseFigure();

                // Vertical gradient from a lighter to a darker shade of the mark's color.
                LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(pos - (kMarkerWidth / 2), kMarkerTopPadding, kMarkerWidth, mBaseLineY - kMarkerTopPadding), mark.Color.Lighten(0.3), mark.Color.Darken(0.3), LinearGradientMode.Vertical);

                e.Graphics.FillPath(brush, gp);
                brush.Dispose();
                e.Graphics.DrawPath(mTickPen, gp);
            }
        }

        private void DrawPlayhead(Graphics g)
        {
            int pos = TimeToXPos(SampleTime.Max(ScrollToTimeCurrent, DFController.Get().CurrentDFTime));

            g.DrawLine(mPlayheadPen, new Point(pos, 0), new Point(pos, ClientSize.Height));
        }

        #endregion


        #region Layout methods
        //laying out a new set of data
        public void ResetForNewAcquire()
        {
            // Default range 0..10000 with the first 5000 samples visible.
            FirstTime = new SampleTime(0);
            LastTime = new SampleTime(kSBMaxSize);
            LeftTime = new SampleTime(0);
            VisibleTimeWidth = new SampleTime(5000);

            // Recomputes layout without raising TimeAxisChanged.
            RecalcTimeLayout(false);

            ResetMarkers();
        }

        protected void RecalcTimeLayout(bool inTellOthers)
        {
            // Must come first: it sets the setup flag that DoLayout and UpdateHScrollBar check.
            ComputeIndependents(LeftTime);
            DoLayout();
            Invalidate(true);
            UpdateHScrollBar();
            UpdateMarkers();

            if (inTellOthers)
            {
                RaiseTimeAxisChanged(true, true);
            }
        }

        private void ComputeIndependents(SampleTime inLeftTime)
        {
            // LeftTime never drops below FirstTime; the right end is clamped separately in
            // GoToTime.
            LeftTime = SampleTime.Max(FirstTime, inLeftTime);
            mDoneSetup = true;
        }

        private void DoLayoutLabels()
        {
            // CreateGraphics below needs a live control, so a disposed one is skipped.
            if (IsDisposed)
            {
                return;
            }

            Graphics g = CreateGraphics();

            SizeF s;
            //measure string to get the maximum label size
            string tempstr = "000000.00ms";

            // A wide sample string gives the label box size; 1 px of width and 4 px of height are
            // added as padding.
            s = g.MeasureString(tempstr, mLabelFont);
            g.Dispose();
            mMaxLabelSize = s + new Size(1, 4);


            // Starts at 30 ticks per label, no more than a quarter of the ticks in view, rounded
            // to a multiple of 5 and at least 2: with 60 ticks visible, 60 / 4 = 15 and (15 + 1) /
            // 5 * 5 = 15.
            mTickmarksPerLabel = 30;

            int numPossibleLabels = (int)(VisibleTimeWidth / (double)(long)TickmarkWidth);
            mTickmarksPerLabel = Math.Min(mTickmarksPerLabel, numPossibleLabels / 4);

            mTickmarksPerLabel = ((mTickmarksPerLabel + 1) / 5) * 5;

            mTickmarksPerLabel = Math.Max(mTickmarksPerLabel, 2);

            // Medium spacing follows the label count's divisors; later checks override earlier
            // ones, so a count of 20 ends at 5, 2 at 2 and 15 at 5.
            mMediumTickDelta = 12331;
            if (mTickmarksPerLabel % 5 == 0)
                mMediumTickDelta = 5;

            if (mTickmarksPerLabel % 2 == 0)
                mMediumTickDelta = 2;

            if (mTickmarksPerLabel % 10 == 0)
                mMediumTickDelta = 5;

            if (mTickmarksPerLabel % 15 == 0)
                mMediumTickDelta = 5;

            if (mTickmarksPerLabel % 30 == 0)
                mMediumTickDelta = 5;

            //compute step to first screen tick
            SampleTime originTime = FirstTime;
            SampleTime labelWidth = TickmarkWidth * mTickmarksPerLabel;

            SampleTime firstScreenTime = LeftTime;
            // Starts one sample before LeftTime, but not below zero.
            firstScreenTime = SampleTime.Max(LeftTime - new SampleTime(1), new SampleTime(0));

            // Divides the offset from FirstTime by the label width and multiplies back, anchoring
            // labels to a grid that starts at FirstTime; the result is never earlier than
            // FirstTime.
            mFirstTickTime = ((firstScreenTime - originTime) / labelWidth) * labelWidth;
            mFirstTickTime += originTime;

            if (mFirstTickTime < originTime)
            {
                mFirstTickTime = originTime;
            }

            int n = 0;

            //compute screen positions
            mLabelWidgets.Clear();
            // One label per label width from the first grid time through RightTime, placed at its
            // tick's x position.
            for (SampleTime curTime = mFirstTickTime; curTime <= RightTime; curTime += labelWidth)
            {
                int curXPos = TimeToXPos(curTime);

                //throw it in the list of labels to draw

                Rectangle l = new Rectangle(0, 0, (int)mMaxLabelSize.Width, (int)mMaxLabelSize.Height);
                Point tlh = new Point(curXPos, mLabelY);

                tempstr = FormatTimeString(curTime);

                LabelWidget labelWidget = new LabelWidget(tempstr, tlh, l.Size);
                

                mLabelWidgets.Add(labelWidget);

                n++;
                
            }
        }

        public string FormatTimeString(SampleTime inTime)
        {
            // Absolute times use the controller's first date-time; without one, the 2000-snapped
            // sample rate and today's date are used instead.
            TimeImagerInfo timeImagerInfo = DFController.Get().FirstAvailableDateTime;
            if (timeImagerInfo == null)
            {
                timeImagerInfo = new TimeImagerInfo((Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate, DateTime.Today);
            }
            return SampleTime.FormatTimeString(inTime, timeImagerInfo, SampleTimeFormat);
        }

        public string FormatTimeStringRel(SampleTime inTime)
        {
            string tf;
            // Durations are formatted against a zero date so they read as lengths rather than
            // clock times; the sample-number format uses ToString.
            if(SampleTimeFormat == SampleTime.SampleTimeDisplayFormat.SampleNumber)
            {
                tf = inTime.ToString(new TimeImagerInfo((Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate, new DateTime(0)));
            }
            else
            {
                tf = SampleTime.FormatTimeString(inTime, new TimeImagerInfo((Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate, new DateTime(0)), SampleTimeFormat);
            }
            return tf;
        }

        private void TimeAxis_Layout(object sender, LayoutEventArgs e)
        {

            // Layout events arriving while DoLayout is running are ignored.
            if (mDoingLayout)
            {
                return;
            }

            DoLayout();
            UpdateHScrollBar();
            UpdateMarkers();

            // Layouts caused by a marker control update the view but do not raise TimeAxisChanged.
            if (e.AffectedControl is XMarker)
            {
                return;
            }

            RaiseTimeAxisChanged(true, true);
        }

        //recalculate time axis and move markers as appropriate
        public void DoLayout()
        {
            if (!mDoneSetup)
            {
                return;
            }

            if (mDoingLayout)
            {
                return;
            }

            // Reentrancy flag, cleared at the end of layout and also read by TimeAxis_Layout.
            mDoingLayout = true;

            //need to recompute if the scales change
            ComputeScale();

            // Re-rounds the current zoom against the new scale, so a resize keeps a whole number
            // of samples per pixel.
            ZoomFactor = RoundZoomForSubsampling(ZoomFactor);

            ComputeIndependents(LeftTime);

            //fixed layout parameters
            mBaseLineY = Height - 6;
            // The baseline sits 6 px above the bottom and labels start at the top.
            mTickmarkY = mBaseLineY - (Size.Height / 2);
            mLabelY = 2;

            // Tick spacing must be chosen before labels, which are laid out in tick units.
            CalcTickmarkDelta();

            DoLayoutLabels();
            UpdateMarkers();
            mDoingLayout = false;
            Invalidate(true);
        }

        private void ComputeScale()
        {
            if (!mDoneSetup)
            {
                return;
            }

            int cw = EffectiveClientWidth;

            // Pixels per sample at full zoom-out: 600 px over 60000 samples is 0.01, which is also
            // the one-sample-per-pixel zoom factor.
            mScaleFactor = ((double)cw / (double)WholeTimeWidth);
            mMinZoomFactor = mScaleFactor;
        }

        //compute tickmark delta to yield at least n
        //pixels of separation per zoom
        private void CalcTickmarkDelta()
        {
            // Falls back to 1 sample when no candidate gives enough spacing.
            TickmarkWidth = new SampleTime(1);

            List<double> nnl = new List<double>();

            // In seconds format only spacings of at most two decimal places of seconds are kept:
            // at 2000 samples per second, 20 samples (0.01 s) and 200 (0.1 s) qualify, but 4
            // samples (0.002 s) do not.
            if (SampleTimeFormat == SampleTime.SampleTimeDisplayFormat.Seconds)
            {
                foreach (double inum in nice_numbers)
                {
                    double sr = (Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate;
                    double howManySecs = inum / sr;
                    if (Math.Round(10 * howManySecs) == 10 * howManySecs || Math.Round(100 * howManySecs) == 100 * howManySecs)
                    {
                        nnl.Add(inum);
                    }
                }
            }
            else
            {
                nnl.AddRange(nice_numbers);
            }

            // The first candidate reaching 20 px wins; at 0.1 px per sample in seconds format at
            // 2000 per second, that is 200 samples.
            foreach (double nn in nnl)
            {
                if (TimeToX(new SampleTime(nn)) >= kMinTickmarkPels)
                {
                    TickmarkWidth = new SampleTime((double)nn);
                    break;
                }
            }
        }
        #endregion


        #region Scroll bar control
        //sync up the scroll bar with its info
        private void UpdateHScrollBar()
        {
            if (!mDoneSetup || TimeSB == null)
            {
                return;
            }

            // Leaves the bar alone while the user holds it, so layout updates do not pull the
            // thumb away.
            if (TimeSB.Capture)
            {
                return;
            }

            TimeSB.Enabled = true;

            TimeSB.Minimum = 0;
            TimeSB.Maximum = kSBMaxSize;

            // Thumb size and position as fractions of the whole range on 0..10000: width 5000 and
            // left 5000 of 20000 give 2500 and 2500.
            TimeSB.LargeChange = (int)(kSBMaxSize * (double)VisibleTimeWidth / (double)WholeTimeWidth);

            TimeSB.Value = (int)(kSBMaxSize * (double)(LeftTime - FirstTime) / (double)WholeTimeWidth);

            TimeSB.BarText = FormatTimeStringRel(RightTime - LeftTime);

            // Marker positions on the bar use the same mapping.
            TimeSB.LeftMarkerLocation = (int)(kSBMaxSize * (double)(LM.Time - FirstTime) / (double)WholeTimeWidth);
            TimeSB.RightMarkerLocation = (int)(kSBMaxSize * (double)(RM.Time - FirstTime) / (double)WholeTimeWidth);

            TimeSB.Invalidate();

            // The zoom slider is likewise left alone while captured.
            if (TimeZoomControl != null && !TimeZoomControl.Capture)
            {
                UpdateZoomControl();
            }

        }

        //scroll bar wants to move to a new position
        private void TimeScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            double maxSBVal = TimeSB.Maximum - TimeSB.Minimum;
            // Converts the bar value back to a time: 2500 of 10000 over a 20000-sample range
            // starting at 0 gives 5000.
            double scrollPosTime = ((double)e.NewValue / maxSBVal) * (double)WholeTimeWidth;
            SampleTime newDelta = new SampleTime(scrollPosTime);

            //compute where you want me to go in strip chart mode
            SampleTime newTime = newDelta + FirstTime;

            //max based on whole time & viz

            SampleTime lastVis = LastTime - VisibleTimeWidth - (new SampleTime(0.1) * VisibleTimeWidth);

            // While data flows, scrolling past the last full view minus another tenth of a view
            // enters chart plotter mode (LastTime 100000 and width 10000 give 89000); any scroll
            // while already in chart plotter mode leaves it.
            if (DFController.Get().DataFlowing && !DFController.Get().ChartPlotterMode && newTime > (lastVis))
            {
                DFController.Get().EnterChartPlotterMode();
            }
            else if (DFController.Get().ChartPlotterMode)
            {
                DFController.Get().LeaveChartPlotterMode();
            }

            MoveTime(newTime, true, true);
        }

        private void TimeZoomControl_Scroll(object sender, EventArgs e)
        {
            // Slider fraction of its range; when the data exceeds 120 s it is scaled so the full
            // slider spans only a 120 s view.
            double newZoomRatio = (double)TimeZoomControl.Value / (TimeZoomControl.Maximum - TimeZoomControl.Minimum);

            //modify it if its the full range control, we need 10% of the whole range instead of
            //10% of the sample limited range
            SampleTime maxSamples = new SampleTime(MAX_VISIBLE_TIME_SEC * ((Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate));

            if (WholeTimeWidth > maxSamples)
            {
                newZoomRatio *= (float)((long)maxSamples) / (float)((long)WholeTimeWidth);
            }

            // Maps the fraction linearly onto MinZoomFactor..1.
            double newZoomFactor = (newZoomRatio * (1 - MinZoomFactor)) + MinZoomFactor;

            bool tellAll = false;

            // The zoom is saved to the ring only when no mouse button is down; mouse drags are
            // saved on release in mTimeZoomControl_MouseUp.
            if (MouseButtons == MouseButtons.None)
            {
                tellAll = true;
            }

            SetZoomFactor(newZoomFactor, true, CTI.Time, tellAll);
            Invalidate(true);
        }

        private void mTimeZoomControl_MouseUp(object sender, MouseEventArgs e)
        {
            SaveZoomFactorInList(ZoomFactor);
        }

        private void UpdateZoomControl()
        {
            if (TimeZoomControl == null)
            {
                return;
            }

            double controlScale = TimeZoomControl.Maximum - TimeZoomControl.Minimum;

            // Inverse of TimeZoomControl_Scroll: with MinZoomFactor 0.01, zoom 0.505 gives 0.5,
            // then the long-data scaling and clamping to the slider range follow.
            double newZoomRatio = (ZoomFactor - MinZoomFactor) / (1.0 - MinZoomFactor);

            //modify it if its the full range control, we need 10% of the whole range instead of
            //10% of the sample limited range
            SampleTime maxSamples = new SampleTime(MAX_VISIBLE_TIME_SEC * ((Math.Abs(DFController.Get().SampleRate - 2000) < 100) ? 2000 : DFController.Get().SampleRate));

            if (WholeTimeWidth > maxSamples)
            {
                newZoomRatio *= (float)((long)WholeTimeWidth) / (float)((long)maxSamples);
            }

            double newZCVal = newZoomRatio * controlScale;

            if (newZCVal > TimeZoomControl.Maximum)
            {
                newZCVal = TimeZoomControl.Maximum;
            }
            if (newZCVal < TimeZoomControl.Minimum)
            {
                newZCVal = TimeZoomControl.Minimum;
            }
            TimeZoomControl.Value = (int)newZCVal;
        }
        #endregion


        #region Marker Movement
        public void UpdateMarkers()
        {
            //make sure enabled markers are children of the axis
            if (LM.Enabled && !Controls.Contains(LM))
            {
                // Enabled side markers are re-added as children if they were removed from this
                // control.
                Controls.Add(LM);
            }

            if (RM.Enabled && !Controls.Contains(RM))
            {
                Controls.Add(RM);
            }

            LM.DoUpdate();
            RM.DoUpdate();

            int x = CTI.Location.X;

            // The CTI is kept horizontally within the margins.
            x = x.Clamp<int>(LeftMargin, Size.Width - RightMargin);
            CTI.Location = new Point(x, CTI.Location.Y);
        }

        //paint the tails for the markers
        public void PaintMarkerTails(Control inTargetControl, Graphics inG)
        {
            // No tails are painted in chart plotter mode, and the CTI tail only while it is being
            // dragged.
            if (DFController.Get().ChartPlotterMode)
            {
                return;
            }


            if (CTI.InDrag)
            {
                CTI.RefreshTail(inTargetControl, inG);
            }

            RM.RefreshTail(inTargetControl, inG);
            LM.RefreshTail(inTargetControl, inG);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Unsubscribes only when WireInEvents ran; removal with a new delegate works because
            // delegates compare equal by target and method.
            if (disposing && mEventsWired)
            {
                DFController.Get().TimeTick -= new DFController.TimeTickEventDelegate(TimeMaster_TimeTick);
                DFController.Get().CDSNewTimeAdvanced -= new DFController.CDSTimeAdvancedEventDelegate(TimeAxis_CDSNewTimeAdvanced);
                DFController.Get().DFFeedbackBlock.UserMarkerChanged -= new UserMarkerEvent(DFFeedbackBlock_UserMarkerChanged);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Default size of 619 by 68 pixels at 96 DPI scaling.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.Name = "TimeAxis";
            this.Size = new Size(619, 68);
            this.ResumeLayout(false);
        }

    }
    //-----------------------------

}
