// Stand-in written for this project, replacing the Infralution VirtualTree control.
// Cell editors: a Windows Forms control hosted over cells of a column.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Infralution.Controls.VirtualTree
{
    public enum CellEditorDisplayMode
    {
        /// <summary>The control is shown over the cell while the user edits it (click on the cell).</summary>
        OnEdit = 0,
        /// <summary>A copy of the control is shown over the cell of every shown row.</summary>
        Always = 1
    }

    public class CellEditorGetValueEventArgs : EventArgs
    {
        public CellEditorGetValueEventArgs(Control control, object value) { Control = control; Value = value; }
        public Control Control { get; private set; }
        public object Value { get; set; }
    }

    public class CellEditorSetValueEventArgs : EventArgs
    {
        public CellEditorSetValueEventArgs(Control control, object value) { Control = control; Value = value; }
        public Control Control { get; private set; }
        public object Value { get; private set; }
    }

    public class CellEditorInitializeEventArgs : EventArgs
    {
        public CellEditorInitializeEventArgs(Control control, bool newControl) { Control = control; NewControl = newControl; }
        public Control Control { get; private set; }
        /// <summary>True the first time the control is handed out (attach event handlers then).</summary>
        public bool NewControl { get; private set; }
    }

    public delegate void CellEditorGetValueHandler(object sender, CellEditorGetValueEventArgs e);
    public delegate void CellEditorSetValueHandler(object sender, CellEditorSetValueEventArgs e);
    public delegate void CellEditorInitializeHandler(object sender, CellEditorInitializeEventArgs e);

    /// <summary>
    /// Hosts <see cref="Control"/> over cells. In <see cref="CellEditorDisplayMode.OnEdit"/> mode the
    /// control itself is used; in <see cref="CellEditorDisplayMode.Always"/> mode one control per shown
    /// row is created with the control's type, copying its appearance.
    /// </summary>
    public class CellEditor
    {
        public Control Control { get; set; }
        public CellEditorDisplayMode DisplayMode { get; set; }
        public bool UseCellPadding { get; set; }
        public bool UsesLeftRightKeys { get; set; } = true;
        public bool UsesUpDownKeys { get; set; } = true;

        /// <summary>Raised to read the edited value back from the control.</summary>
        public event CellEditorGetValueHandler GetControlValue;
        /// <summary>Raised to put the cell's value into the control (default: the control's Text).</summary>
        public event CellEditorSetValueHandler SetControlValue;
        /// <summary>Raised when a control is handed out for a cell.</summary>
        public event CellEditorInitializeHandler InitializeControl;

        internal object RaiseGetControlValue(Control control, object value)
        {
            CellEditorGetValueEventArgs e = new CellEditorGetValueEventArgs(control, value);
            if (GetControlValue != null) GetControlValue(this, e);
            return e.Value;
        }

        internal void RaiseSetControlValue(Control control, object value, string text)
        {
            if (SetControlValue != null)
                SetControlValue(this, new CellEditorSetValueEventArgs(control, value));
            else if (control.Text != text)
                control.Text = text;
        }

        internal void RaiseInitializeControl(Control control, bool newControl)
        {
            if (InitializeControl != null)
                InitializeControl(this, new CellEditorInitializeEventArgs(control, newControl));
        }

        /// <summary>Creates a control like <see cref="Control"/> for one more row.</summary>
        internal Control CreateCopy()
        {
            Control copy = (Control)Activator.CreateInstance(Control.GetType());
            foreach (string name in new[] { "TextAlign", "LinkBehavior", "LinkColor", "ForeColor", "Font", "Cursor", "BorderStyle" })
            {
                // Mono draws a LinkLabel with centred text at the wrong place, so link labels keep
                // the default alignment and the tree places them instead (see VirtualTree.HostControl).
                if (name == "TextAlign" && copy is LinkLabel) continue;
                try
                {
                    System.Reflection.PropertyInfo property = Control.GetType().GetProperty(name);
                    if (property != null && property.CanRead && property.CanWrite)
                        property.SetValue(copy, property.GetValue(Control, null), null);
                }
                catch (Exception) { }
            }
            copy.Visible = false;
            return copy;
        }
    }

    public class CellEditorList : Collection<CellEditor> { }
}
