/*
 * Shows a live 3D Direct3D 9 view inside a plot band: incoming channel samples are fused into a
 * rotation and drawn as a rotated model, with a fixed axis triad, X/Y/Z labels, an arrow and three
 * text readouts. Data flows from HandleTimeAvailable, which asks each data user to load, to
 * HandleDataReady, which in chart-plotter mode passes one value to SetValue. SetValue stores it
 * per strip in mCurrentValues, runs filterACC to update accSampleOut through the static ahrs
 * filter, and requests Render. PrepForRun creates the device through InitializeGraphics, and
 * OnResetDevice rebuilds fonts, meshes, lights and matrices after creation, resize or device loss.
 * Render and OnResetDevice share a lock on the instance and are gated by the initGraphics, pause,
 * isRendering and isResetting flags. Mouse drags move the camera or change field of view and
 * aspect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using Utilities;
using Base;
using DF.SignalCache;
using System.ComponentModel;
using SlimDX;
using SlimDX.Direct3D9;
using System.IO;

// This is the general DataFlow namespace.
namespace DF
{
	// This is a plugin output. The attribute below names the maker and the maker's URL.
	[Base.CompanyInfo(
	Name = "Evrelix, Inc.",
	Url = "www.Evrelix.com")]
	[ToolboxItem(true)]
    public class POPlotIMU : PipelineOutputBase
    {
        // This is how your plugin iwll be registered with the system.
        public const String ksPOPlot3Axis = "POPlot3Axis";

        private System.ComponentModel.IContainer components;
        private BandPlotArea bandPlotArea1;

        protected override void Dispose(bool disposing)
        {
            // Graphics resources are released through ClearAllChannelStuff before the container
            // and the base, on both the disposing and the finalizer path.
            ClearAllChannelStuff();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// A single BandPlotArea fills the control; the Direct3D device later presents into that
        /// child's window handle, not into this control's.
        /// </summary>
        private void InitializeComponent()
        {
            this.bandPlotArea1 = new BandPlotArea();
            this.SuspendLayout();
            // 
            // bandPlotArea1
            // 
            this.bandPlotArea1.Dock = DockStyle.Fill;
            this.bandPlotArea1.InstanceName = "BI2";
            this.bandPlotArea1.Location = new System.Drawing.Point(0, 0);
            this.bandPlotArea1.Name = "bandPlotArea1";
            this.bandPlotArea1.ParentBand = null;
            this.bandPlotArea1.Size = new System.Drawing.Size(733, 341);
            this.bandPlotArea1.TabIndex = 0;
            // 
            // POPlotIMU
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.bandPlotArea1);
            this.Name = ksPOPlot3Axis;
            this.Size = new System.Drawing.Size(733, 341);
            this.ResumeLayout(false);
        }
        #endregion
        /// <summary>
        /// Set for the whole of OnResetDevice, so a nested call, such as the one from Render's
        /// error path, returns true at once instead of resetting again.
        /// </summary>
        private bool isResetting = false;
        /// <summary>
        /// True from the first left-button move until a move arrives with no button held; MouseMove
        /// uses it to tell a drag start from a drag step.
        /// </summary>
        private bool inDrag = false;

        // graphics
        private Device device;
        /// <summary>
        /// Reloaded from an embedded resource on every reset and drawn with accSampleOut.rotation
        /// as its world transform.
        /// </summary>
        private Mesh boxMesh = null;
        /// <summary>
        /// Built only while null, so only the first mesh load fills it; later resets keep this
        /// array, and Render draws one subset per entry.
        /// </summary>
        private Material[] boxMeshMaterials = null;
        /// <summary>
        /// Recomputed every frame in Render as a fixed rotation for the arrow, independent of the
        /// fused rotation.
        /// </summary>
        private Matrix boxMeshTransform;
        private Matrix boxMeshCenteringTransform;
        /// <summary>
        /// While true Render returns at once; set when a reset fails or, on resize, when the window
        /// is minimized or this control is hidden.
        /// </summary>
        private bool pause = false;
        /// <summary>
        /// Set just before device creation and cleared only if creation throws; it gates Render,
        /// resets on resize or device loss, and disposal in ClearAllChannelStuff.
        /// </summary>
        private bool initGraphics = false;
        /// <summary>
        /// Set inside the lock for one frame; Render returns early while it is set, which also
        /// makes the Render call at the end of a nested OnResetDevice do nothing.
        /// </summary>
        private bool isRendering = false;
        /// <summary>
        /// Latest value for each strip, in MainPort.Strips order; sized in FinalInit and also used
        /// as the lock object in SetValue.
        /// </summary>
        private float[] mCurrentValues;
        /// <summary>
        /// What Render draws: the rotation for the model, the arrow length and the three printed
        /// values.
        /// </summary>
        private AccData accSampleOut;
        
        // plane info
        private Mesh AxisMesh = null;
        /// <summary>
        /// Extruded text meshes for the axis labels, rebuilt from sysFont on each reset.
        /// </summary>
        private Mesh textMeshX = null;
        private Mesh textMeshY = null;
        private Mesh textMeshZ = null;

        // matrices for transformations and coloring
        Point lastMousePos = new Point();
        /// <summary>
        /// Render drops any frame that starts within 30 ms of the last drawn one.
        /// </summary>
        DateTime lastRenderTime = DateTime.Now;

        // views and cameras
        const float cameraDist = 0.4f;
        /// <summary>
        /// Filled once in InitializeGraphics; OnResetDevice updates only the back buffer size
        /// before each Reset.
        /// </summary>
        PresentParameters presentParams = new PresentParameters();
        Matrix cameraViewMat = new Matrix();
        /// <summary>
        /// World matrices for the labels: index 0 places Y, 1 places X and 2 places Z.
        /// </summary>
        Matrix[] textViewMat = new Matrix[3];
        Vector3 cameraPosPoint;
        /// <summary>
        /// Gives only a direction: ComputeCameraViewMat scales the point so the camera always sits
        /// 1/cameraDist = 2.5 units from the origin.
        /// </summary>
        PointF cameraPos = new PointF(2.35f, 2.5f);
        /// <summary>
        /// Vertical field of view in radians; Ctrl+drag keeps it between π/8 and 2π/3.
        /// </summary>
        float cameraAngle = (float)Math.PI / 2;
        /// <summary>
        /// Multiplier on the window's own aspect ratio; Ctrl+drag keeps it between 0.5 and 1.5.
        /// </summary>
        float cameraAspect = 1.0f;

        // text stuff
        SlimDX.Direct3D9.Font valuesFont;
        /// <summary>
        /// GDI font recreated on every reset; both valuesFont and the label meshes are built from
        /// it.
        /// </summary>
        System.Drawing.Font sysFont;

        /// <summary>
        /// Value type, so accSampleOut is updated field by field in place; rotation is a full world
        /// matrix, not angles.
        /// </summary>
        private struct AccData
        {
            public float x;
            public float y;
            public float z;
            public Matrix rotation;
            public float magnitude;

        }

        /// <summary>
        /// All setup runs in CommonInit; the device is not created here but later in PrepForRun.
        /// </summary>
        public POPlotIMU()
        {
            CommonInit();

        }

        /// <summary>
        /// Returns true only if a Direct3D object can be created; any exception gives false, and
        /// the object is always disposed.
        /// </summary>
        public static bool CheckD3DXSupport()
        {
            // just check that DirectX9.0c is installed
            Direct3D test = null;
            bool ret = false;
            try
            {
                test = new Direct3D();
                ret = true;
            }
            catch
            {
                ret = false;
            }
            finally
            {
                if (test != null)
                    test.Dispose();
            }
            return ret;
        }

        #region Cloning support

        /// <summary>
        /// Adds no state of its own to the base clone; graphics resources are not part of the copy.
        /// </summary>
        public override Object Clone()
        {
            POPlotIMU lClone = (POPlotIMU)base.Clone();

            return lClone;
        }

        #endregion

        /// <summary>
        /// Reads the first 12 bytes of each vertex as its position, then jumps ahead by
        /// BytesPerVertex; with a 32-byte vertex it reads bytes 0–11 and the next read starts at
        /// 32.
        /// </summary>
        static BoundingBox ComputeBoundingBox(Mesh mesh)
        {
            List<Vector3> vertexList = new List<Vector3>(mesh.VertexCount);
            DataStream vertexStream = mesh.LockVertexBuffer(LockFlags.ReadOnly);
            while (vertexStream.Position < vertexStream.Length)
            {
                long pos = vertexStream.Position;
                Vector3 vertex = vertexStream.Read<Vector3>();
                vertexList.Add(vertex);
                vertexStream.Position = pos + mesh.BytesPerVertex;
            }
            mesh.UnlockVertexBuffer();

            return BoundingBox.FromPoints(vertexList.ToArray());
        }

        void CommonInit()
        {
            // The designer controls must exist before BandPlotArea is used below.
            InitializeComponent();

            // create dummy port
            MainPort = new POPort(ksPlotTimeSeries, EDFChannelDataType.eTimeSeries, 16, 0);
            // One time-series input port; the rest of the class indexes its strips 0 to 8 for
            // fusion and 0 to 2 for text colours.
            PortList.Add(MainPort);

            MinHeight = 30;
			ShowMarkersGradient = true;

            BandYAxis = null;

            // Drags are handled on the plot area, since it covers the whole control.
            BandPlotArea.MouseMove += POPlot3Axis_MouseMove;

            // The filter is static, so every new instance replaces the one shared by all
            // instances; Beta is changed again after each update.
            ahrs = new MadgwickAHRS(0f, 1f);
            ahrs.SamplePeriod = 0.006756757f;
            ahrs.Beta = 1f;
        }

        // Initialize DirectX objects
        public const string ksPlotTimeSeries = "Time Series";
        /// <summary>
        /// Returns false and leaves initGraphics false if device creation or the first reset throws
        /// a Direct3D9Exception.
        /// </summary>
        bool InitializeGraphics()
        {
            // Turns off WinForms double buffering and makes the area opaque and user painted, so
            // GDI painting does not overwrite what Direct3D presents.
            this.BandPlotArea.SetStyles(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, false);
            this.BandPlotArea.SetStyles(ControlStyles.UserPaint | ControlStyles.Opaque, true);
            // Set before the device exists because OnResetDevice ends with Render, which does
            // nothing unless this is true.
            initGraphics = true;
            try
            {
                presentParams.Windowed = true;
                presentParams.SwapEffect = SwapEffect.Discard;
                presentParams.EnableAutoDepthStencil = true;
                presentParams.AutoDepthStencilFormat = Format.D16;
                presentParams.BackBufferCount = 1;
                presentParams.PresentFlags = PresentFlags.DiscardDepthStencil;
                presentParams.BackBufferFormat = Format.X8R8G8B8;
                presentParams.BackBufferHeight = BandPlotArea.Height;
                presentParams.BackBufferWidth = BandPlotArea.Width;
                presentParams.DeviceWindowHandle = BandPlotArea.Handle;
                presentParams.Multisample = MultisampleType.NonMaskable;
                presentParams.MultisampleQuality = 1;
                presentParams.PresentationInterval = PresentInterval.Default;

                Direct3D direct = new Direct3D();
                // Multithreaded is needed because meshes are built on Parallel.Invoke workers and
                // frames are drawn from thread-pool threads.
                device = new Device(direct, 0, DeviceType.Hardware, BandPlotArea.Handle, CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded, presentParams);
                // OnResetDevice resets the new device again and loads every resource; if it fails,
                // pause stays true until a later reset succeeds.
                pause = !OnResetDevice(device);
 
				direct.Dispose();
            }
            catch (Direct3D9Exception)
            {
                initGraphics = false;
                return false;
            }
            return true;
        }


		// Setting state and graphics resources. This is the central call to set all graphics resources up
		// on initialization and resize.
		public bool OnResetDevice (Device dev) 
		{
            // A zero-size area cannot back a buffer, so this fails and the caller sets pause; a
            // later resize retries.
            if ((int)BandPlotArea.Height == 0 || (int)BandPlotArea.Width == 0)
            {
                return false;
            }
		    // Returns true when a reset is already running, so re-entry through Render or a data
		    // handler does not start a second one.
		    if (false == !isResetting)
            {
				return true;
			}
            isResetting = true;

			// The same lock Render takes, so no frame draws while the device and resources are
			// swapped.
			lock (this) 
			{
                if (valuesFont != null)
                {
                    valuesFont.Dispose();
                    valuesFont = null;
                }
                presentParams.BackBufferHeight = BandPlotArea.Height;
                presentParams.BackBufferWidth = BandPlotArea.Width;
                try
                {
                    // Reset needs the new back buffer size; on failure the flag is cleared and
                    // false makes the caller pause rendering.
                    device.Reset(presentParams);
                }
                catch (Direct3D9Exception)
                {
                    isResetting = false;
                    return false;
                }

                // Per device state changes
                device.SetRenderState(RenderState.CullMode, Cull.Counterclockwise);
                device.SetRenderState(RenderState.DitherEnable, true);
                device.SetRenderState(RenderState.MultisampleAntialias, true);
                device.SetRenderState(RenderState.DestinationBlend, Blend.DestinationAlpha);
                device.SetRenderState(RenderState.ZEnable, true);
                device.SetRenderState(RenderState.Lighting, false);
                device.SetRenderState(RenderState.Lighting, true);

				// Filled by the first loader below and read there only.
				ExtendedMaterial[] materials = null;

				if (boxMesh != null)
				{
					boxMesh.Dispose ();
				}

    			if (sysFont != null)
    			{
    				sysFont.Dispose();
    			}

                // The integer size 1000 / Height is clamped to 6..48: at the default height 341 it
                // is 2, so 6 is used; at height 50 it is 20; at height 10 it is 100, so 48 is
                // used.
                sysFont = new System.Drawing.Font(SystemFonts.MessageBoxFont.Name, Utilities.Utilities.Clamp(1000 / BandPlotArea.Height, 6, 48), FontStyle.Bold, GraphicsUnit.World, 0);
                valuesFont = new SlimDX.Direct3D9.Font(device, sysFont);

                // Old meshes are disposed before the loaders below assign new ones.
                if ((object)AxisMesh != null)
                    AxisMesh.Dispose();
                if ((object)textMeshX != null)
                    textMeshX.Dispose();
                if ((object)textMeshY != null)
                    textMeshY.Dispose();
                if ((object)textMeshZ != null)
                    textMeshZ.Dispose();


                // gotta load all these files in individually on their own threads

                System.Threading.Tasks.Parallel.Invoke(
                    () => 
                    {
                        // Parallel.Invoke returns only after all three loaders finish, so lights,
                        // matrices and Render below see every mesh in place.
                        boxMesh = Mesh.FromMemory(device, Properties.Resources.trigno_directx, MeshFlags.Managed);
                        // Optimize for min size
                        boxMesh.OptimizeInPlace(MeshOptimizeFlags.Compact | MeshOptimizeFlags.VertexCache | MeshOptimizeFlags.AttributeSort);

                        materials = boxMesh.GetMaterials();

                        var vertexLayout = boxMesh.VertexBuffer.Description;
                        boxMesh.VertexBuffer.Lock(0, 0, LockFlags.ReadOnly);
                        var vertexBounds = ComputeBoundingBox(boxMesh);
                        boxMesh.VertexBuffer.Unlock();

                        // Determine translation transform to center cube
                        boxMeshCenteringTransform = Matrix.Identity;
                        // Every subset is given DimGray diffuse and ambient, whatever the file's
                        // own material colours are.
                        if (boxMeshMaterials == null)
                        {
                            boxMeshMaterials = new Material[materials.Length];
                            for (int i = 0; i < materials.Length; i++)
                            {
                                boxMeshMaterials[i] = materials[i].MaterialD3D;
                                boxMeshMaterials[i].Diffuse = Color.DimGray;
                                boxMeshMaterials[i].Ambient = Color.DimGray;
                                if (boxMeshMaterials[i].Diffuse.Red == 0 &&
                                    boxMeshMaterials[i].Diffuse.Green == 0 &&
                                    boxMeshMaterials[i].Diffuse.Blue == 0)
                                {
                                    boxMeshMaterials[i].Diffuse = Color.DimGray;
                                    boxMeshMaterials[i].Ambient = Color.DimGray;
                                }


                            }
                        }
                    },
                    () =>
                    {
                        // The axis triad is drawn as one subset with a fixed transform in Render.
                        AxisMesh = Mesh.FromMemory(device, Properties.Resources.ortho_arrows, MeshFlags.Managed);
                        // Optimize for min size
                        AxisMesh.OptimizeInPlace(MeshOptimizeFlags.Compact | MeshOptimizeFlags.VertexCache | MeshOptimizeFlags.AttributeSort);

                    },
                    () => 
                    {
                        // Deviation 0.1 and extrusion 0.01 in font units; the labels are rebuilt
                        // at each reset, so their glyphs follow the font size chosen above.
                        textMeshX = Mesh.CreateText(device, sysFont, "X", 0.1f, 0.01f);
                        textMeshX.OptimizeInPlace(MeshOptimizeFlags.Compact | MeshOptimizeFlags.VertexCache | MeshOptimizeFlags.AttributeSort);

                        textMeshY = Mesh.CreateText(device, sysFont, "Y", 0.1f, 0.01f);
                        textMeshY.OptimizeInPlace(MeshOptimizeFlags.Compact | MeshOptimizeFlags.VertexCache | MeshOptimizeFlags.AttributeSort);

                        textMeshZ = Mesh.CreateText(device, sysFont, "Z", 0.1f, 0.01f);
                        textMeshZ.OptimizeInPlace(MeshOptimizeFlags.Compact | MeshOptimizeFlags.VertexCache | MeshOptimizeFlags.AttributeSort);
                    }
                );

                // Reset returns lights and transforms to their defaults, so both are set again
                // after every reset.
                SetupLights();
                SetupMatrices();
            }

            // Called after the lock is released; when this reset was itself started from Render,
            // isRendering is still set and this call returns at once.
            Render();
            isResetting = false;
            return true;
        }

        /// <summary>
        /// Places the camera on a sphere of radius 2.5 around the origin, looking at the origin
        /// with Y up.
        /// </summary>
        private void ComputeCameraViewMat()
        {

            // With the default (2.35, 2.5): sqrt(25 + 5.5225 + 6.25) ≈ 6.064, multFac ≈ 2.426,
            // giving a camera at about (0.97, 1.03, −2.06), whose length is 2.5.
            float multFac = cameraDist * (float)Math.Sqrt(25 + cameraPos.X * cameraPos.X + cameraPos.Y * cameraPos.Y);
            cameraPosPoint = new Vector3(cameraPos.X / multFac, cameraPos.Y / multFac, -5.0f / multFac);

            cameraViewMat = Matrix.LookAtLH(cameraPosPoint, new Vector3(0, 0, 0), new Vector3(0, 1.0f, 0));
            // Label transforms depend on the view matrix, so they are rebuilt every time the view
            // changes.
            RecomputeTextTransforms();
            if (device != null)
                device.SetTransform(TransformState.View, cameraViewMat);
        }
        

        /// <summary>
        /// Rebuilds the view and then the projection; device transforms are set only once a device
        /// exists.
        /// </summary>
        void SetupMatrices()
        {

            ComputeCameraViewMat();

            // Adjust when window is resized
            float aspect = (this.cameraAspect * this.BandPlotArea.Width) / (float)this.BandPlotArea.Height;
            // The window aspect is scaled by cameraAspect: 733×341 with multiplier 1 gives about
            // 2.15; near and far planes are 0.1 and 10.
            if (device != null)
                device.SetTransform (TransformState.Projection, 
                Matrix.PerspectiveFovLH
				(cameraAngle, aspect, // This moves front and back of plane toward and away from the camera
				.1f, 10.0f));
        }


        // some 3 point lights. hasn't been optimized yet.
        void SetupLights()
        {
            #region Light

            // Three white directional lights from (1,1,1), (1,−1,1) and (−1,−1,1), so the model is
            // lit from several sides.
            Light light = new Light();
            light.Type = LightType.Directional;
            light.Diffuse = Color.White;
            light.Ambient = Color.Black;
            light.Direction = new Vector3(1f, 1f, 1f);
            light.Specular = Color.White;

            light.Attenuation0 = 0.0f;
            light.Attenuation1 = 0.2f;
            light.Attenuation2 = 0.1f;
            light.Range = 10f;

            device.SetLight(0, light);
            device.EnableLight(0, false);
            device.EnableLight(0, true);

            light = new Light();
            light.Type = LightType.Directional;
            light.Diffuse = Color.White;
            light.Ambient = Color.Black;
            light.Direction = new Vector3(1f, -1f, 1f);
            light.Specular = Color.White;

            light.Attenuation0 = 0.0f;
            light.Attenuation1 = 0.2f;
            light.Attenuation2 = 0.1f;
            light.Range = 10f;

            device.SetLight(1, light);
            device.EnableLight(1, false);
            device.EnableLight(1, true);

            // Set up a white light.

            light = new Light();
            light.Type = LightType.Directional;
            light.Diffuse = Color.White;
            light.Ambient = Color.Black;
            light.Direction = new Vector3(-1f, -1f, 1f);
            light.Specular = Color.White;

            // Attenuation determines how the light falls off
            // in relation to its distance from the mesh.
            light.Attenuation0 = 0.0f;
            light.Attenuation1 = 0.2f;
            light.Attenuation2 = 0.1f;
            light.Range = 10f;

            device.SetLight(2, light);
            device.EnableLight(2, false);
            device.EnableLight(2, true);

            #endregion
        }


        /// <summary>
        /// A successful reset resizes the back buffer to the new area size; failure, minimizing or
        /// hiding all stop Render through pause.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            pause = Sysout.MF.WindowState == FormWindowState.Minimized || !Visible;

            if (initGraphics && !pause)
            {
                pause = !OnResetDevice(device);
            }

            base.OnResize(e);
        }

        private static Logger logger = new Logger("PlottingControl");

        /// <summary>
        /// A drag starts on the first move with the left button held: it records the position and
        /// returns, so nothing moves until the next move.
        /// </summary>
        void POPlot3Axis_MouseMove(object sender, MouseEventArgs e)
        {
            if (!inDrag && e.Button == MouseButtons.Left)
            {
                inDrag = true;
                if (Control.ModifierKeys != Keys.Control)
                    Cursor = System.Windows.Forms.Cursors.SizeAll;

                lastMousePos = e.Location;
                return;

            }
            if (inDrag)
            {
                if (e.Button == MouseButtons.None)
                {
                    inDrag = false;
                    Cursor = System.Windows.Forms.Cursors.Arrow;
                }
                else if (e.Button == MouseButtons.Left)
                {
                    // With Ctrl held the larger of the vertical and horizontal moves decides
                    // whether field of view or aspect changes.
                    if (Control.ModifierKeys == Keys.Control)
                    {
                        // Adjust field of view or aspect
                        if (Math.Abs(e.Y - lastMousePos.Y) > Math.Abs(e.X - lastMousePos.X))
                        {

                            Cursor = Cursors.SizeNS;
                            // A full-height drag adds π; at height 341 a 34-pixel drag down adds
                            // π·34/341 ≈ 0.31 rad before the clamp.
                            cameraAngle += (float)Math.PI * (e.Y - lastMousePos.Y) / BandPlotArea.Height;
                            cameraAngle = Utilities.Utilities.Clamp(cameraAngle, (float)Math.PI / 8, (float)Math.PI * 2 / 3);
                        }
                        else
                        {
                            Cursor = Cursors.SizeWE;
                            // Dragging right lowers the multiplier: 73 pixels on a 733-wide area
                            // takes off about 0.1.
                            cameraAspect -= (e.X - lastMousePos.X) / (float)BandPlotArea.Width;
                            cameraAspect = Utilities.Utilities.Clamp(cameraAspect, 0.5f, 1.5f);
                        }
                        SetupMatrices();

                        lastMousePos = e.Location;
                        Render();
                    }
                    else
                    {
                        // Move camera
                        cameraPos = new PointF(cameraPos.X - (e.X - lastMousePos.X) / 20.0f, cameraPos.Y + (e.Y - lastMousePos.Y) / 20.0f);

                        // Each pixel moves the camera direction by 1/20: 40 pixels right lowers X
                        // by 2, and 40 pixels down raises Y by 2.
                        ComputeCameraViewMat();
                        lastMousePos = e.Location;
                        Render();
                    }
                }

            }
        }

		/// <summary>
		/// Markers are drawn over the plot area, not over this control.
		/// </summary>
		public override Control MarkerTailSurface
		{
			get
			{
				return BandPlotArea;
			}
		}


		/// <summary>
		/// Uses the registration name, not the class name, e.g. "POPlot3Axis.2".
		/// </summary>
		public override String ToString() 
        {
            return ksPOPlot3Axis + "." + InstanceNumber;
        }
        public BandPlotArea BandPlotArea
        {
            get
            {
                return this.bandPlotArea1;
            }
        }

        /// <summary>
        /// Data sources are hooked before the device is made, and the device needs the plot area's
        /// handle to exist.
        /// </summary>
        public override void PrepForRun()
        {
            base.PrepForRun();
            HookInputCDSs();
            InitializeGraphics();
        }
           
        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
        }

        /// <summary>
        /// The displayed state is reset to an identity rotation, zero values and a unit arrow
        /// before any new sample arrives.
        /// </summary>
        public override void StartDF()
        {
            if (initGraphics)
                SetupMatrices();

            logger.UseBuffering = true;
            accSampleOut.x = 0.0f;
            accSampleOut.y = 0.0f;
            accSampleOut.z = 0.0f;
            accSampleOut.rotation = Matrix.Identity;
            accSampleOut.magnitude = 1.0f;
            // Loads the calibration files on every start when present; a bad row throws out
            // of StartDF before the base start runs.
            tmp();
            base.StartDF();
            
        }     
       

        public override void StopDF()
        {
            logger.UseBuffering = false;
            base.StopDF();
        }
        /// <summary>
        /// Runs once the band is set up: sizes the value array, lays out, loads data, draws once
        /// and then restores saved settings.
        /// </summary>
        public override void FinalInit()
        {
            SetupYAxis();

            this.SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            this.BandPlotArea.ParentBand = this;

            BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
            BandPlotArea.Dock = DockStyle.Fill;
            // One slot per strip; filterACC reads slots 0 to 8, so fusion needs at least nine
            // strips.
            this.mCurrentValues = new float[this.MainPort.Strips.Count];
            this.DoLayout();
            this.LoadAllData();
            this.Render();

            if (RestoredParameterStream != null)
            {
                DeserializeParameters(RestoredParameterStream);
            }
        }

        /// <summary>
        /// Reads the old bounds and zoom before the base applies the change, so LoadAllData can
        /// compare them with the new ones.
        /// </summary>
        public override void TimeAxisChanged(TimeAxisChangedEventArgs e)
        {
            SampleTime oldLeftT = ThisTimeAxis.LeftTime;
			SampleTime oldRightT = ThisTimeAxis.RightTime;
            int oldDataZoomFactor = ThisTimeAxis.DataZoomFactor;

            base.TimeAxisChanged(e);

            Render ();

            LoadAllData(oldLeftT, oldRightT, oldDataZoomFactor);
        }

        public override void DoneWithBand()
        {
            // let go of all the cdss we were observing
            UnhookFromCDSs();    
        }

        // OverrideCDSEvents Overrides
        protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
        {
            // Sample step per vertex is zoom times the channel-to-system rate ratio, at least 1:
            // zoom 4 with 2000 vs 1000 Hz gives 8, and zoom 1 with 500 vs 1000 Hz gives 0.5,
            // raised to 1.
            base.HandleTimeAvailable(e, cds);

            InputBlockChannel icbig = e.mChannel.OriginChannel as InputBlockChannel;
            int samplesPerVertex = (int)Math.Max(ThisTimeAxis.DataZoomFactor *
                (icbig.PerChannelSampleRate / DFController.Get().SampleRate), 1);

            foreach (DataUser du in cds.DataUsers)
            {   
                du.LoadData(e.mChannel, e.mT1, e.mT2, samplesPerVertex);
            }
        }

        /// <summary>
        /// Updates the model only in chart-plotter mode, and checks afterwards for a device that
        /// needs resetting.
        /// </summary>
        protected override void HandleDataReady(DataUser.DataReadyEventArgs e, ChannelDataSource cds, DataUser du)
        {
            base.HandleDataReady(e, cds, du);

            if (BandPlotArea.IsDisposed)
                return; // dispose called..
            if (!e.mChannel.Enabled)
                return; // channel is disabled

            InputBlockChannel icbig = e.mChannel.OriginChannel as InputBlockChannel;
            double sampleRatio = icbig.PerChannelSampleRate / DFController.Get().SampleRate;

            // Block times are in channel samples; dividing by the ratio puts them in axis time,
            // and blocks wholly outside the visible range are skipped.
            if ((e.mT1 / sampleRatio) >= ThisTimeAxis.RightTime || (e.mT2 / sampleRatio) <= ThisTimeAxis.LeftTime)
                return; // not in the data ready range given

            OMStrip strip = DFController.Get().DFOutputManagerBlock.GetStripForCDS(cds, du);

            if (DFController.Get().ChartPlotterMode)
            {
                // The model shows a single value per block, taken at the block's midpoint time.
                SetValue(strip, (e.mT2 + e.mT1) / 2.0, e.mCe);
            }
            // A hung, lost or not-yet-reset device is reset here so the next render can draw again;
            // pause stays set if the reset fails.
            if (initGraphics && (
                device.TestCooperativeLevel() == ResultCode.DeviceHung ||
                device.TestCooperativeLevel() == ResultCode.DeviceLost ||
                device.TestCooperativeLevel() == ResultCode.DeviceNotReset))
            {
                pause = !OnResetDevice(device);	// rebuild resources and reset device state
            }

        }
        // main function called as we receive data
        // renders data as it is received
        
        void SetValue(OMStrip strip, SampleTime t, DF.SignalCache.CacheEntry ce)
        {
            // adds new sample from cache to old values and filters
            int iChannel = MainPort.Strips.IndexOf(strip);
            // lock for writes
            lock (this.mCurrentValues)
            {
                // Without cached data the value comes from the channel source; otherwise it is
                // indexed by the offset from the block start, and any exception falls back to the
                // source.
                if (ce == null || ce.Data == null)
                {
                    OutputManagerChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
                    mCurrentValues[iChannel] = (float)chan.ChannelDataSource.GetValueAt(t);
                }
                else
                {
                    try
                    {
                        mCurrentValues[iChannel] = (float)ce.Data[(long)(t - ce.T1)];
                    }
                    catch
                    {
                        OutputManagerChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
                        mCurrentValues[iChannel] = (float)chan.ChannelDataSource.GetValueAt(t);
                    }
                }

                // Runs while the lock is held, so it sees this write and never overlaps another
                // SetValue.
                filterACC();

 
            }
            // Render throttles and may defer to a thread-pool thread, so not every sample produces
            // a frame.
            Render();
        }

        /// <summary>
        /// Returns until the time axis, the plot area, their parents and the device all exist.
        /// </summary>
        public override void DoLayout()
        {
            if (this.ThisTimeAxis == null ||
                this.BandPlotArea == null ||
                this.BandPlotArea.Parent == null ||
                this.ThisTimeAxis.Parent == null || device == null)
            {
                return;
            }
            BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
           
            SetupMatrices();
        }

        /// <summary>
        /// Converts axis times into channel samples using the first strip only: with a ratio of 2,
        /// left time 100 becomes 200, and zoom 3 gives a step of 6.
        /// </summary>
        void LoadAllData()
        {
            // need to convert from t time to sample values into each CDS
            OutputManagerChannel chan = (DFController.Get().DFOutputManagerBlock.GetChanForStrip (MainPort.Strips [0]));
                
            InputBlockChannel icbig = chan.OriginChannel as InputBlockChannel;
            double sampleDev = icbig.PerChannelSampleRate / DFController.Get().SampleRate;
            int samplesPerStep = Utilities.Utilities.RoundI(ThisTimeAxis.DataZoomFactor * sampleDev);
            LoadAllData(ThisTimeAxis.LeftTime*sampleDev, ThisTimeAxis.RightTime*sampleDev, samplesPerStep);
        }
        
        /// <summary>
        /// Every paint is turned into a Direct3D frame; GDI draws nothing here.
        /// </summary>
        public override void DoPaint(System.Windows.Forms.PaintEventArgs inArgs)
        {
            Render();
        }
        /// <summary>
        /// Also called from Dispose; resources are released only if graphics setup was started.
        /// </summary>
        public override void ClearAllChannelStuff()
        {
            base.ClearAllChannelStuff();
            if (initGraphics)
            {
                // A failed or partial setup can leave some of these null, so each is checked.
                if (boxMesh != null) boxMesh.Dispose();
                if (AxisMesh != null) AxisMesh.Dispose();
                if (textMeshX != null) textMeshX.Dispose();
                if (textMeshY != null) textMeshY.Dispose();
                if (textMeshZ != null) textMeshZ.Dispose();

                if (valuesFont != null) valuesFont.Dispose();
                if (device != null) device.Dispose();
            }
        }  

        // rendering code for graphics
        void Render()
        {
            // The three guards skip a frame before graphics exist, while paused or while another
            // frame is being drawn.
            if (!initGraphics)
                return;

            if (pause)
                return;

            if (isRendering)
                return;

            

            // On a thread with a message loop, such as the UI thread, the frame is moved to a
            // thread-pool thread, where this check is false and drawing proceeds.
            if (Application.MessageLoop)
            {
                ThreadPool.QueueUserWorkItem(o => 
                {
                    Render();
                });
                return;
            }
            

            lock (this)
            {
                // Throttles to one frame per 30 ms; frames asked for sooner are dropped, not
                // queued.
                if ((DateTime.Now - lastRenderTime).TotalMilliseconds > 30)
                {
                    lastRenderTime = DateTime.Now;
                }
                else
                {
                    return;
                }

                isRendering = true;

                try
                {
                    device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, DrawingParameters.BackgroundColor, 1.0f, 0);
                    device.BeginScene();


				    // The first strip's line colour tints the axis triad and is kept for the arrow
				    // section.
				    Color lightColor = MainPort.Strips [0].DrawingParameters.FGLineColor;
				    Material matForShader = new Material();
				    matForShader.Diffuse = lightColor;
                    matForShader.Ambient = lightColor;
                    
                    device.Material = matForShader;   // Mesh uses current material
				
					// Transform axis and draw it
					device.SetTransform(TransformState.World,
						Matrix.RotationX((float)Math.PI) *
						Matrix.RotationY(270/180f*(float)Math.PI) *
						Matrix.Scaling(1.6f, 1.6f, 1.6f) *
						Matrix.Translation(new Vector3(-1, -1, 1)));

					// Row-vector matrices apply left to right: flip about X by π, turn 270° about
					// Y, scale by 1.6, then move to (−1, −1, 1).
					AxisMesh.DrawSubset(0);
					// Transform text and draw it. Axis label transforms set in RecomputeTextTranforms
                    matForShader.Ambient = Color.White;
                    // Emissive white keeps the labels white whatever the lights do; it is cleared
                    // again before the model is drawn.
                    matForShader.Diffuse = Color.White;
                    matForShader.Emissive = Color.White;
                    device.Material = matForShader;

					device.SetTransform(TransformState.World, textViewMat[0]);
					textMeshY.DrawSubset(0);
                        
					device.SetTransform(TransformState.World, textViewMat[1]);

					textMeshX.DrawSubset(0);
					device.SetTransform(TransformState.World, textViewMat[2]);

					textMeshZ.DrawSubset(0);

                    matForShader.Diffuse = lightColor;
                    matForShader.Ambient = lightColor;
                    matForShader.Emissive = Color.Transparent;

                    device.Material = matForShader;
                    // The model is the only object drawn with the fused rotation; the axes, labels
                    // and arrow stay fixed.
                    device.SetTransform(TransformState.World, accSampleOut.rotation);
                    for (int i = 0; i < boxMeshMaterials.Length; ++i)
                    {

                        // Each subset's own material replaces the tinted material set above.
                        device.Material = boxMeshMaterials[i];
                        boxMesh.DrawSubset(i);
                    }
                    boxMeshTransform = Matrix.Scaling(1.0f, 1.0f, 1.0f) * Matrix.RotationX((float)(-1 * (float)Math.PI / 2));
                    float tipSize = .1f;
                    // The arrow is built along −Z and then turned by −π/2 about X so it points
                    // along −Y; with magnitude 1 and tip 0.1 the shaft runs from −0.05 to −0.95
                    // and the cone from −0.95 to −1.05.
                    device.SetTransform(TransformState.World, Matrix.Translation(0, 0, -accSampleOut.magnitude / 2) * boxMeshTransform);

                    Material accVectorMaterial = new Material();
                    accVectorMaterial.Ambient = Color.Red;
                    accVectorMaterial.Diffuse = Color.Red;
                    device.Material = accVectorMaterial;
                    
                    // Arrows shorter than the tip get no cone, only a shaft of their full length.
                    if (accSampleOut.magnitude < tipSize)
                    {
                        // Cylinder meshes are created and disposed every frame, since their length
                        // follows the magnitude.
                        Mesh axisMesh = Mesh.CreateCylinder(device, .05f, .05f, accSampleOut.magnitude, 16, 1);
                        axisMesh.DrawSubset(0);
                        axisMesh.Dispose();
                    }
                    else
                    {
                        Mesh axisMesh = Mesh.CreateCylinder(device, .05f, .05f, accSampleOut.magnitude - tipSize, 16, 1);
                        axisMesh.DrawSubset(0);
                        axisMesh.Dispose();

                        device.SetTransform(TransformState.World, Matrix.Translation(0, 0, -accSampleOut.magnitude) * boxMeshTransform);
                        Mesh tipMesh = Mesh.CreateCylinder(device, 0f, 0.1f, tipSize, 16, 1);
                        tipMesh.DrawSubset(0);
                        tipMesh.Dispose();
                    }

                    // Three rows 20 pixels apart, coloured by strips 0, 1 and 2, so at least three
                    // strips are needed.
                    valuesFont.DrawString(null, "X: " + accSampleOut.x.ToString() + "g", new System.Drawing.Rectangle(BandPlotArea.ClientRectangle.X + 3, BandPlotArea.ClientRectangle.Y + 3, 100, 20), DrawTextFormat.NoClip | DrawTextFormat.ExpandTabs, MainPort.Strips[0].DrawingParameters.FGLineColor);
                    valuesFont.DrawString(null, "Y: " + accSampleOut.y.ToString() + "g", new System.Drawing.Rectangle(BandPlotArea.ClientRectangle.X + 3, BandPlotArea.ClientRectangle.Y + 23, 100, 20), DrawTextFormat.NoClip | DrawTextFormat.ExpandTabs, MainPort.Strips[1].DrawingParameters.FGLineColor);
                    valuesFont.DrawString(null, "Z: " + accSampleOut.z.ToString() + "g", new System.Drawing.Rectangle(BandPlotArea.ClientRectangle.X + 3, BandPlotArea.ClientRectangle.Y + 43, 100, 20), DrawTextFormat.NoClip | DrawTextFormat.ExpandTabs, MainPort.Strips[2].DrawingParameters.FGLineColor);

                    device.EndScene();

                    device.Present();
                }
				catch (Exception exc) 
				{
					// Errors are shown to the user and not rethrown; a hung or lost device is
					// reset here so later frames can draw.
					Sysout.Get ().DisplayUserMessage (EMessageSeverity.Warning, "Render error: " + exc.Message + " " + exc.InnerException);
					if (initGraphics && (
                        device.TestCooperativeLevel() == ResultCode.DeviceHung ||
                        device.TestCooperativeLevel() == ResultCode.DeviceLost))
                    {
                        pause = !OnResetDevice(device);	// rebuild resources and reset device state
                    }
                }
                // Cleared on both the success and the error path, so the next request is not
                // blocked.
                isRendering = false;
            }
            
        }

        // uses matrix for giving the text a directly normal angle facing the camera.
        // Just applies an inverted model view matrix to the text that doesn't have
        // transformations applied to it already. cool.
        void RecomputeTextTransforms()
        {
            // Keeps only the rotation of the inverted view by zeroing its translation row, then
            // adds a fixed offset for each label.
            Matrix mat = cameraViewMat;
            mat.Invert();
            mat.M41 = 0;
            mat.M42 = 0;
            mat.M43 = 0;
            // Offsets are applied after the rotation, in world space, near the ends of the axis
            // triad.
            textViewMat[0] = mat * Matrix.Translation(-1.5f, -1.5f, -1.8f);
            textViewMat[1] = mat * Matrix.Translation(1.8f, -1.5f, 1.3f);
            textViewMat[2] = mat * Matrix.Translation(-1.5f, 1.8f, 1.5f);
        }

        //temporary call for testing

        List<float> e1 = new List<float>();
        List<float> gx = new List<float>();
        List<float> gy = new List<float>();
        List<float> gz = new List<float>();
        List<float> e2 = new List<float>();
        List<float> mx = new List<float>();
        List<float> my = new List<float>();
        List<float> mz = new List<float>();
        float gyroxoffset;
        float gyroyoffset;
        float gyrozoffset;
        float magxoffset;
        float magyoffset;
        float magzoffset;
        /// <summary>
        /// Parses two CSV files: column 0 and columns 4–6 of the first, and column 0 and columns
        /// 7–9 of the second; rows with an empty triple are left out of the triple lists.
        /// </summary>
        void tmp()
        {
            try
            {
            using (
              var reader = new StreamReader(File.OpenRead("C:\\Users\\imuuser\\Documents\\IMU\\Sensor Calibrations\\sensor3_offset.csv"))
            )
            {

                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    var values = line.Split(',');
                    e1.Add(float.Parse(values[0]));
                    

                    if (values[4] != "" && values[5] != "" && values[6] != "") {
                        gx.Add(float.Parse(values[4]));
                        gy.Add(float.Parse(values[5]));
                        gz.Add(float.Parse(values[6]));
                    }
                }
            }

            using (
  var reader = new StreamReader(File.OpenRead("C:\\Users\\imuuser\\Documents\\IMU\\Sensor Calibrations\\sensor3_xyzcal.csv"))
)
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    var values = line.Split(',');
                    e2.Add(float.Parse(values[0]));
                    

                    if (values[7] != "" && values[8] != "" && values[9] != "") {
                        mx.Add(float.Parse(values[7]));
                        my.Add(float.Parse(values[8]));
                        mz.Add(float.Parse(values[9]));
                    }

                }
            }

            // Window sizes follow the row counts: 1111 rows give a length of 148 and a half-width
            // of 74; in the second file the half-width is 148/2 − 20 = 54.
            int e1_length_of_bias = e1.Count * 148 / 1111;
            int e1_width_of_bias = e1_length_of_bias / 2;

            int e2_length_of_rot = e2.Count * 148 / 1111;
            int e2_width_of_rot = e2_length_of_rot / 2 - 20;

            // With those counts the gyro averages leave out the last floor(148·0.4) = 59 rows, and
            // the mag ranges leave out the last floor(54·0.1) = 5.
            int gyro_offset1 = (int)(System.Math.Floor(e1_length_of_bias * 0.40));
          
            int mag_offset1 = (int)(System.Math.Floor(e2_width_of_rot * .10));

           
            // Gyro offsets are plain means of the kept rows.
            gyroxoffset = MathUtil.AVG(gx.GetRange(0, (gx.Count - gyro_offset1)));
            gyroyoffset = MathUtil.AVG(gy.GetRange(0, (gy.Count - gyro_offset1)));
            gyrozoffset = MathUtil.AVG(gz.GetRange(0, (gz.Count - gyro_offset1)));

            // Mag offsets are the midpoint of each axis's largest and smallest kept values, so 0.4
            // and −0.2 give 0.1.
            magxoffset = (MathUtil.MAX(mx.GetRange(0, (mx.Count - mag_offset1))) + MathUtil.MIN(mx.GetRange(0, (mx.Count - mag_offset1))))/2.0f;
            magyoffset = (MathUtil.MAX(my.GetRange(0, (my.Count - mag_offset1))) + MathUtil.MIN(my.GetRange(0, (my.Count - mag_offset1))))/2.0f;
            magzoffset = (MathUtil.MAX(mz.GetRange(0, (mz.Count - mag_offset1))) + MathUtil.MIN(mz.GetRange(0, (mz.Count - mag_offset1))))/2.0f;
            }
            catch (IOException)
            {
                // Calibration files are optional; the fixed offsets below are used.
            }
            //for testing, the offsets that I am currently using.
             gyroxoffset = -2.3423f;
			 gyroyoffset = -10.1129f;
			 gyrozoffset = -0.71340f;

			 magxoffset = -0.0642f;
			 magyoffset = 0.0580f;
			 magzoffset = 0.1035f;

        }
        /// <summary>
        /// Skips the update until each of the three groups of three inputs has at least one nonzero
        /// value, so the filter is not fed empty readings.
        /// </summary>
        void filterACC()
        {
            if ((mCurrentValues[0] == 0 && mCurrentValues[1] == 0 && mCurrentValues[2] == 0) ||
                (mCurrentValues[3] == 0 && mCurrentValues[4] == 0 && mCurrentValues[5] == 0) ||
                (mCurrentValues[6] == 0 && mCurrentValues[7] == 0 && mCurrentValues[8] == 0))
            {
                return;

            }

            // Slots 0–2 go in unchanged, 3–5 less the gyro offsets and 6–8 less the mag offsets;
            // only the rotation feeds the model.
            accSampleOut.rotation = ComputeFromNormalFrameOfRef2(mCurrentValues[0], mCurrentValues[1], mCurrentValues[2], 
                mCurrentValues[3] - gyroxoffset, mCurrentValues[4] - gyroyoffset, mCurrentValues[5] - gyrozoffset, 
                mCurrentValues[6] - magxoffset, mCurrentValues[7] - magyoffset, mCurrentValues[8] - magzoffset);
            accSampleOut.x = 1;
            accSampleOut.y = 2;
            accSampleOut.z = 3;
            accSampleOut.magnitude = 1;
        }

        /// <summary>
        /// Static and shared by all instances, so samples from two plots would be fused by the same
        /// filter.
        /// </summary>
        static MadgwickAHRS ahrs;

        /// <summary>
        /// Runs one filter step, records angles and returns a rotation matrix built from the
        /// updated quaternion.
        /// </summary>
        static Matrix ComputeFromNormalFrameOfRef2(float accx, float accy, float accz, float gyroX, float gyroY, float gyroZ, float magX, float magY, float magZ)
        {
            Matrix tempMat = new Matrix();

            // Gyro values are converted from degrees to radians (×π/180) before the update.
            ahrs.Update(gyroX * (float)Math.PI / 180, gyroY * (float)Math.PI / 180, gyroZ * (float)Math.PI / 180, accx, accy, accz, magX, magY, magZ);

            float q0 = ahrs.Quaternion[0];
            // Negating the vector part gives the conjugate quaternion; it is used only for the
            // angles, not for the returned matrix.
            float q1 = -ahrs.Quaternion[1];
            float q2 = -ahrs.Quaternion[2];
            float q3 = -ahrs.Quaternion[3];

            // Entries of the rotation matrix of that conjugate quaternion, which are all the three
            // angles need.
            float T11 = ((((2.0f * q0) * q0) - 1.0f) + (2.0f * (q1 * q1)));
            float T12 = ((2.0f * ((q1 * q2) - (q0 * q3))));
            float T13 = ((2.0f * ((q1 * q3) + (q0 * q2))));
            float T23 = ((2.0f * ((q2 * q3) - (q0 * q1))));
            float T33 = ((((2.0f * q0) * q0) - 1.0f) + (2.0f * (q3 * q3)));

            float pitch = (float)Math.Atan2(T23, T33); //r0
            // Atan(x/√(1−x²)) is asin(x); at T13 = 1 the division gives infinity, so roll becomes
            // −π/2 instead of failing.
            float rollis = (float)(-1 * (Math.Atan((T13 / Math.Sqrt(1f - T13 * T13)))));
            float yaws = (float)Math.Atan2(T12, T11); //a0

            // Appends one line of pitch, roll and yaw per fused sample to a file at a fixed path;
            // this is file I/O on every update, and is skipped where the folder is missing.
            try
            {
            using(StreamWriter sw = new System.IO.StreamWriter("C:\\Users\\imuuser\\Documents\\IMU\\ASDFSTUFF__HAHA.csv",true))
            {
                sw.Write(pitch + ",");
                sw.Write(rollis + ",");
                sw.Write(yaws + ",");
                sw.Write("\n");
            }
            }
            catch (IOException)
            {
            }

            // Beta is 5 for the first 500 samples and 1.5 after that; the new value applies from
            // the next update.
            if (ahrs.SampleNum < 500)
            {
                ahrs.Beta = 5f;
            }
            else
            {
                ahrs.Beta = 1.5f;
            }

            // The filter keeps the scalar part first, while SlimDX takes (x, y, z, w), so index 0
            // moves to the last argument.
            tempMat = Matrix.RotationQuaternion(new SlimDX.Quaternion(ahrs.Quaternion[1], ahrs.Quaternion[2], ahrs.Quaternion[3], ahrs.Quaternion[0]));

            return tempMat;

    

        }


    }
}
