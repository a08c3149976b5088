using System.Windows.Controls;
using System.Windows.Input;
using CaldaVel.ViewModel;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Interaction logic for MagCalibrationCtrl.xaml
    /// </summary>
    public partial class MagCalibrationCtrl : UserControl
    {
        /// <summary>
        /// Kept as a field so the viewport mouse handlers can forward events to the same view
        /// model.
        /// </summary>
        MagCalViewModel inst;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public MagCalibrationCtrl()
        {
            InitializeComponent();
            inst = new MagCalViewModel();
            inst.SetupCtrl(this);
            // The scatter is built into the Viewport3D after SetupCtrl, so the view model already
            // holds this control when it draws.
            inst.MakeScatter(MagCollection);
            this.DataContext = inst;
        }

        /// <summary>
        /// View-port mouse-move event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnViewportMouseMove(object sender, MouseEventArgs args)
        {
            inst.ExecuteMouseMove(args);
        }

        /// <summary>
        /// View-port mouse-up event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnViewportMouseUp(object sender, MouseButtonEventArgs args)
        {
            inst.ExecuteMouseUp(args);
        }

        /// <summary>
        /// View-port mouse-down event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnViewportMouseDown(object sender, MouseButtonEventArgs args)
        {
            inst.ExecuteMouseDown(args);
        }
    }
}
