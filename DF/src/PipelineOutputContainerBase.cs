/*
 * Hosts a list of pipeline output objects on one WinForms control, gives them a shared time axis,
 * drawing parameters and a focused member, and routes named UI commands to them. Construction
 * takes a process-wide instance number and, in the named form, registers the control with the
 * output manager. A run goes PrepForRun, then StartDF, then StopDF, and CleanupAfterPrepForRun
 * undoes the preparation; each step hands the call to the time axis and then to every listed
 * output. PrepForRun also builds the local command list and registers this control as a command
 * handler. HandleCommandExecute and HandleCommandUpdate pick behaviour by command tag, and
 * subclasses fill in the many empty virtual hooks and parameter methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Base;
using Utilities;

namespace DF
{
	/// <summary>
	/// base for all poc's
	/// </summary>
	public class PipelineOutputContainerBase : System.Windows.Forms.UserControl,
		CommandManagement.IUICommandHandler, IParameterizedBlock
	{
		/// <summary>
		/// Shared by every instance: CommonInit reads the current value and then increments it, so
		/// the first container gets 0, the second 1, and so on.
		/// </summary>
		private static int gPOCInstanceNumber;
		/// <summary>
		/// ToString joins this with InstanceNumber, so the name "Scope" with number 3 gives
		/// "Scope.3".
		/// </summary>
		private string mInstanceName;
		private int mInstanceNumber;
		/// <summary>
		/// Every forwarded lifecycle call, and the ZoomAutoY, ZoomAutoAllY and AddUserMarker
		/// commands, iterate this list. It is created in CommonInit and can be swapped through
		/// POList.
		/// </summary>
		private PipelineOutputBaseList mPOList;
		private DrawingParameters mDrawingParameters;
		/// <summary>
		/// Nothing in this class assigns it. It must be set before PrepForRun, StartDF, StopDF, the
		/// ShowGrids setter or most time commands run, because those dereference it without a null
		/// check.
		/// </summary>
		private TimeAxis mTimeAxis;
		protected bool mShowGrids;
		/// <summary>
		/// The output that single-band Y commands act on. The update handler disables those
		/// commands while this is null, and the execute branches dereference it directly.
		/// </summary>
		private PipelineOutputBase mFocusPO;
		/// <summary>
		/// Only stored and returned here. This class neither reads nor writes the bytes.
		/// </summary>
		private byte[] mRestoredParameterStream;
		/// <summary>
		/// Defaults to true. This class only stores it; nothing here acts on it.
		/// </summary>
		private bool mTimeSynchedByDefault = true;
		private bool mVScrollSynchedByDefault = true;
		/// <summary>
		/// Starts true, and POCFitAllPlotsExecute sets it back to true rather than toggling it.
		/// </summary>
		private bool mFitAllPlots = true;
		/// <summary>
		/// Each container gets its own tooltip instance, which the ToolTip property can replace.
		/// </summary>
		private System.Windows.Forms.ToolTip mToolTip = new System.Windows.Forms.ToolTip();
		/// <summary>
		/// A value of -1 means the container did not come from a template, as the TemplateID
		/// summary says.
		/// </summary>
		private int mTemplateID = -1;
		/// <summary>
		/// Flipped only through POCToggleCollapseLeftAreaExecute. OnSizeChanged uses that method to
		/// keep the flag in step with a 600-pixel width threshold.
		/// </summary>
		private bool mCollapseLeftArea;
		/// <summary>
		/// Null until InitUICommandHandlers builds it, and reset to null by ClearCommandHandlers.
		/// </summary>
		private CommandManagement.CommandManager.CommandsList mLocalCommands;
		/// <summary>
		/// Keeps the last object graph read by DeserializeParameters after SetParameters has
		/// received it.
		/// </summary>
		private object mDeserializedParameters;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Initializes first and registers under inName afterwards, so the output manager receives
		/// a control that already has its instance number and lists.
		/// </summary>
		public PipelineOutputContainerBase( string inName )
		{
			CommonInit();
			// Registration goes through the DFController singleton. The parameterless constructor
			// skips this step.
			DFController.Get().DFOutputManagerBlock.RegisterPOC( inName, this );
		}

		/// <summary>
		/// Clone reaches this constructor through reflection with an empty argument array, so
		/// clones are not registered with the output manager.
		/// </summary>
		public PipelineOutputContainerBase()
		{
			CommonInit();
		}

		/// <summary>
		/// This is virtual and is called from the base constructors. An override therefore runs
		/// before the derived class's own constructor body and cannot rely on fields that body
		/// sets.
		/// </summary>
		protected virtual void CommonInit()
		{
			// Post-increment: with the counter at 4, this instance gets 4 and the next one gets 5.
			mInstanceNumber = gPOCInstanceNumber++;

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The output list and drawing parameters are created after InitializeComponent, so
			// each instance starts with an empty list.
			mPOList = new PipelineOutputBaseList();
			mDrawingParameters = new DrawingParameters();

			//stop the poc from going all tab crazy on focus
			TabStop = true;
			// A Selectable control can take focus. ContainsFocus, which UIHandlerActive reports,
			// depends on that.
			SetStyle( ControlStyles.Selectable, true );
		}

		/// <summary>
		/// Builds a fresh instance of the runtime type through its parameterless constructor,
		/// public or not, and copies only Name. The output list, time axis, parameters and flags of
		/// the copy are the defaults CommonInit gives it.
		/// </summary>
		public virtual object Clone()
		{
			// clone meeeeeee!
			Type typeOfThis = GetType();
			Assembly assemblyOfThis = typeOfThis.Assembly;
			string prefixOfThis = GetType().FullName;

			// clone this instance
			object newObj = typeOfThis.InvokeMember(
				"",
				BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic,
				null, null, new object[] { }, null, null, null );

			( ( PipelineOutputContainerBase )newObj ).Name = this.Name;

			// The result is typed as object, so callers must cast it.
			return newObj;
		}

		#region public members

		/// <summary>
		/// No default is set here. Until it is assigned, ToString shows only the dot and the
		/// number.
		/// </summary>
		public string InstanceName
		{
			get
			{
				return mInstanceName;
			}
			set
			{
				mInstanceName = value;
			}
		}

		/// <summary>
		/// Read-only; CommonInit fixes it from the static counter.
		/// </summary>
		public int InstanceNumber
		{
			get
			{
				return mInstanceNumber;
			}
		}

		/// <summary>
		/// The setter replaces the whole list. Lifecycle calls afterwards iterate the new list, and
		/// outputs in the old list receive no further calls.
		/// </summary>
		public PipelineOutputBaseList POList
		{
			get
			{
				return mPOList;
			}
			set
			{
				mPOList = value;
			}
		}

		public bool TimeSynchedByDefault
		{
			get
			{
				return mTimeSynchedByDefault;
			}
			set
			{
				mTimeSynchedByDefault = value;
			}
		}
		public bool VScrollSynchedByDefault
		{
			get
			{
				return mVScrollSynchedByDefault;
			}
			set
			{
				mVScrollSynchedByDefault = value;
			}
		}
		#endregion

		#region protected members

		/// <summary>
		/// Created in CommonInit and exposed to subclasses; this class does not read it.
		/// </summary>
		protected DrawingParameters DrawingParameters
		{
			get
			{
				return mDrawingParameters;
			}
			set
			{
				mDrawingParameters = value;
			}
		}

		/// <summary>
		/// Virtual, and only stored by the base; a subclass may supply its own axis here.
		/// </summary>
		public virtual TimeAxis TimeAxis
		{
			get
			{
				return mTimeAxis;
			}
			set
			{
				mTimeAxis = value;
			}
		}

		/// <summary>
		/// Reading the flag is free, but setting it needs a non-null TimeAxis.
		/// </summary>
		public bool ShowGrids
		{
			get
			{
				return mShowGrids;
			}
			set
			{
				mShowGrids = value;
				// Passes the axis its own current first and last times with the flag set to true,
				// so the visible range stays the same while the display updates for the new grid
				// setting.
				this.TimeAxis.SetNewTimes(this.TimeAxis.FirstTime, this.TimeAxis.LastTime, true);   //update screen
			}
		}

		/// <summary>
		/// Set from outside this class; the base only reads it in command handling.
		/// </summary>
		public PipelineOutputBase FocusPO
		{
			get
			{
				return mFocusPO;
			}
			set
			{
				mFocusPO = value;
			}
		}
		public Byte[] RestoredParameterStream
		{
			get
			{
				return mRestoredParameterStream;
			}
			set
			{
				mRestoredParameterStream = value;
			}
		}

		/// <summary>
		/// Stores the flag only. The Fit All Plots command writes it, and drawing code elsewhere
		/// may read it.
		/// </summary>
		public bool FitAllPlots
		{
			get
			{
				return mFitAllPlots;
			}
			set
			{
				mFitAllPlots = value;
			}
		}

		public bool CollapseLeftArea
		{
			get
			{
				return mCollapseLeftArea;
			}
			set
			{
				mCollapseLeftArea = value;
			}
		}
		#endregion

		/// <summary>
		/// Collapses the left area when the width drops below 600 and restores it when the width
		/// rises above 600. A width of exactly 600 leaves the state unchanged.
		/// </summary>
		protected override void OnSizeChanged( EventArgs e )
		{
			// The base call comes first so the normal SizeChanged event still fires before the
			// collapse state is adjusted.
			base.OnSizeChanged( e );

			if( ( this.Width < 600 ) && ( CollapseLeftArea == false ) )
			{
				// For example, shrinking an expanded control to 599 pixels wide flips the flag to
				// collapsed. The call goes through the virtual toggle, so a subclass override runs
				// as well.
				this.POCToggleCollapseLeftAreaExecute( this );
			}
			else if( ( this.Width > 600 ) && ( CollapseLeftArea == true ) )
			{
				// For example, widening a collapsed control to 601 pixels flips the flag back to
				// expanded.
				this.POCToggleCollapseLeftAreaExecute( this );
			}
		}

		#region ToString Override

		/// <summary>
		/// A null InstanceName is treated as empty by string concatenation, so the result would be
		/// ".3".
		/// </summary>
		public override string ToString()
		{
			return InstanceName + "." + InstanceNumber.ToString();
		}
		#endregion ToString Override

		public ToolTip ToolTip
		{
			get
			{
				return mToolTip;
			}
			set
			{
				mToolTip = value;
			}
		}

		/// <summary>
		/// Returns null until ConnectCommands, through InitUICommandHandlers, has built the list.
		/// </summary>
		public CommandManagement.CommandManager.CommandsList LocalCommands
		{
			get
			{
				return mLocalCommands;
			}
		}

		/// <summary>
		/// The container counts as an active handler only while it or one of its children has input
		/// focus.
		/// </summary>
		bool CommandManagement.IUICommandHandler.UIHandlerActive
		{
			get
			{
				return ContainsFocus;
			}
		}

		#region Parameterized Block Interface

		/// <summary>
		/// Serializes whatever GetParameters returns. In the base class that is null, so the bytes
		/// depend on how the utility handles a null object.
		/// </summary>
		public virtual Byte[] SerializeParameters()
		{
			return Utilities.Utilities.SerializeOneObject( GetParameters() );
		}

		public virtual void DeserializeParameters( Byte[] inFromThisStream )
		{
			// The deserialized graph is cached in the field before being handed on, so it stays
			// available after SetParameters returns.
			mDeserializedParameters = Utilities.Utilities.DeserializeStream( inFromThisStream );
			SetParameters( mDeserializedParameters );
		}

		/// <summary>
		/// The base has no parameters. Subclasses return the object list that SerializeParameters
		/// writes.
		/// </summary>
		public virtual Utilities.ObjectList GetParameters()
		{
			return null;
		}

		/// <summary>
		/// Receives the graph that DeserializeParameters read. The base ignores it.
		/// </summary>
		public virtual void SetParameters( object inTopObj )
		{
		}

		/// <summary>
		/// Compares the streams as deserialized objects through the utility rather than byte by
		/// byte.
		/// </summary>
		public virtual bool ParameterStreamsEqual( Byte[] inA, Byte[] inB )
		{
			return Utilities.Utilities.CompareStreamsAsObjects( inA, inB );
		}

		public virtual void UpdateUIFromParameters()
		{
		}

		/// <summary>
		/// The base offers no parameter UI, so DisplayParametersUI and DoneDisplayParameters are
		/// empty.
		/// </summary>
		public virtual bool CanDisplayParameters()
		{
			return false;
		}

		public virtual void DisplayParametersUI( IParameterizedBlockUIHost inHost )
		{
		}

		public virtual void DoneDisplayParameters()
		{
		}


		#endregion

		/// <summary>
		/// what template did this poc come from?  -1 = not from template
		/// </summary>
		public virtual int TemplateID
		{
			get
			{
				return mTemplateID;
			}
			set
			{
				mTemplateID = value;
			}
		}

		/// <summary>
		/// Appends without checking for duplicates. An output added twice would receive each
		/// lifecycle call twice.
		/// </summary>
		public virtual void AddPO( PipelineOutputBase inPO )
		{
			POList.Add( inPO );
		}

		/// <summary>
		/// Order matters: the time axis is set up, with true, before any output prepares, and
		/// commands are connected only after all outputs are ready.
		/// </summary>
		public virtual void PrepForRun()
		{
			//call TimeAxis sfdf
			TimeAxis.SetupForStartDF( true );

			foreach( PipelineOutputBase po in POList )
			{
				po.PrepForRun();
			}

			// ConnectCommands rebuilds LocalCommands and adds the two global commands again on
			// every call. Pairing each PrepForRun with CleanupAfterPrepForRun keeps the handler
			// registrations matched.
			ConnectCommands();
		}

		/// <summary>
		/// Same order as PrepForRun, but the axis receives false and no commands are connected.
		/// </summary>
		public virtual void StartDF()
		{
			//call TimeAxis sfdf
			TimeAxis.SetupForStartDF( false );

			foreach( PipelineOutputBase po in POList )
			{
				po.StartDF();
			}
		}

		public virtual void StopDF()
		{
			// The axis updates before the outputs stop, so each output sees the final axis state.
			TimeAxis.UpdateForStopDF();

			foreach( PipelineOutputBase po in POList )
			{
				po.StopDF();
			}
		}

		/// <summary>
		/// Only empties the list. It does not call CleanupAfterPrepForRun or StopDF on the removed
		/// outputs.
		/// </summary>
		public void ClearChildren()
		{
			POList.Clear();
		}

		//this function clears the driver handles, buffers, etc, so a new template can 
		//be used.
		internal void CleanupAfterPrepForRun()
		{
			// Outputs release their run state first. Then the synchers are cleared through the
			// global SynchManager, which affects every container and not just this one.
			foreach( PipelineOutputBase po in POList )
			{
				po.CleanupAfterPrepForRun();
			}
			SynchManager.Get().ClearAllSynchers();
			// The base DisconnectCommands is empty, so a subclass must override it to undo the
			// registration made in ConnectCommands.
			DisconnectCommands();
		}


		// ---------------------------#region Command Handling

		public virtual void ZoomAllBandsFullOutY()
		{
		}


		/// <summary>
		/// V5.x addition - this will go bye bye when the crumbs are back.
		/// </summary>
		public virtual void InitUICommandHandlers()
		{
			// Every local command built below shares the same execute and update handlers, and the
			// command tag selects the branch. A new command needs an entry here and a case in both
			// switch statements.
			mLocalCommands = new CommandManagement.CommandManager.CommandsList( CommandManagement.CommandManager.Get() );

			//TIME ZOOM
			LocalCommands.Add( new CommandManagement.Command( "ZoomInTime", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "ZoomOutTime", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "ZoomFullInTime", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "ZoomFullOutTime", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "ZoomToLRTime", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "LockLRDelta", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );

			LocalCommands.Add( new CommandManagement.Command( "ZoomCycle", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );

			LocalCommands.Add( new CommandManagement.Command( "GoToTimeStart", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "GoToTimeEnd", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "GoToTimeNext", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "GoToTimePrevious", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );

			LocalCommands.Add( new CommandManagement.Command( "ShowInOutMarker", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "GetInMarker", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "GetOutMarker", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "GoToInMarker", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "GoToOutMarker", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );


			//VALUE ZOOM
			LocalCommands.Add( new CommandManagement.Command( "ZoomInY", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "ZoomOutY", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "ZoomFullInY", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "ZoomFullOutY", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "ZoomAutoY", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "ZoomAutoAllY", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "ZoomFullOutAllBandsY", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );

			LocalCommands.Add( new CommandManagement.Command( "FitAllPlots", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );


			//POC Commands
			LocalCommands.Add( new CommandManagement.Command( "POMaximizeBand", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "POShowYMarkers", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "POGetYMarkers", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "POYLinkZoom", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "POCRestoreAllBands", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "POCToggleShowAllYMarkers", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "POCToggleYLinkZoomAll", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "POCToggleCollapseLeftArea", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );

			LocalCommands.Add( new CommandManagement.Command( "TimeFormatTimeOfDay", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "TimeFormatSampleNumber", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "TimeFormatSeconds", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "TimeFormatMilliseconds", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "TimeFormatMinutes", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );

			LocalCommands.Add( new CommandManagement.Command( "ShowGrid", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "POCToggleScopeMode", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "EMGZoomLocalActivity", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "EMGZoomGlobalActivity", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "EMGZoomBaselineNoise", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "EMG60HzCheck", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
			LocalCommands.Add( new CommandManagement.Command( "EMGDoCustomZoom", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );

			LocalCommands.Add( new CommandManagement.Command( "AddUserMarker", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );

			//these supply an override - leave them in the global list.
			CommandManagement.CommandManager.Get().Commands.Add( new CommandManagement.Command( "POCToggleLRSyncing", new CommandManagement.Command.ExecuteHandler( CommandManagement.CommandManager.Get().DispatchCommandExecute ), new CommandManagement.Command.UpdateHandler( CommandManagement.CommandManager.Get().DispatchCommandUpdate ) ) );
			// Each of the two syncing tags is registered twice: globally, through the manager's
			// dispatch handlers, and locally, bound to this container's handlers.
			LocalCommands.Add( new CommandManagement.Command( "POCToggleLRSyncing", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );

			CommandManagement.CommandManager.Get().Commands.Add( new CommandManagement.Command( "POCToggleCTISyncing", new CommandManagement.Command.ExecuteHandler( CommandManagement.CommandManager.Get().DispatchCommandExecute ), new CommandManagement.Command.UpdateHandler( CommandManagement.CommandManager.Get().DispatchCommandUpdate ) ) );
			LocalCommands.Add( new CommandManagement.Command( "POCToggleCTISyncing", new CommandManagement.Command.ExecuteHandler( this.HandleCommandExecute ), new CommandManagement.Command.UpdateHandler( this.HandleCommandUpdate ), true ) );
		}

		//Clear Handlers : allow the driver module to clear out an instance of a POC from the list of handlers
		public virtual void ClearCommandHandlers()
		{
			// Disconnects before dropping the list, so an override of DisconnectCommands can still
			// read LocalCommands.
			DisconnectCommands();
			mLocalCommands = null;
		}
		#region CommandManagement.IUICommandHandler Members

		/// <summary>
		/// The list is built before the handler is registered, so the manager never sees this
		/// container with a null LocalCommands.
		/// </summary>
		public virtual void ConnectCommands()
		{
			InitUICommandHandlers();
			CommandManagement.CommandManager.Get().AddCommandHandler( this );
		}

		/// <summary>
		/// Called by CleanupAfterPrepForRun and ClearCommandHandlers. The base does nothing.
		/// </summary>
		public virtual void DisconnectCommands()
		{
		}

		/// <summary>
		/// Runs the action for the command's tag. A tag with no matching case does nothing.
		/// </summary>
		protected virtual void HandleCommandExecute( object sender, CommandManagement.Command cmd )
		{
			switch( cmd.Tag )
			{
			case "ZoomInTime":
				// For the time axis, false means zoom in and true means zoom out, each by one
				// step.
				TimeAxis.BumpDataZoomFactor( false, 1 );
				break;
			case "ZoomOutTime":
				TimeAxis.BumpDataZoomFactor( true, 1 );
				break;
			case "ZoomFullInTime":
				// A factor of 0.0 zooms fully in and 1.0 fully out, both anchored at the time held
				// by CTI.
				TimeAxis.SetZoomFactor( 0.0, false, TimeAxis.CTI.Time, true );
				break;
			case "ZoomFullOutTime":
				TimeAxis.SetZoomFactor( 1.0, false, TimeAxis.CTI.Time, true );
				break;
			case "ZoomToLRTime":
				// Widens the span between the two markers by a twentieth on each side. For
				// example, LM at 1000 and RM at 3000 give 100, so the view fits 900 to 3100.
				SampleTime expander = ( TimeAxis.RM.Time - TimeAxis.LM.Time ) / 20.0;
				TimeAxis.ZoomToFit( TimeAxis.LM.Time - expander, TimeAxis.RM.Time + expander, true );
				break;
			case "LockLRDelta":
				// Only flips the flag; the update handler shows it as the checked state.
				TimeAxis.LockLRDelta = !TimeAxis.LockLRDelta;
				break;

			case "ZoomCycle":
				TimeAxis.CycleZoom();
				break;
			case "GoToTimeStart":
				// Moves to time zero with centering on.
				TimeAxis.MoveTime( SampleTime.Zero, /*absolute*/false, /*center*/true );
				break;
			case "GoToTimeEnd":
				// The end comes from the controller's last available time, not from the axis.
				TimeAxis.MoveTime( DFController.Get().LastAvailableTime, /*absolute*/false, /*center*/true );
				break;
			case "GoToTimeNext":
				TimeAxis.MoveOneScreen( true );
				break;
			case "GoToTimePrevious":
				TimeAxis.MoveOneScreen( false );
				break;

			case "ShowInOutMarker":
				// RM copies LM's new state so the two markers are always shown or hidden together.
				TimeAxis.LM.Enabled = !TimeAxis.LM.Enabled;
				TimeAxis.RM.Enabled = TimeAxis.LM.Enabled;
				// Markers are recomputed before Invalidate(true) repaints this control and its
				// children.
				TimeAxis.UpdateMarkers();
				Invalidate( true );
				break;
			case "GetInMarker":
				TimeAxis.LM.Enabled = true;
				// Places the in marker at the time held by CTI and makes sure it is visible.
				TimeAxis.LM.Time = TimeAxis.CTI.Time;
				TimeAxis.UpdateMarkers();
				Invalidate( true );
				break;
			case "GetOutMarker":
				TimeAxis.RM.Enabled = true;
				TimeAxis.RM.Time = TimeAxis.CTI.Time;
				TimeAxis.UpdateMarkers();
				Invalidate( true );
				break;
			case "GoToInMarker":
				TimeAxis.LM.Enabled = true;
				// Passes the marker time minus half the visible width. For example, LM at 5000
				// with a width of 2000 passes 4000.
				TimeAxis.MoveTime( TimeAxis.LM.Time - TimeAxis.VisibleTimeWidth / 2.0, /*absolute*/false, /*center*/true );
				TimeAxis.UpdateMarkers();
				Invalidate( true );
				break;
			case "GoToOutMarker":
				TimeAxis.RM.Enabled = true;
				TimeAxis.MoveTime( TimeAxis.RM.Time - TimeAxis.VisibleTimeWidth / 2.0, /*absolute*/false, /*center*/true );
				TimeAxis.UpdateMarkers();
				Invalidate( true );
				break;

				//BAND ZOOMS
			case "ZoomInY":
				// For the Y axis, true means zoom in, which is the opposite of the time axis
				// convention above.
				FocusPO.BandYAxis.BumpZoomFactor( true );
				break;
			case "ZoomOutY":
				FocusPO.BandYAxis.BumpZoomFactor( false );
				break;
			case "ZoomFullInY":
				// As with time, 0 is full zoom in and 1 is full zoom out.
				FocusPO.BandYAxis.SetZoomFactor( 0, false, 0, true );
				break;
			case "ZoomFullOutY":
				FocusPO.BandYAxis.SetZoomFactor( 1, false, 0, true );
				break;
			case "ZoomAutoY":
				FocusPO.DoAutoZoomY();
				break;
			case "ZoomAutoAllY":
				// Auto-zooms every output, not just the focused one. An empty list does nothing.
				foreach( PipelineOutputBase po in POList )
				{
					po.DoAutoZoomY();
				}
				break;
			case "ZoomFullOutAllBandsY":
				ZoomAllBandsFullOutY();
				break;
			case "FitAllPlots":
				// Forwards the sender so overrides can see which UI element fired the command.
				POCFitAllPlotsExecute( sender );
				break;

			case "POMaximizeBand":
				POMaximizeBandExecute( sender );
				break;
			case "POShowYMarkers":
				POShowYMarkersExecute( sender );
				break;
			case "POGetYMarkers":
				POGetYMarkersExecute( sender );
				break;
			case "POYLinkZoom":
				POYLinkZoomExecute( sender );
				break;
			case "POCRestoreAllBands":
				POCRestoreAllBandsExecute( sender );
				break;
			case "POCToggleShowAllYMarkers":
				POCToggleShowAllYMarkersExecute( sender );
				break;
			case "POCToggleYLinkZoomAll":
				POCToggleYLinkZoomAllExecute( sender );
				break;
			case "POCToggleCollapseLeftArea":
				POCToggleCollapseLeftAreaExecute( sender );
				break;
			case "TimeFormatTimeOfDay":
				TimeFormatTimeOfDayExecute( sender );
				break;
			case "TimeFormatSampleNumber":
				TimeFormatSampleNumberExecute( sender );
				break;
			case "TimeFormatSeconds":
				TimeFormatSecondsExecute( sender );
				break;
			case "TimeFormatMilliseconds":
				TimeFormatMillisecondsExecute( sender );
				break;
			case "TimeFormatMinutes":
				TimeFormatMinutesExecute( sender );
				break;
			case "ShowGrid":
				ShowGridExecute( sender );
				break;
			case "POCToggleScopeMode":
				POCToggleToggleScopeModeExecute( sender );
				break;
			case "POCToggleLRSyncing":
				POCToggleLRSyncingExecute( sender );
				break;
			case "POCToggleCTISyncing":
				POCToggleCTISyncingExecute( sender );
				break;
			case "EMGZoomLocalActivity":
				// Preset: Y factor 0.2 centered on zero, and a time window of 2 seconds starting
				// at the current left edge.
				FocusPO.BandYAxis.SetZoomFactor( 0.2, false, 0.0, false );
				FocusPO.BandYAxis.CenterValueAxis( 0 );
				TimeImagerInfo emgInfo = new TimeImagerInfo( DFController.Get().SampleRate );
				// Turns seconds into a SampleTime using the controller's sample rate.
				SampleTime newDurAsSampleTime = new SampleTime( emgInfo, 2.0 );
				TimeAxis.ZoomToFit( TimeAxis.LeftTime, TimeAxis.LeftTime + newDurAsSampleTime, true );
				break;
			case "EMGZoomGlobalActivity":
				// Preset: Y factor 1.0, which is full zoom out, with a 30-second time window.
				FocusPO.BandYAxis.SetZoomFactor( 1.0, false, 0.0, false );
				FocusPO.BandYAxis.CenterValueAxis( 0 );
				TimeImagerInfo globtEMGInfo = new TimeImagerInfo( DFController.Get().SampleRate );
				SampleTime globTimeDurAsSampleTime = new SampleTime( globtEMGInfo, 30.0 );
				TimeAxis.ZoomToFit( TimeAxis.LeftTime, TimeAxis.LeftTime + globTimeDurAsSampleTime, true );
				break;
			case "EMGZoomBaselineNoise":
				// Preset: Y factor 0.05 with a 2-second time window.
				FocusPO.BandYAxis.SetZoomFactor( 0.05, false, 0.0, false );
				FocusPO.BandYAxis.CenterValueAxis( 0 );
				TimeImagerInfo emgtinfo = new TimeImagerInfo( DFController.Get().SampleRate );
				SampleTime tDurAsSampleTime = new SampleTime( emgtinfo, 2.0 );
				TimeAxis.ZoomToFit( TimeAxis.LeftTime, TimeAxis.LeftTime + tDurAsSampleTime, true );
				break;
			case "EMG60HzCheck":
				// Opens a modal dialog built for this container.
				SignalQualityCheckDialog check = new SignalQualityCheckDialog( this );
				check.ShowDialog( Sysout.MF );
				break;
			case "EMGDoCustomZoom":
				// Acts only when the sender is a menu item whose Tag holds CustomZoomSettings. Any
				// other sender is ignored.
				ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
				if( menuItem != null && menuItem.Tag is CustomZoomSettings )
				{
					CustomZoomSettings settings = ( CustomZoomSettings )menuItem.Tag;
					// Same steps as the fixed presets, but the Y factor and window length come
					// from the settings.
					FocusPO.BandYAxis.SetZoomFactor( settings.YZoomFactor, false, 0.0, false );
					FocusPO.BandYAxis.CenterValueAxis( 0 );
					TimeImagerInfo tinfo = new TimeImagerInfo( DFController.Get().SampleRate );
					SampleTime timeDurAsSampleTime = new SampleTime( tinfo, settings.TimeZoomSeconds );
					TimeAxis.ZoomToFit( TimeAxis.LeftTime, TimeAxis.LeftTime + timeDurAsSampleTime, true );
				}
				break;

			case "AddUserMarker":
				// the next two time values are effectively the same time...
				// TB-100127: Current time provided to the DB needs to be adjusted to the effective current time
				SampleTime addMarkerTime = ( DFController.Get().DataFlowing ) ? DFController.Get().CurrentDFTime : TimeAxis.CTI.Time;
				// The marker is keyed to the current dataset. The update handler enables this
				// command only when that dataset exists and its key is not -1.
				DBUserMarkItem userMarker = new DBUserMarkItem( ( ( DBItemBase )DFController.Get().DFStorageManagerBlock.CurrentDataset ).Key, "User Marker", "", "", ( long )addMarkerTime, false, Color.Gold );
				// Collects each distinct sensor name once, in the order first seen.
				List<string> involvedSensorNames = new List<string>();
				foreach( PipelineOutputBase po in this.POList )
				{
					foreach( OMStrip strip in po.MainPort.Strips )
					{
						// Takes the sensor of the first owner CDP of the channel behind each
						// strip.
						SensorBase sensor = DFController.Get().DFOutputManagerBlock.GetChanForStrip( strip ).OwnerCDPs[ 0 ].Sensor;
						if( !involvedSensorNames.Contains( sensor.UserAssignedName ) )
						{
							involvedSensorNames.Add( sensor.UserAssignedName );
						}
					}
				}
				// The shown time is formatted from the marker's own sample number, so it matches
				// what is stored.
				DFController.Get().DFFeedbackBlock.PromptAddUserMarker( userMarker, involvedSensorNames, TimeAxis.FormatTimeString( new SampleTime( userMarker.SampleNumber ) ) );
				break;
			}
		}

		/// <summary>
		/// Sets Enabled, and for some tags Checked, for each tag. An unknown tag leaves the command
		/// as it was.
		/// </summary>
		protected virtual void HandleCommandUpdate( object sender, CommandManagement.Command cmd )
		{
			switch( cmd.Tag )
			{
			case "ZoomInTime":
				// Disabled once the axis reports it is fully zoomed in.
				cmd.Enabled = TimeAxis.FullZoomedIn ? false : true;
				break;
			case "ZoomOutTime":
				cmd.Enabled = TimeAxis.FullZoomedOut ? false : true;
				break;
			case "ZoomFullInTime":
				cmd.Enabled = TimeAxis.FullZoomedIn ? false : true;
				break;
			case "ZoomFullOutTime":
				cmd.Enabled = TimeAxis.FullZoomedOut ? false : true;
				break;
			case "ZoomToLRTime":
				// Needs both markers to be enabled.
				cmd.Enabled = ( TimeAxis.LM.Enabled && TimeAxis.RM.Enabled ) ? true : false;
				break;
			case "LockLRDelta":
				cmd.Checked = TimeAxis.LockLRDelta;
				cmd.Enabled = ( TimeAxis.LM.Enabled && TimeAxis.RM.Enabled ) ? true : false;
				break;

			case "ZoomCycle":
				cmd.Enabled = true;
				break;

			case "GoToTimeStart":
				cmd.Enabled = true;
				break;
			case "GoToTimeEnd":
				cmd.Enabled = true;
				break;
			case "GoToTimeNext":
				cmd.Enabled = true;
				break;
			case "GoToTimePrevious":
				cmd.Enabled = true;
				break;

			case "ShowInOutMarker":
				cmd.Enabled = true;
				// Checked only when both markers are shown.
				cmd.Checked = TimeAxis.LM.Enabled && TimeAxis.RM.Enabled;
				break;
			case "GetInMarker":
				cmd.Enabled = TimeAxis.LM.Enabled && TimeAxis.RM.Enabled;
				break;
			case "GetOutMarker":
				cmd.Enabled = TimeAxis.LM.Enabled && TimeAxis.RM.Enabled;
				break;
			case "GoToInMarker":
				cmd.Enabled = TimeAxis.LM.Enabled && TimeAxis.RM.Enabled;
				break;
			case "GoToOutMarker":
				cmd.Enabled = TimeAxis.LM.Enabled && TimeAxis.RM.Enabled;
				break;

			case "ZoomFullInY":
			case "ZoomInY":
				// Full zoom in shares the plain zoom-in rule: enabled only if a focused output
				// with a Y axis can still zoom in.
				if( ( FocusPO != null ) && ( FocusPO.BandYAxis != null ) )
				{
					if( FocusPO.BandYAxis.CanZoomIn )
					{
						cmd.Enabled = true;
					}
					else
					{
						cmd.Enabled = false;
					}
				}
				else
				{
					cmd.Enabled = false;
				}
				break;
			case "ZoomFullOutY":
			case "ZoomOutY":
				// Same rule in the zoom-out direction, using CanZoomOut.
				if( ( FocusPO != null ) && ( FocusPO.BandYAxis != null ) )
				{
					if( FocusPO.BandYAxis.CanZoomOut )
					{
						cmd.Enabled = true;
					}
					else
					{
						cmd.Enabled = false;
					}
				}
				else
				{
					cmd.Enabled = false;
				}
				break;
			case "ZoomAutoY":
				// Auto-zoom needs only a focused output; its Y axis is not checked.
				cmd.Enabled = FocusPO != null;
				break;
			case "ZoomAutoAllY":
			case "ZoomFullOutAllBandsY":
				// Always enabled, even with an empty output list, where executing does nothing.
				cmd.Enabled = true;
				break;
			case "FitAllPlots":
				POCFitAllPlotsUpdate( sender, cmd );
				break;



			case "POMaximizeBand":
				POMaximizeBandUpdate( sender, cmd );
				break;
			case "POShowYMarkers":
				POShowYMarkersUpdate( sender, cmd );
				break;
			case "POGetYMarkers":
				POGetYMarkersUpdate( sender, cmd );
				break;
			case "POYLinkZoom":
				POYLinkZoomUpdate( sender, cmd );
				break;
			case "POCRestoreAllBands":
				POCRestoreAllBandsUpdate( sender, cmd );
				break;
			case "POCToggleShowAllYMarkers":
				POCToggleShowAllYMarkersUpdate( sender, cmd );
				break;
			case "POCToggleYLinkZoomAll":
				POCToggleYLinkZoomAllUpdate( sender, cmd );
				break;
			case "POCToggleCollapseLeftArea":
				POCToggleCollapseLeftAreaUpdate( sender, cmd );
				break;
			case "TimeFormatTimeOfDay":
				TimeFormatTimeOfDayUpdate( sender, cmd );
				break;
			case "TimeFormatSampleNumber":
				TimeFormatSampleNumberUpdate( sender, cmd );
				break;
			case "TimeFormatSeconds":
				TimeFormatSecondsUpdate( sender, cmd );
				break;
			case "TimeFormatMilliseconds":
				TimeFormatMillisecondsUpdate( sender, cmd );
				break;
			case "TimeFormatMinutes":
				TimeFormatMinutesUpdate( sender, cmd );
				break;
			case "ShowGrid":
				ShowGridUpdate( sender, cmd );
				break;
			case "POCToggleScopeMode":
				POCToggleScopeModeUpdate( sender, cmd );
				break;
			case "POCToggleLRSyncing":
				POCToggleLRSyncingUpdate( sender, cmd );
				break;
			case "POCToggleCTISyncing":
				POCToggleCTISyncingUpdate( sender, cmd );
				break;
			case "EMGZoomLocalActivity":
				// Each EMG zoom needs a focused output with a Y axis, because the execute branch
				// zooms that axis.
				cmd.Enabled = FocusPO != null && FocusPO.BandYAxis != null;
				break;
			case "EMGZoomGlobalActivity":
				cmd.Enabled = FocusPO != null && FocusPO.BandYAxis != null;
				break;
			case "EMGZoomBaselineNoise":
				cmd.Enabled = FocusPO != null && FocusPO.BandYAxis != null;
				break;
			case "EMG60HzCheck":
				cmd.Enabled = true;
				break;
			case "EMGDoCustomZoom":
				cmd.Enabled = FocusPO != null && FocusPO.BandYAxis != null;
				break;
			case "AddUserMarker":
				// A missing dataset, or one whose key is -1, disables adding a marker.
				cmd.Enabled = ( DFController.Get().DFStorageManagerBlock.CurrentDataset != null &&
								 ( ( DBItemBase )DFController.Get().DFStorageManagerBlock.CurrentDataset ).Key != -1L );
				break;

			default:
				break;
			}
		}

		/// <summary>
		/// Hooks from here on are empty unless noted. The command then does nothing on execute, and
		/// the update leaves its state unchanged.
		/// </summary>
		protected virtual void POMaximizeBandExecute( object sender )
		{
			//override me if you want to support this functionality
		}
		protected virtual void POMaximizeBandUpdate( object sender, CommandManagement.Command cmd )
		{
			//override me if you want to support this functionality
		}
		protected virtual void POShowYMarkersExecute( object sender )
		{
			//override me if you want to support this functionality
		}
		protected virtual void POShowYMarkersUpdate( object sender, CommandManagement.Command cmd )
		{
			//override me if you want to support this functionality
		}

		protected virtual void POGetYMarkersExecute( object sender )
		{
			//override me if you want to support this functionality
		}
		protected virtual void POGetYMarkersUpdate( object sender, CommandManagement.Command cmd )
		{
			//override me if you want to support this functionality
		}
		protected virtual void POYLinkZoomExecute( object sender )
		{
			//override me if you want to support this functionality
		}
		protected virtual void POYLinkZoomUpdate( object sender, CommandManagement.Command cmd )
		{
			//override me if you want to support this functionality
		}

		protected virtual void POCRestoreAllBandsExecute( object sender )
		{
			//override me if you want to support this functionality
		}
		protected virtual void POCRestoreAllBandsUpdate( object sender, CommandManagement.Command cmd )
		{
			//override me if you want to support this functionality
		}
		protected virtual void POCToggleShowAllYMarkersExecute( object sender )
		{
			//override me if you want to support this functionality
		}
		protected virtual void POCToggleShowAllYMarkersUpdate( object sender, CommandManagement.Command cmd )
		{
			//override me if you want to support this functionality
		}

		protected virtual void POCToggleYLinkZoomAllExecute( object sender )
		{
			//override me if you want to support this functionality
		}
		protected virtual void POCToggleYLinkZoomAllUpdate( object sender, CommandManagement.Command cmd )
		{
			//override me if you want to support this functionality
		}
		/// <summary>
		/// The base only flips the flag. OnSizeChanged also calls this method.
		/// </summary>
		protected virtual void POCToggleCollapseLeftAreaExecute( object sender )
		{
			CollapseLeftArea = !CollapseLeftArea;
		}
		protected virtual void POCToggleCollapseLeftAreaUpdate( object sender, CommandManagement.Command cmd )
		{
		}


		protected virtual void TimeFormatTimeOfDayExecute( object sender )
		{
			// Sets the axis display format; the matching update handler marks it checked.
			TimeAxis.SampleTimeFormat = SampleTime.SampleTimeDisplayFormat.TimeOfDay;
		}
		protected virtual void TimeFormatTimeOfDayUpdate( object sender, CommandManagement.Command cmd )
		{
			// Each time-format update disables the command while there is no axis and checks it
			// only when the axis format matches, so at most one format shows as checked.
			if( TimeAxis != null )
			{
				cmd.Enabled = true;
			}
			else
			{
				cmd.Enabled = false;
			}

			cmd.Checked = ( TimeAxis != null ) && ( TimeAxis.SampleTimeFormat == SampleTime.SampleTimeDisplayFormat.TimeOfDay );
		}

		protected virtual void TimeFormatSampleNumberExecute( object sender )
		{
			TimeAxis.SampleTimeFormat = SampleTime.SampleTimeDisplayFormat.SampleNumber;
		}
		protected virtual void TimeFormatSampleNumberUpdate( object sender, CommandManagement.Command cmd )
		{
			if( TimeAxis != null )
			{
				cmd.Enabled = true;
			}
			else
			{
				cmd.Enabled = false;
			}

			cmd.Checked = ( TimeAxis != null ) && ( TimeAxis.SampleTimeFormat == SampleTime.SampleTimeDisplayFormat.SampleNumber );
		}
		protected virtual void TimeFormatSecondsExecute( object sender )
		{
			TimeAxis.SampleTimeFormat = SampleTime.SampleTimeDisplayFormat.Seconds;
		}
		protected virtual void TimeFormatSecondsUpdate( object sender, CommandManagement.Command cmd )
		{
			if( TimeAxis != null )
			{
				cmd.Enabled = true;
			}
			else
			{
				cmd.Enabled = false;
			}

			cmd.Checked = ( TimeAxis != null ) && ( TimeAxis.SampleTimeFormat == SampleTime.SampleTimeDisplayFormat.Seconds );
		}
		protected virtual void TimeFormatMillisecondsExecute( object sender )
		{
			TimeAxis.SampleTimeFormat = SampleTime.SampleTimeDisplayFormat.Milliseconds;
		}
		protected virtual void TimeFormatMillisecondsUpdate( object sender, CommandManagement.Command cmd )
		{
			if( TimeAxis != null )
			{
				cmd.Enabled = true;
			}
			else
			{
				cmd.Enabled = false;
			}

			cmd.Checked = ( TimeAxis != null ) && ( TimeAxis.SampleTimeFormat == SampleTime.SampleTimeDisplayFormat.Milliseconds );
		}
		protected virtual void TimeFormatMinutesExecute( object sender )
		{
			TimeAxis.SampleTimeFormat = SampleTime.SampleTimeDisplayFormat.Minutes;
		}
		protected virtual void TimeFormatMinutesUpdate( object sender, CommandManagement.Command cmd )
		{
			if( TimeAxis != null )
			{
				cmd.Enabled = true;
			}
			else
			{
				cmd.Enabled = false;
			}

			cmd.Checked = ( TimeAxis != null ) && ( TimeAxis.SampleTimeFormat == SampleTime.SampleTimeDisplayFormat.Minutes );
		}
		protected virtual void ShowGridExecute( object sender )
		{
			// Goes through the ShowGrids property, so the axis is asked to refresh.
			ShowGrids = !ShowGrids;
		}
		protected virtual void ShowGridUpdate( object sender, CommandManagement.Command cmd )
		{
			cmd.Enabled = true;
			// Checked mirrors the current grid flag.
			cmd.Checked = ShowGrids;
		}

		protected virtual void POCToggleToggleScopeModeExecute( object sender )
		{
		}
		protected virtual void POCToggleScopeModeUpdate( object sender, CommandManagement.Command cmd )
		{
		}

		protected virtual void POCToggleLRSyncingExecute( object sender )
		{
		}
		protected virtual void POCToggleLRSyncingUpdate( object sender, CommandManagement.Command cmd )
		{
		}

		protected virtual void POCToggleCTISyncingExecute( object sender )
		{
		}
		protected virtual void POCToggleCTISyncingUpdate( object sender, CommandManagement.Command cmd )
		{
		}


		/// <summary>
		/// Public, unlike the other hooks, and it sets the flag to true rather than toggling it.
		/// </summary>
		public virtual void POCFitAllPlotsExecute( object sender )
		{
			//override me if you want to support this functionality
			FitAllPlots = true;
		}
		protected virtual void POCFitAllPlotsUpdate( object sender, CommandManagement.Command cmd )
		{
		}

		#endregion

		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are disposed only on an explicit Dispose call. The base Dispose
			// runs in both cases.
			if( disposing == true )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// PipelineOutputContainer
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF( 8F, 16F );
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.Name = "PipelineOutputContainer";
			this.Size = new System.Drawing.Size( 600, 345 );
			this.ResumeLayout( false );
		}
		#endregion
	}
}
