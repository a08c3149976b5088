using System.Windows.Forms;
using EasyPNT;

namespace DF
{
    /// <summary>
    /// A small control that lives on a parent control and can be dragged with the left mouse
    /// button along the axes allowed (AllowXMove, AllowYMove). Subclasses extend the
    /// HandleMouse* steps and DoUpdate.
    /// </summary>
    public class GuiControl : UserControl
    {
        private Control mParentControl;
        private PNT mMouseDownPositionScreen = new PNT(0, 0);
        private PNT mMouseDownLocation = new PNT(0, 0);

        public GuiControl(Control inParentControl)
        {
            mParentControl = inParentControl;
            MouseDown += HandleMouseDown;
            MouseMove += HandleMouseMove;
            MouseUp += HandleMouseUp;
        }

        public Control ParentControl
        {
            get { return mParentControl; }
        }

        public bool AllowXMove { get; set; }

        public bool AllowYMove { get; set; }

        public bool InDrag { get; set; }

        /// <summary>
        /// Screen position of the pointer when the drag started.
        /// </summary>
        public PNT MouseDownPositionScreen
        {
            get { return mMouseDownPositionScreen; }
        }

        protected virtual void HandleMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            mMouseDownPositionScreen = new PNT(((Control)sender).PointToScreen(e.Location));
            mMouseDownLocation = new PNT(Location);
            InDrag = true;
        }

        protected virtual void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if (!InDrag)
                return;
            PNT delta = new PNT(((Control)sender).PointToScreen(e.Location)) - mMouseDownPositionScreen;
            Location = new System.Drawing.Point(
                AllowXMove ? mMouseDownLocation.x + delta.x : Location.X,
                AllowYMove ? mMouseDownLocation.y + delta.y : Location.Y);
        }

        protected virtual void HandleMouseUp(object sender, MouseEventArgs e)
        {
            InDrag = false;
        }

        /// <summary>
        /// Brings the control's position up to date with what it shows.
        /// </summary>
        public virtual void DoUpdate()
        {
        }
    }
}
