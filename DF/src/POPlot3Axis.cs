/*
 * Shows three acceleration strips as a live 3D scene drawn with Direct3D 9 through SlimDX: fixed
 * axes, a sensor model, and an arrow whose tilt and length follow the smoothed readings.
 * PrepForRun hooks the inputs and creates the device. FinalInit sizes the value buffer and loads
 * data. HandleTimeAvailable then asks for data. In chart plotter mode, HandleDataReady passes each
 * block to SetValue, which stores one value per strip, runs filterACC and calls Render. Render
 * draws only when graphics are ready, not paused and not already drawing, at most once per 30 ms,
 * and off the UI thread. A lost device is rebuilt through OnResetDevice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Base;
using DF.SignalCache;
using SlimDX.Direct3D9;
using SlimDX;
using Utilities;

namespace DF
{

	/// <summary>
	/// A DataFlow "Plug In" that plots the 3-axis ACC signal contained in a sensor with the TRIGNO COMM and ACC modality.
	/// </summary>
	[ToolboxItem(true)]
	[CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.example")]
	public class POPlot3Axis : PipelineOutputBase
	{
		#region Constants

		public const String ksPOPlot3Axis = "POPlot3Axis";
		public const String ksPlotTimeSeries = "Time Series";

		/// <summary>
		/// Sets how far the camera sits from the origin: ComputeCameraViewMat divides by this
		/// factor times the vector's length, so the camera always ends up 1 / 0.4 = 2.5 units away.
		/// </summary>
		const float cameraDist = 0.4f;

		#endregion

		#region Structures

		/// <summary>
		/// Holds the raw axis values, the roll and pitch in radians, and the vector length.
		/// accSampleOut keeps the smoothed copy that Render draws from.
		/// </summary>
		struct AccData
		{
			public float x;
			public float y;
			public float z;
			public float angleRoll;
			public float anglePitch;
			public float magnitude;
		}

		#endregion

		#region Class Variables

		static Logger logger = new Logger("PlottingControl");
		
		IContainer components;
		private BandPlotArea bandPlotArea1;

		/// <summary>
		/// Set while OnResetDevice rebuilds resources, so a nested call (for example from OnResize)
		/// returns true at once instead of disposing meshes that are still being loaded.
		/// </summary>
		bool isResetting = false;

		/// <summary>
		/// There is no mouse-down handler, so a drag starts on the first move with the left button
		/// held and ends on the first move with no button held.
		/// </summary>
		bool inDrag = false;

		private Point lastMousePos = new Point();
		/// <summary>
		/// Render compares against this time to skip frames that come within 30 ms of the last
		/// drawn one.
		/// </summary>
		private DateTime lastRenderTime = DateTime.Now;

		private Device device;
		private SlimDX.Direct3D9.Mesh boxMesh;
		private SlimDX.Direct3D9.Material[] boxMeshMaterials;
		private Matrix boxMeshTransform;
		private Matrix boxMeshCenteringTransform;
		/// <summary>
		/// When true, Render draws nothing. It is set while the main form is minimized or this band
		/// is hidden, and whenever OnResetDevice fails.
		/// </summary>
		private bool pause = false;
		/// <summary>
		/// True once the device exists. Render, ClearAllChannelStuff and the lost-device check in
		/// HandleDataReady all test it before touching the device.
		/// </summary>
		private bool initGraphics = false;
		/// <summary>
		/// True only while Render is drawing. It stops overlapping draws from the thread pool, and
		/// OnResize checks it before rebuilding resources.
		/// </summary>
		private bool isRendering = false;
		/// <summary>
		/// Holds one value per strip of MainPort, written by SetValue; filterACC reads only the
		/// first three entries. The array also serves as the lock for those writes.
		/// </summary>
		private float[] mCurrentValues;
		private AccData accSampleOut;

		/// <summary>
		/// Kept as a field so HandleDataReady can pass the same settings to Device.Reset.
		/// </summary>
		private PresentParameters presentParams = new PresentParameters();

		private Mesh AxisMesh;

		private Mesh textMeshX;
		private Mesh textMeshY;
		private Mesh textMeshZ;

		/// <summary>
		/// World transforms for the axis letters. Render uses index 0 for Y, 1 for X and 2 for Z.
		/// </summary>
		private Matrix[] textViewMat = new Matrix[3];

		/// <summary>
		/// X and Y of the camera's direction vector, whose Z is fixed at -5. A plain left drag
		/// shifts them to orbit the view.
		/// </summary>
		private System.Drawing.PointF cameraPos = new PointF(2.35f, 2.5f);
		/// <summary>
		/// Vertical field of view in radians. A vertical Ctrl-drag keeps it between pi/8 and
		/// 2*pi/3.
		/// </summary>
		private float cameraAngle = (float) (Math.PI / 2);
		/// <summary>
		/// Multiplies the plot area's width-to-height ratio in the projection. A horizontal
		/// Ctrl-drag keeps it between 0.5 and 1.5.
		/// </summary>
		private float cameraAspect = 1;
		private Matrix cameraViewMat;
		private Vector3 cameraPosPoint;

		private SlimDX.Direct3D9.Font valuesFont;
		private System.Drawing.Font sysFont;

		#endregion

		#region Constructors

		public POPlot3Axis()
		{
			CommonInit();
		}

		/// <summary>
		/// Releases the Direct3D meshes, font and device through ClearAllChannelStuff before
		/// disposing the designer components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            ClearAllChannelStuff();
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.bandPlotArea1 = new BandPlotArea();
            this.SuspendLayout();
            // 
            // bandPlotArea1
            // 
            this.bandPlotArea1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bandPlotArea1.InstanceName = "BI2";
            this.bandPlotArea1.Location = new System.Drawing.Point(0, 0);
            this.bandPlotArea1.Name = "bandPlotArea1";
            this.bandPlotArea1.ParentBand = null;
            this.bandPlotArea1.Size = new System.Drawing.Size(733, 341);
            this.bandPlotArea1.TabIndex = 0;
            // 
            // POPlot3Axis
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.bandPlotArea1);
            this.Name = "POPlot3Axis";
            this.Size = new System.Drawing.Size(733, 341);
            this.ResumeLayout(false);

		}
		#endregion

		public override object Clone()
		{
			POPlot3Axis clone = (POPlot3Axis) base.Clone();

			return clone;
		}

		#region D3D Setup

		/// <summary>
		/// Checks whether Direct3D 9 is usable by trying to create and then release a Direct3D
		/// object. Any exception counts as no support.
		/// </summary>
		public static bool CheckD3DXSupport()
		{
			Direct3D d3d = null;
			bool support = false;

			try
			{
				d3d = new Direct3D();
				support = true;
			}
			catch
			{
				support = false;
			}
			finally
            {
				if (d3d != null)
					d3d.Dispose();
			}

			return support;
		}

		/// <summary>
		/// Compute a bounding box of a mesh.
		/// </summary>
		/// <param name="mesh">mesh</param>
		/// <returns>bounding box</returns>
		static BoundingBox ComputeBoundingBox(Mesh mesh)
		{
			// Each vertex's position is taken as the leading Vector3, and the stream then jumps a
			// whole vertex stride. For a 32-byte vertex, this reads 12 bytes at offset 0, then 12
			// at offset 32, and so on.
			var vertices = new List<Vector3>(mesh.VertexCount);

			var stream = mesh.LockVertexBuffer(LockFlags.ReadOnly);
			while (stream.Position < stream.Length)
			{
				var position = stream.Position;
				Vector3 vertex = stream.Read<Vector3>();
				vertices.Add(vertex);
				stream.Position = position + mesh.BytesPerVertex;
			}
			mesh.UnlockVertexBuffer();

			return BoundingBox.FromPoints(vertices.ToArray());
		}

		/// <summary>
		/// Builds the child plot area and registers the single time-series input port. It also
		/// routes mouse moves on the plot area to the camera controls.
		/// </summary>
		private void CommonInit()
		{
			InitializeComponent();
			MainPort = new POPort(POPlot3Axis.ksPlotTimeSeries, EDFChannelDataType.eTimeSeries, 16, 0);
			PortList.Add(MainPort);
			MinHeight = 30;
			ShowMarkersGradient = true;
			BandYAxis = null;

			this.BandPlotArea.MouseMove += new MouseEventHandler(POPlot3Axis_MouseMove);
		}

		/// <summary>
		/// These style changes stop the control from painting its own background or
		/// double-buffering, so the Direct3D surface presented into the plot area is not overdrawn.
		/// </summary>
		private bool InitializeGraphics()
		{
            this.BandPlotArea.SetStyles(
                ControlStyles.DoubleBuffer |
                ControlStyles.AllPaintingInWmPaint, false);
            this.BandPlotArea.SetStyles(
                ControlStyles.Opaque |
                ControlStyles.UserPaint, true);

			try
			{
				presentParams.Windowed = true;
				presentParams.SwapEffect = SwapEffect.Discard;
				presentParams.EnableAutoDepthStencil = true;
				presentParams.AutoDepthStencilFormat = Format.D16;
				presentParams.BackBufferCount = 1;
				presentParams.PresentFlags = PresentFlags.DiscardDepthStencil;
				presentParams.BackBufferFormat = Format.X8R8G8B8;
				// The back buffer takes the plot area's size at creation time. Later resizes
				// rebuild resources through OnResetDevice without changing these sizes.
				presentParams.BackBufferHeight = this.BandPlotArea.Height;
				presentParams.BackBufferWidth = this.BandPlotArea.Width;
				presentParams.DeviceWindowHandle = this.bandPlotArea1.Handle;
				presentParams.Multisample = MultisampleType.NonMaskable;
				presentParams.MultisampleQuality = 1;
				presentParams.PresentationInterval = PresentInterval.Default;

				Direct3D d3d = new Direct3D();

				// The Multithreaded flag matters because Render is queued onto thread-pool
				// threads, while resets come from the data and resize paths.
				device = new Device(d3d, 0, DeviceType.Hardware, this.bandPlotArea1.Handle, CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded, presentParams);
				initGraphics = true;

				// OnResetDevice returns false only when the plot area has zero width or height, so
				// drawing starts paused in that case.
				pause = !OnResetDevice(device);

				d3d.Dispose();
				return true;
			}
			catch (Direct3D9Exception)
			{
				initGraphics = false;
				return false;
			}
		}

		/// <summary>
		/// Rebuilds everything that depends on the device and the plot size: render states, fonts,
		/// meshes, lights and matrices. It then draws one frame. It returns false only when the
		/// plot area has zero width or height.
		/// </summary>
		public bool OnResetDevice(Device dev)
		{
			if (this.BandPlotArea.Height == 0 || this.BandPlotArea.Width == 0)
				return false;

			if (isResetting)
				return true;
			isResetting = true;

			lock (this) {
                device.SetRenderState(RenderState.CullMode, Cull.Counterclockwise);
                device.SetRenderState(RenderState.DitherEnable, true);
                device.SetRenderState(RenderState.MultisampleAntialias, true);
                device.SetRenderState(RenderState.DestinationBlend, Blend.DestinationAlpha);
                device.SetRenderState(RenderState.ZEnable, true);
                device.SetRenderState(RenderState.Lighting, false);
                device.SetRenderState(RenderState.Lighting, true);

				ExtendedMaterial[] materials = null;

				if (boxMesh != null)
					boxMesh.Dispose();

				if (sysFont != null)
				{
					sysFont.Dispose();
				}
				// The font size uses integer division, clamped to the range 6 to 48. A height of
				// 341 gives 1000/341 = 2, raised to 6. A height of 100 gives 10. A height of 15
				// gives 66, capped at 48.
				sysFont = new System.Drawing.Font(SystemFonts.MessageBoxFont.Name, Utilities.Utilities.Clamp(1000 / this.BandPlotArea.Height, 6, 48), FontStyle.Bold, GraphicsUnit.World, 0);
				if (valuesFont != null)
					valuesFont.Dispose();
				valuesFont = new SlimDX.Direct3D9.Font(device, this.sysFont);
				
				if (AxisMesh != null)
				{
					AxisMesh.Dispose();
				}

				if (textMeshX != null)
				{
					textMeshX.Dispose();
				}

				if (textMeshY != null)
				{
					textMeshY.Dispose();
				}

				if (textMeshZ != null)
				{
					textMeshZ.Dispose();
				}

				// These three loads write separate fields, so they run side by side. The first
				// also fills the local materials array used to build the model's colours.
				Action[] toDo = {
					// Load the body mesh
					() => {
			            boxMesh = Mesh.FromMemory(device, Properties.Resources.trigno_directx, MeshFlags.SystemMemory);
						boxMesh.OptimizeInPlace(MeshOptimizeFlags.Compact | MeshOptimizeFlags.AttributeSort | MeshOptimizeFlags.VertexCache);
						materials = boxMesh.GetMaterials();

						var r = boxMesh.VertexBuffer.Description;
						boxMesh.VertexBuffer.Lock(0, 0, LockFlags.ReadOnly);
						BoundingBox box = ComputeBoundingBox(boxMesh);
						boxMesh.VertexBuffer.Unlock();

						boxMeshCenteringTransform = Matrix.Identity;

						// The material array is built only on the first load. Later resets keep
						// the colours computed then.
						if (boxMeshMaterials == null)
						{
							boxMeshMaterials = new Material[materials.Length];
							for (int i = 0; i < materials.Length; i++)
							{
								boxMeshMaterials[i] = materials[i].MaterialD3D;
								boxMeshMaterials[i].Diffuse = Color.DimGray;
								boxMeshMaterials[i].Ambient = Color.DimGray;
				
								if (boxMeshMaterials[i].Diffuse.Red == 0 && boxMeshMaterials[i].Diffuse.Green == 0 && boxMeshMaterials[i].Diffuse.Blue == 0)
								{
									boxMeshMaterials[i].Diffuse = Color.DimGray;
									boxMeshMaterials[i].Ambient = Color.DimGray;
								}
							}
						}
					},
					// Load the axis mesh
					() => {
						AxisMesh = Mesh.FromMemory(device, Properties.Resources.ortho_arrows, MeshFlags.SystemMemory);
						AxisMesh.OptimizeInPlace(MeshOptimizeFlags.Compact | MeshOptimizeFlags.AttributeSort | MeshOptimizeFlags.VertexCache);
					},
					// Load the text meshes
					() => {
						textMeshX = Mesh.CreateText(device, this.sysFont, "X", 0.1f, 0.01f);
						textMeshX.OptimizeInPlace(MeshOptimizeFlags.Compact | MeshOptimizeFlags.AttributeSort | MeshOptimizeFlags.VertexCache);

						textMeshY = Mesh.CreateText(device, this.sysFont, "Y", 0.1f, 0.01f);
						textMeshY.OptimizeInPlace(MeshOptimizeFlags.Compact | MeshOptimizeFlags.AttributeSort | MeshOptimizeFlags.VertexCache);

						textMeshZ = Mesh.CreateText(device, this.sysFont, "Z", 0.1f, 0.01f);
						textMeshZ.OptimizeInPlace(MeshOptimizeFlags.Compact | MeshOptimizeFlags.AttributeSort | MeshOptimizeFlags.VertexCache);
					}
				};

				// Parallel.Invoke returns only after all three loads finish, so the lights,
				// matrices and Render below always see the new meshes.
				Parallel.Invoke(toDo);

				SetupLights();
				SetupMatrices();
			}
			
			// Render is called outside the lock because it takes the same lock itself.
			Render();

			isResetting = false;

			return true;
		}

		/// <summary>
		/// Normalises (cameraPos.X, cameraPos.Y, -5) to length 2.5. With the start value (2.35,
		/// 2.5), the length is 6.064 and dist is 2.426, giving the point (0.969, 1.031, -2.061)
		/// looking at the origin. The letter transforms depend on this view, so they are recomputed
		/// here too.
		/// </summary>
		private void ComputeCameraViewMat()
		{
			var dist = cameraDist * (float)Math.Sqrt(25 + cameraPos.X*cameraPos.X + cameraPos.Y*cameraPos.Y);

			cameraPosPoint = new Vector3(cameraPos.X / dist, cameraPos.Y / dist, -5f / dist);
			cameraViewMat = Matrix.LookAtLH(cameraPosPoint, new Vector3(0f, 0f, 0f), new Vector3(0f, 1f, 0f));
			RecomputeTextTransforms();
			if (device != null)
				device.SetTransform(TransformState.View, cameraViewMat);
		}

		private void SetupMatrices()
		{
			ComputeCameraViewMat();

			// With cameraAspect 1 and a 733 by 341 area, the aspect ratio is 2.15. The near and
			// far planes are 0.1 and 10, which encloses the camera distance of 2.5.
			float aspect = cameraAspect * this.BandPlotArea.Width / this.BandPlotArea.Height;
			if (device != null)
				device.SetTransform(TransformState.Projection, Matrix.PerspectiveFovLH(cameraAngle, aspect, 0.1f, 10.0f));
		}

		/// <summary>
		/// Three white directional lights whose directions differ only in the signs of X and Y.
		/// This lets the model be lit from several sides, since the lit model has no ambient light
		/// of its own.
		/// </summary>
		private void SetupLights()
		{
			// Light 1
			var light01 = new Light();
			light01.Type = LightType.Directional;
			light01.Diffuse = Color.White;
			light01.Ambient = Color.Black;
			light01.Direction = new Vector3(1f, 1f, 1f);
			light01.Specular = Color.White;
			light01.Attenuation0 = 0.0f;
			light01.Attenuation1 = 0.2f;
			light01.Attenuation2 = 0.1f;
			light01.Range = 10f;
			device.SetLight(0, light01);
			device.EnableLight(0, false);
			device.EnableLight(0, true);

			// Light 2
			var light02 = new Light();
			light02.Type = LightType.Directional;
			light02.Diffuse = Color.White;
			light02.Ambient = Color.Black;
			light02.Direction = new Vector3(1f, -1f, 1f);
			light02.Specular = Color.White;
			light02.Attenuation0 = 0.0f;
			light02.Attenuation1 = 0.2f;
			light02.Attenuation2 = 0.1f;
			light02.Range = 10f;
			device.SetLight(1, light02);
			device.EnableLight(1, false);
			device.EnableLight(1, true);

			// Light 3
			var light03 = new Light();
			light03.Type = LightType.Directional;
			light03.Diffuse = Color.White;
			light03.Ambient = Color.Black;
			light03.Direction = new Vector3(-1f, -1f, 1f);
			light03.Specular = Color.White;
			light03.Attenuation0 = 0.0f;
			light03.Attenuation1 = 0.2f;
			light03.Attenuation2 = 0.1f;
			light03.Range = 10f;
			device.SetLight(2, light03);
			device.EnableLight(2, false);
			device.EnableLight(2, true);
		}

		/// <summary>
		/// Drawing pauses while the main form is minimized or this control is hidden. Device
		/// resources are rebuilt on a resize only when the device exists, drawing is not paused,
		/// and the rendering flag is set.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (Sysout.MF.WindowState == FormWindowState.Minimized || !this.Visible) {
				pause = true;
			} else {
				pause = false;
			}

			if (initGraphics && !pause && isRendering)
				pause = !OnResetDevice(device);
			
			base.OnResize(e);
		}

		/// <summary>
		/// With Ctrl held, vertical motion changes the field of view by pi * dy / height. A
		/// 34-pixel drag on a 341-pixel area adds about 0.31 rad. Horizontal motion changes the
		/// aspect multiplier by -dx / width. Without Ctrl, the camera's X and Y shift by one unit
		/// per 20 pixels.
		/// </summary>
		void POPlot3Axis_MouseMove(object sender, MouseEventArgs e)
		{
			if (!inDrag && e.Button == MouseButtons.Left)
			{
				inDrag = true;
				if (ModifierKeys != Keys.Control)
					Cursor = Cursors.SizeAll;
				lastMousePos = e.Location;
			}
			else if (inDrag && e.Button == MouseButtons.None)
			{
				inDrag = false;
				Cursor = Cursors.Arrow;
			}
			else if (inDrag && e.Button == MouseButtons.Left && ModifierKeys == Keys.Control)
			{
				if (Math.Abs(e.Y - lastMousePos.Y) > Math.Abs(e.X - lastMousePos.X))
				{
					Cursor = Cursors.SizeNS;
					cameraAngle = Utilities.Utilities.Clamp(cameraAngle + ((float)(Math.PI * (e.Y - lastMousePos.Y) / this.BandPlotArea.Height)), (float)(Math.PI / 8), (float) (2 * Math.PI / 3));
				}
				else
				{
					Cursor = Cursors.SizeWE;
					cameraAspect = Utilities.Utilities.Clamp(cameraAspect - ((float)(e.X - lastMousePos.X) / this.BandPlotArea.Width), 0.5f, 1.5f);
				}
				SetupMatrices();
				lastMousePos = e.Location;
				Render();
			}
			else if (inDrag && e.Button == MouseButtons.Left)
			{
				cameraPos = new PointF(cameraPos.X - (e.X - lastMousePos.X)/ 20.0f, cameraPos.Y + (e.Y - lastMousePos.Y) / 20.0f);
				ComputeCameraViewMat();
				lastMousePos = e.Location;
				Render();
			}
		}
		#endregion

		public BandPlotArea BandPlotArea
		{
			get
			{
				return this.bandPlotArea1;
			}
		}

		public override Control MarkerTailSurface
		{
			get
			{
				return this.BandPlotArea;
			}
		}

		public override string ToString()
		{
			return "POPlot3Axis." + InstanceNumber.ToString();
		}

		#region Overrides

		public override void PrepForRun()
		{
			// Inputs are hooked before the device is created, and the device is built fresh on
			// every run.
			base.PrepForRun();
			HookInputCDSs();

			InitializeGraphics();
		}

		public override void CleanupAfterPrepForRun()
		{
			base.CleanupAfterPrepForRun();
		}

		/// <summary>
		/// Resets the smoothed state so a run starts with zero angles and length 1. The logger
		/// buffers its output only while the flow runs.
		/// </summary>
		public override void StartDF()
		{
			if (initGraphics)
				SetupMatrices();
            logger.UseBuffering = true;

			accSampleOut.x = 0.0f;
			accSampleOut.y = 0.0f;
			accSampleOut.z = 0.0f;
			accSampleOut.angleRoll = 0.0f;
			accSampleOut.anglePitch = 0.0f;
			accSampleOut.magnitude = 1.0f;

			base.StartDF();
		}

        public override void StopDF()
        {
            logger.UseBuffering = false;
            base.StopDF();
        }
		public override void FinalInit()
		{
			SetupYAxis();
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.DoubleBuffer, true);
			BandPlotArea.ParentBand = this;
			BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
			BandPlotArea.Dock = DockStyle.Fill;
			// The buffer must be sized here, before any data arrives, because SetValue writes into
			// it by strip index.
			mCurrentValues = new float[MainPort.Strips.Count];

			DoLayout();
			LoadAllData();

			Render();

			if (RestoredParameterStream != null)
			{
				DeserializeParameters(RestoredParameterStream);
			}
		}

		public override void TimeAxisChanged(TimeAxisChangedEventArgs e)
		{
			// The axis range and zoom are read before the base class applies the change, so
			// LoadAllData receives the previous values.
			SampleTime orgLeft = ThisTimeAxis.LeftTime;
			SampleTime orgRight = ThisTimeAxis.RightTime;
			int orgFactor = ThisTimeAxis.DataZoomFactor;

			base.TimeAxisChanged(e);
			Render();
			LoadAllData(orgLeft, orgRight, orgFactor);
		}

		public override void DoneWithBand()
		{
			UnhookFromCDSs();
		}

		protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
		{
			base.HandleTimeAvailable(e, cds);
			InputBlockChannel o = e.mChannel.OriginChannel as InputBlockChannel;
			// The factor scales the axis zoom by the channel-to-controller rate ratio and never
			// goes below 1. A zoom of 4 with a ratio of 2 gives 8. Any product under 1 becomes 1,
			// and fractions are cut off by the int cast.
			int factor = (int) Math.Max(ThisTimeAxis.DataZoomFactor * (o.PerChannelSampleRate / DFController.Get().SampleRate), 1);
			foreach (DataUser du in cds.DataUsers)
			{
				du.LoadData(e.mChannel, e.mT1, e.mT2, factor);
			}
		}

		protected override void HandleDataReady(DataUser.DataReadyEventArgs e, ChannelDataSource cds, DataUser du)
		{
			base.HandleDataReady(e, cds, du);

			if (BandPlotArea.IsDisposed)
				return;

			if (!e.mChannel.Enabled)
				return;

			// Block times are in channel samples, so dividing by the rate ratio converts them to
			// axis time. With a ratio of 0.5, a block from 100 to 200 is compared as 200 to 400.
			// Blocks wholly outside the visible window are ignored.
			InputBlockChannel o = e.mChannel.OriginChannel as InputBlockChannel;
			double sampleRatio = o.PerChannelSampleRate / DFController.Get().SampleRate;
			if (e.mT1 / sampleRatio >= ThisTimeAxis.RightTime || e.mT2 / sampleRatio <= ThisTimeAxis.LeftTime)
				return;

			var strip = DFController.Get().DFOutputManagerBlock.GetStripForCDS(cds, du);

			if (DFController.Get().ChartPlotterMode)
			{
				// Only chart plotter mode updates the display, using the sample at the block's
				// midpoint time.
				SetValue(strip, (e.mT2 + e.mT1) / 2.0, e.mCe);
            }

			// A lost device that is ready to be reset is detected here, on data arrival, and a reset is attempted.
			// Drawing stays paused until a reset succeeds.
			if (initGraphics && device.TestCooperativeLevel() == ResultCode.DeviceNotReset)
			{
				lock (this)
				{
					// The font's device resources are released before Device.Reset and restored
					// after it, because the reset cannot succeed while they are still held.
					if (valuesFont != null)
						valuesFont.OnLostDevice();
					try
					{
						device.Reset(presentParams);
					}
					catch (Direct3D9Exception)
					{
						// Lost again before the reset: the next data block tries again.
						pause = true;
						return;
					}
					if (valuesFont != null)
						valuesFont.OnResetDevice();
				}
				// After a successful reset, the meshes, fonts, lights and matrices are rebuilt and
				// a frame is drawn.
				pause = !OnResetDevice(device);
			}
		}

		/// <summary>
		/// Stores the value at time t for the given strip, then recomputes the smoothed
		/// orientation. The cache entry is indexed by the offset of t from its start. When the
		/// entry is empty or the index fails, the value is read from the source channel instead.
		/// </summary>
		private void SetValue(OMStrip strip, SampleTime t, CacheEntry ce)
		{
			var i = MainPort.Strips.IndexOf(strip);
			lock (mCurrentValues)
			{
				if (ce == null || ce.Data == null)
				{
					// No data in cache. Try source channel.
					var oChan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
					mCurrentValues[i] = oChan.ChannelDataSource.GetValueAt(t);
				}
				else
				{
					// CacheEntry has data!
					try
					{
						mCurrentValues[i] = ce.Data[(long)(t - ce.T1)];
					}
					catch
					{
						// index error. Try the source channel.
						var oChan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
						mCurrentValues[i] = oChan.ChannelDataSource.GetValueAt(t);
					}
				}

				// Runs under the same lock so filterACC reads all three axes from one consistent
				// state.
				filterACC();
			}
			Render();

		}

		public override void DoLayout()
		{
			// Does nothing until the time axis, the plot area, both their parents and the device
			// exist.
			if (ThisTimeAxis == null || BandPlotArea == null || BandPlotArea.Parent == null || ThisTimeAxis.Parent == null || device == null)
				return;

			BandPlotArea.BackColor = DrawingParameters.BackgroundColor;

			SetupMatrices();
		}

		/// <summary>
		/// Uses the first strip's channel rate for all strips. It converts the axis range into
		/// channel samples by multiplying by the rate ratio: an axis from 0 to 4000 with a ratio of
		/// 0.5 loads 0 to 2000. The zoom is also scaled by the ratio and rounded.
		/// </summary>
		private void LoadAllData()
		{
			var oChan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);
			InputBlockChannel o = oChan.OriginChannel as InputBlockChannel;
			double sampleRatio = o.PerChannelSampleRate / DFController.Get().SampleRate;
			int factor = Utilities.Utilities.RoundI(ThisTimeAxis.DataZoomFactor * sampleRatio);
			LoadAllData(ThisTimeAxis.LeftTime * sampleRatio, ThisTimeAxis.RightTime * sampleRatio, factor);
		}

		public override void DoPaint(PaintEventArgs inArgs)
		{
			Render();
		}

        public override void ClearAllChannelStuff()
        {
            base.ClearAllChannelStuff();

            // Device resources exist only after a successful InitializeGraphics, so there is
            // nothing to release otherwise.
            if (!initGraphics)
                return;

			if (boxMesh != null)
				boxMesh.Dispose();

			if (AxisMesh != null)
				AxisMesh.Dispose();

			if (textMeshX != null)
				textMeshX.Dispose();

			if (textMeshY != null)
				textMeshY.Dispose();

			if (textMeshZ != null)
				textMeshZ.Dispose();

            if (valuesFont != null)
                valuesFont.Dispose();

			if (device != null)
				device.Dispose();
        }
		#endregion

		/// <summary>
		/// Draws, in order, the axes in the first strip's line colour, the white X/Y/Z letters, the
		/// sensor model and the red arrow, then the three readouts in 2D. The scene is presented
		/// once per call.
		/// </summary>
		private void Render()
		{
			if (!initGraphics)
				return;

			if (pause)
				return;

			if (isRendering)
				return;

			// A call made on a thread running a message loop is re-queued to the thread pool.
			// There Application.MessageLoop is false, so the frame is drawn off the UI thread.
			if (Application.MessageLoop)
			{
				ThreadPool.QueueUserWorkItem(o => Render());
				return;
			}

			lock (this)
			{
				// With calls at 0, 10 and 35 ms, only the first and third draw. A skipped update
				// is not redrawn unless another call comes later.
				if ((DateTime.Now - lastRenderTime).TotalMilliseconds > 30)
				{
					lastRenderTime = DateTime.Now;
				}
				else
				{
					return;
				}
				
				isRendering = true;
				bool sceneBegun = false;

				try
				{
					device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, DrawingParameters.BackgroundColor, 1.0f, 0);
					device.BeginScene();
					sceneBegun = true;

					Color axisColor = MainPort.Strips[0].DrawingParameters.FGLineColor;
					Material matAxis = new Material();
					matAxis.Diffuse = axisColor;
					matAxis.Ambient  = axisColor;
					
					device.Material = matAxis;

					// Row-vector order applies these from left to right: turn pi about X, then
					// 3*pi/2 about Y, scale by 1.6, then move to (-1, -1, 1).
					device.SetTransform(TransformState.World, Matrix.RotationX((float) Math.PI) * Matrix.RotationY((float) (3 * Math.PI / 2)) * Matrix.Scaling(1.6f, 1.6f, 1.6f) * Matrix.Translation(new Vector3(-1f, -1f, 1f)));
					AxisMesh.DrawSubset(0);

		            matAxis.Ambient  = Color.White;
					matAxis.Diffuse  = Color.White;
					matAxis.Emissive = Color.White;

					device.Material = matAxis;

					device.SetTransform(TransformState.World, textViewMat[0]);
					textMeshY.DrawSubset(0);

					device.SetTransform(TransformState.World, textViewMat[1]);
					textMeshX.DrawSubset(0);

					device.SetTransform(TransformState.World, textViewMat[2]);
					textMeshZ.DrawSubset(0);

					matAxis.Diffuse = axisColor;
					matAxis.Ambient = axisColor;
					matAxis.Emissive = Color.Transparent;

					device.Material = matAxis;
					
					// The model itself only turns pi about Y. Only the arrow below follows the
					// readings.
					var mTrans = Matrix.Identity * Matrix.RotationY((float) Math.PI);
			
					device.SetTransform(TransformState.World, mTrans);

    				for (int i = 0; i < boxMeshMaterials.Length; i++)
	    			{
		    			device.Material = boxMeshMaterials[i];
			    		boxMesh.DrawSubset(i);
				    }

                    // Points the arrow along the measured vector. A fixed -pi/2 turn about X comes
                    // first, then the smoothed roll about X, then the smoothed pitch about Z.
                    boxMeshTransform = Matrix.Scaling(1f, 1f, 1f) *
                            Matrix.RotationX((float)(-Math.PI / 2)) *
                            Matrix.RotationX((float)accSampleOut.angleRoll) *
							Matrix.RotationZ((float)accSampleOut.anglePitch);

					float headSize = 0.1f;
		
                    // The arrow grows along -Z from near the origin. With length 1 and a head of
                    // 0.1, the shaft is centred at -0.5 and spans -0.95 to -0.05, and the cone is
                    // centred at -1 and spans -1.05 to -0.95.
                    device.SetTransform(TransformState.World, Matrix.Translation(0f, 0f, -accSampleOut.magnitude / 2) * boxMeshTransform);
					Material sensorInfo = new Material();
					sensorInfo.Ambient = Color.Red;
					sensorInfo.Diffuse = Color.Red;
					device.Material = sensorInfo;

					if (accSampleOut.magnitude < headSize)
					{
						// Just a short arrow
						var arrow = Mesh.CreateCylinder(device, 0.05f, 0.05f, accSampleOut.magnitude, 16, 1);
						arrow.DrawSubset(0);
						// The arrow meshes are created and released on every frame, because their
						// length changes with each sample.
						arrow.Dispose();
					}
					else
					{
						// Cylindrical shaft
						var arrow1 = Mesh.CreateCylinder(device, 0.05f, 0.05f, accSampleOut.magnitude - headSize, 16, 1);
						arrow1.DrawSubset(0);
						arrow1.Dispose();

						// Cone head
						device.SetTransform(TransformState.World, Matrix.Translation(0f, 0f, -accSampleOut.magnitude) * boxMeshTransform);
						var arrow2 = Mesh.CreateCylinder(device, 0.0f, 0.100f, headSize, 16, 1);
						arrow2.DrawSubset(0);
						arrow2.Dispose();
					}

					// Raw, unsmoothed values in 20-pixel rows, each in its strip's line colour.
					// This needs at least three strips on the port.
					valuesFont.DrawString(null, "X: " + accSampleOut.x.ToString() + "g", new Rectangle(this.BandPlotArea.ClientRectangle.X + 3, this.BandPlotArea.ClientRectangle.Y + 3, 100, 20), DrawTextFormat.Left | DrawTextFormat.ExpandTabs | DrawTextFormat.NoClip, MainPort.Strips[0].DrawingParameters.FGLineColor);
					valuesFont.DrawString(null, "Y: " + accSampleOut.y.ToString() + "g", new Rectangle(this.BandPlotArea.ClientRectangle.X + 3, this.BandPlotArea.ClientRectangle.Y + 23, 100, 20), DrawTextFormat.Left | DrawTextFormat.ExpandTabs | DrawTextFormat.NoClip, MainPort.Strips[1].DrawingParameters.FGLineColor);
					valuesFont.DrawString(null, "Z: " + accSampleOut.z.ToString() + "g", new Rectangle(this.BandPlotArea.ClientRectangle.X + 3, this.BandPlotArea.ClientRectangle.Y + 43, 100, 20), DrawTextFormat.Left | DrawTextFormat.ExpandTabs | DrawTextFormat.NoClip, MainPort.Strips[2].DrawingParameters.FGLineColor);

					device.EndScene();
					sceneBegun = false;
					device.Present();
				}
				catch (Exception e)
				{
					// Ending a scene that was begun lets the next frame call BeginScene again.
					// Resources are rebuilt only when the device reports it is hung or lost.
					if (sceneBegun)
						device.EndScene();
					Sysout.Get().DisplayUserMessage(EMessageSeverity.eError, "Render error: " + e.Message + " " + e.InnerException);
					if (initGraphics && (device.TestCooperativeLevel() == ResultCode.DeviceHung || device.TestCooperativeLevel() == ResultCode.DeviceLost))
					{
						pause = !OnResetDevice(device);
					}
				}

				isRendering = false;
			}
		}

		/// <summary>
		/// Inverting the view and clearing its translation leaves the camera's rotation alone. This
		/// keeps the letter meshes facing the camera wherever it orbits, while they stay at fixed
		/// points near the axis ends.
		/// </summary>
		private void RecomputeTextTransforms()
		{
			Matrix cameraRotation = cameraViewMat;
			cameraRotation.Invert();
			cameraRotation.M41 = 0;
			cameraRotation.M42 = 0;
			cameraRotation.M43 = 0;
			textViewMat[0] = cameraRotation * Matrix.Translation(-1.5f, -1.5f, -1.8f);
			textViewMat[1] = cameraRotation * Matrix.Translation(1.8f, -1.5f, 1.3f);
			textViewMat[2] = cameraRotation * Matrix.Translation(-1.5f, 1.8f, 1.5f);
		}

		/// <summary>
		/// Derives roll and pitch by atan2 from the latest three values, then blends them with the
		/// previous output. For (0, 0, 1), roll is 0 and pitch is 0 + pi. For z at or below 0, the
		/// pitch becomes 2*pi minus the raw pitch. A NaN angle keeps the previous one.
		/// </summary>
		private void filterACC()
		{
			AccData sampleIn = new AccData();

			sampleIn.x = (float) mCurrentValues[0];
			sampleIn.y = (float) mCurrentValues[1];
			sampleIn.z = (float) mCurrentValues[2];

            sampleIn.magnitude = (float)Math.Sqrt((sampleIn.x * sampleIn.x) + (sampleIn.y * sampleIn.y) + (sampleIn.z * sampleIn.z));

            var roll = (float)Math.Atan2(sampleIn.y, Math.Sqrt((sampleIn.z * sampleIn.z) + (0.01 * sampleIn.x * sampleIn.x)));
                
			var pitch = (float) Math.Atan2(-sampleIn.x, Math.Sqrt((sampleIn.y * sampleIn.y) + (sampleIn.z * sampleIn.z)));

            if (0 < sampleIn.z)
            {
                // Don't change the roll
                sampleIn.angleRoll = roll;
                sampleIn.anglePitch = pitch + (float)Math.PI;
            }
            else
            {
                // Mirror the pitch (roll remains unchanged)
                sampleIn.angleRoll = roll;
                sampleIn.anglePitch = (float)Math.PI - pitch + (float)Math.PI;
            }

			if (Single.IsNaN(sampleIn.angleRoll))
				sampleIn.angleRoll = accSampleOut.angleRoll;

			if (Single.IsNaN(sampleIn.anglePitch))
				sampleIn.anglePitch = accSampleOut.anglePitch;

			// The raw axis values are copied unsmoothed, for the text readouts.
			accSampleOut.x = sampleIn.x;
			accSampleOut.y = sampleIn.y;
			accSampleOut.z = sampleIn.z;

            // Length uses 75% new and 25% old: old 1.0 and new 2.0 give 1.75. The angles move
            // halfway toward each new value, so from 0 a pitch of 2*pi first yields pi.
            accSampleOut.magnitude = (0.75f * sampleIn.magnitude) + (0.25f * accSampleOut.magnitude);
            accSampleOut.anglePitch = (0.50f * sampleIn.anglePitch) + (0.50f * accSampleOut.anglePitch);
            accSampleOut.angleRoll = (0.50f * sampleIn.angleRoll) + (0.50f * accSampleOut.angleRoll);
		}
	}
}
