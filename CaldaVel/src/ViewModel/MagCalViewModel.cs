namespace CaldaVel.ViewModel
{
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Media3D;
	using GalaSoft.MvvmLight;
	using ZenveRen;
	using ZenveRen.Sessions;
/// <summary>
/// View model for the magnetometer scatter page: every sample recorded in the magnetometer session
/// drawn as a small cube in 3-D, turned by dragging the mouse.
/// </summary>
public class MagCalViewModel : ViewModelBase
	{
		private UserControl mCtrl;

		private readonly AxisAngleRotation3D mTurnX = new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);

		private readonly AxisAngleRotation3D mTurnY = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);

		private bool mTurning;

		private Point mLastPosition;

		public void SetupCtrl(UserControl ctrl)
		{
			mCtrl = ctrl;
		}

		public void MakeScatter(Viewport3D viewport)
		{
			SessionBase session = Instances.SessionInstance.Get().TaskList["MagCalSession"];
			var samples = session.MeasurementGroup.Where(set => set != null).SelectMany(set => set).ToList();

			// Cube size and camera width follow the largest reading.
			double range = samples.Count == 0 ? 1 : samples.Max(m => new[] { m.X, m.Y, m.Z }.Max(v => System.Math.Abs(v)));
			double half = range / 100;
			var mesh = new MeshGeometry3D();
			foreach (Measurement<float> m in samples)
			{
				int first = mesh.Positions.Count;
				for (int corner = 0; corner < 8; corner++)
					mesh.Positions.Add(new Point3D(m.X + ((corner & 1) == 0 ? -half : half), m.Y + ((corner & 2) == 0 ? -half : half), m.Z + ((corner & 4) == 0 ? -half : half)));
				foreach (int index in new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 })
					mesh.TriangleIndices.Add(first + index);
			}

			var group = new Model3DGroup();
			group.Children.Add(new AmbientLight(Colors.White));
			group.Children.Add(new GeometryModel3D(mesh, new DiffuseMaterial(Brushes.Red)));
			var turn = new Transform3DGroup();
			turn.Children.Add(new RotateTransform3D(mTurnX));
			turn.Children.Add(new RotateTransform3D(mTurnY));
			group.Transform = turn;
			viewport.Children.Add(new ModelVisual3D { Content = group });

			viewport.Camera = new OrthographicCamera(new Point3D(0, 0, 4 * range), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), 3 * range);
		}

		public void ExecuteMouseDown(MouseButtonEventArgs args)
		{
			mTurning = true;
			mLastPosition = args.GetPosition(mCtrl);
		}

		/// <summary>
		/// While a button is held, horizontal movement turns the scatter about y and vertical
		/// movement about x, half a degree per pixel.
		/// </summary>
		public void ExecuteMouseMove(MouseEventArgs args)
		{
			if (!mTurning)
				return;

			Point position = args.GetPosition(mCtrl);
			mTurnY.Angle += (position.X - mLastPosition.X) / 2;
			mTurnX.Angle += (position.Y - mLastPosition.Y) / 2;
			mLastPosition = position;
		}

		public void ExecuteMouseUp(MouseButtonEventArgs args)
		{
			mTurning = false;
		}
	}
}
