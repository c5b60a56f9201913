// Stand-in written for this project, replacing the Infralution VirtualTree control.
// Widgets are light-weight painted parts of a WidgetControl (not child controls): the control
// hit-tests them and forwards mouse events to them.
using System.Drawing;
using System.Windows.Forms;

namespace Infralution.Controls
{
    /// <summary>A painted, mouse-aware area of a <see cref="WidgetControl"/>.</summary>
    public abstract class Widget
    {
        private readonly WidgetControl _widgetControl;

        protected Widget(WidgetControl widgetControl)
        {
            _widgetControl = widgetControl;
        }

        /// <summary>The control that hosts this widget.</summary>
        public WidgetControl WidgetControl => _widgetControl;

        /// <summary>Area of the widget in client coordinates of the control.</summary>
        public Rectangle Bounds { get; set; }

        public virtual void OnPaint(Graphics graphics) { }
        public virtual void OnMouseEnter(MouseEventArgs e) { }
        public virtual void OnMouseLeave(MouseEventArgs e) { }
        public virtual void OnMouseDown(MouseEventArgs e) { }
        public virtual void OnMouseMove(MouseEventArgs e) { }
        public virtual void OnMouseUp(MouseEventArgs e) { }
        public virtual void OnDoubleClick(MouseEventArgs e) { }
    }

    /// <summary>
    /// A control made of widgets. It tracks the widget under the pointer (enter / leave), and the
    /// widget pressed with the mouse receives the moves and the release until the button is up.
    /// </summary>
    public class WidgetControl : Control
    {
        private Widget _hotWidget;
        private Widget _captureWidget;

        /// <summary>Returns the widget at the given client point, or null.</summary>
        protected virtual Widget GetWidgetAt(Point point)
        {
            return null;
        }

        private void SetHotWidget(Widget widget, MouseEventArgs e)
        {
            if (widget == _hotWidget) return;
            Widget old = _hotWidget;
            _hotWidget = widget;
            if (old != null) old.OnMouseLeave(e);
            if (widget != null) widget.OnMouseEnter(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_captureWidget != null)
            {
                _captureWidget.OnMouseMove(e);
                return;
            }
            SetHotWidget(GetWidgetAt(e.Location), e);
            if (_hotWidget != null) _hotWidget.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Widget widget = GetWidgetAt(e.Location);
            SetHotWidget(widget, e);
            _captureWidget = widget;
            if (widget != null) widget.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Widget widget = _captureWidget;
            _captureWidget = null;
            if (widget != null) widget.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Widget widget = GetWidgetAt(e.Location);
            if (widget != null) widget.OnDoubleClick(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_captureWidget == null)
                SetHotWidget(null, new MouseEventArgs(MouseButtons.None, 0, -1, -1, 0));
        }
    }
}
