/*
 * Shows a list of devices read from a file and lets the user jump to each one in the main tree. A
 * 500 ms timer reads up to 128 records from temp.ddi on each tick and merges them into an
 * ArrayList that is the tree's data source. The list keeps one entry per Device value, holding the
 * record with the highest sequence number. Selecting or re-entering the list selects the device's
 * node in ApplicationState.MainTreeControl and centers it there. Stop halts the timer and waits
 * while a tick is flagged as running.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Infralution.Controls.VirtualTree;
using BRIVIREN.UsbAnalyzer;
using System.IO;
using System.Threading;

namespace BRIVIREN.UsbAnalyzer
{
	/// <summary>
	/// Lists the devices discovered on the bus.
	/// </summary>
	public class DiscoveredDevicesForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// True only while treeRefreshTimer_Tick runs; Stop polls it to wait for a tick in progress
		/// to finish.
		/// </summary>
		private bool m_bTimerCallBackActive = false;
		private System.ComponentModel.IContainer components;
		private Infralution.Controls.VirtualTree.VirtualTree virtualTree1;
		private Infralution.Controls.VirtualTree.Column colDevice;
		private Infralution.Controls.VirtualTree.Column colVendor;
		private Infralution.Controls.VirtualTree.Column colProduct;
		private Infralution.Controls.VirtualTree.ObjectRowBinding rowBindingDiscoveredDevice;
		private System.Windows.Forms.Timer treeRefreshTimer;
		/// <summary>
		/// Holds at most one DiscoveredDevice per Device value; since it is bound as the tree's
		/// DataSource, changes to it show only after UpdateRows.
		/// </summary>
		private ArrayList		m_alDiscoveredDevices = new ArrayList();

		/// <summary>
		/// CODINGNOTE: Setting the Parent to a control on another form causes the
		/// following problems with the control when the user starts using the mouse:
		/// 
		/// 1. The left mouse button acts as a right mouse button.  The only way to avoid this problem
		///		is to not set the Parent.  I'm not sure why the control behaves differently
		///		for a parent window on the same app that for a parent on another app.
		///		
		/// 2. The mouse wheel doesn't scroll the window.  I've tried to fix this by implementing
		///		the OnMouseWheel() function.  This actually causes the window to scroll
		///		to the bottom and not scroll any further.  I don't understand what's happening here.
		///		Something keeps scrolling the window to the bottom.
		/// 
		/// </summary>
		public DiscoveredDevicesForm(Control parentControl)
		{
			InitializeComponent();

			// A form must stop being top-level before a control can be set as its Parent, because
			// WinForms rejects a top-level form as a child control.
			this.TopLevel = false;
			this.Parent = parentControl;
			this.Dock = DockStyle.Fill;
			Show();
			this.BringToFront();

			virtualTree1.DataSource = m_alDiscoveredDevices;
		}

		public void			Start()
		{
			treeRefreshTimer.Start();
		}

		public void			Stop()
		{
			treeRefreshTimer.Stop();
			// Polls every 100 ms until the tick handler has reset the flag in its finally block.
			while (m_bTimerCallBackActive)
			{
				Thread.Sleep(100);
			}
		}

		private void virtualTree1_SelectionChanged(object sender, EventArgs e)
		{
			DiscoveredDevice discoveredDevice = virtualTree1.SelectedItem as DiscoveredDevice;
			if (discoveredDevice == null)
			{
				return;
			}

			VirtualTree virtualTree = ApplicationState.MainTreeControl;
			
			//
			// This is to hide the selection process.  Otherwise the selection fades
			// and slowly comes back as the node is getting selected.
			//
			virtualTree.SuspendLayout();
			// The device supplies an index path into the main tree; a null result means no
			// matching node, and the main tree's selection is left unchanged.
			Row rowNewNodeToSelect = virtualTree.FindRowByIndex(discoveredDevice.GetTreeNodePath());
			if (rowNewNodeToSelect != null)
			{
				virtualTree.SelectedRow = rowNewNodeToSelect;
				Row rowSelected = virtualTree.SelectedRow;
				if (rowSelected != null)
				{
					// Centers the row: with RowIndex 40 and 20 visible rows the top row becomes
					// 30, while a row near the start gives a negative value that is raised to
					// FirstRowIndex.
					int iScrollIndex = rowSelected.RowIndex - virtualTree.NumVisibleRows/2;
					if (iScrollIndex < virtualTree.FirstRowIndex)
					{
						iScrollIndex = virtualTree.FirstRowIndex;
					}
					virtualTree.TopRowIndex = iScrollIndex;
				}
			}
			virtualTree.ResumeLayout();
		}

		private void virtualTree1_GetRowData(object sender, GetRowDataEventArgs e)
		{
		}

		/// <summary>
		/// Clears the list of discovered devices.
		/// </summary>
		public void		Clear()
		{
			// Emptying the list lets the next timer tick add every valid device from the file
			// again as new.
			m_alDiscoveredDevices.Clear();
			virtualTree1.UpdateRows();
		}

		private void treeRefreshTimer_Tick(object sender, EventArgs e)
		{
			FileStream fileStream = null;
			m_bTimerCallBackActive = true;
			// Any exception, such as a missing file or a failed read, ends the tick at that point:
			// the remaining records and the UpdateRows call are skipped, and entries already
			// merged stay in the list.
			try
			{
				// FileShare.ReadWrite lets the file be opened while another handle still has it
				// open for writing.
				fileStream = new FileStream("temp.ddi", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				BinaryReader binaryReader = new BinaryReader(fileStream);
				bool bModified = false;
				// Reads a fixed 128 records per tick; a record that fails IsValid is skipped but
				// still uses up its slot.
				for (int i = 0; i < 128; i++)
				{
					DiscoveredDevice discoveredDevice = new DiscoveredDevice();
					discoveredDevice.InitFromDdiStream(binaryReader);

					if (discoveredDevice.IsValid())
					{
						bool bFound = false;
						for (int j = 0; j < m_alDiscoveredDevices.Count; j++)
						{
							DiscoveredDevice discoveredDeviceCompare = (DiscoveredDevice)m_alDiscoveredDevices[j];
							// Devices are matched by Device value; a record with a higher sequence
							// number replaces the stored one in place, and an equal or lower one
							// is ignored. Example: stored 5, read 7, replaced; read 5 again, no
							// change.
							if (discoveredDeviceCompare.Device == discoveredDevice.Device)
							{
								bFound = true;
								if (discoveredDevice.GetSequenceNumber() > discoveredDeviceCompare.GetSequenceNumber())
								{
									m_alDiscoveredDevices[j] = discoveredDevice;
									bModified = true;
								}
							}
						}
						if (bFound == false)
						{
							m_alDiscoveredDevices.Add(discoveredDevice);
							bModified = true;
						}
					}
				}
				// Refreshing only on change avoids redrawing the tree every 500 ms when the file
				// content is unchanged.
				if (bModified)
				{
					virtualTree1.UpdateRows();
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
					fileStream.Dispose();
				}
				// Cleared in finally so Stop does not go on waiting after a tick that threw.
				m_bTimerCallBackActive = false;
			}
		}

		private void virtualTree1_Enter(object sender, EventArgs e)
		{
			// Re-runs the navigation so entering the list jumps to the selected device even when
			// the selection itself has not changed.
			virtualTree1_SelectionChanged(sender, e);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposing the container also disposes treeRefreshTimer, which was created inside it.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding1 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
			Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding2 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
			Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding3 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
			this.colDevice = new Infralution.Controls.VirtualTree.Column();
			this.colVendor = new Infralution.Controls.VirtualTree.Column();
			this.colProduct = new Infralution.Controls.VirtualTree.Column();
			this.virtualTree1 = new Infralution.Controls.VirtualTree.VirtualTree();
			this.treeRefreshTimer = new System.Windows.Forms.Timer(this.components);
			this.rowBindingDiscoveredDevice = new Infralution.Controls.VirtualTree.ObjectRowBinding();
			((System.ComponentModel.ISupportInitialize)(this.virtualTree1)).BeginInit();
			this.SuspendLayout();
			// 
			// colDevice
			// 
			this.colDevice.Caption = "Device";
			this.colDevice.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
			this.colDevice.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
			this.colDevice.CellStyle.BorderWidth = 1;
			this.colDevice.CellStyle.HorzAlignment = System.Drawing.StringAlignment.Center;
			this.colDevice.DataField = "Device";
			this.colDevice.Movable = false;
			this.colDevice.Name = "colDevice";
			this.colDevice.Sortable = false;
			this.colDevice.Width = 50;
			// 
			// colVendor
			// 
			this.colVendor.Caption = "Vendor";
			this.colVendor.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
			this.colVendor.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
			this.colVendor.CellStyle.BorderWidth = 1;
			this.colVendor.DataField = "Vendor";
			this.colVendor.Movable = false;
			this.colVendor.Name = "colVendor";
			this.colVendor.Sortable = false;
			this.colVendor.Width = 230;
			// 
			// colProduct
			// 
			this.colProduct.Caption = "Product";
			this.colProduct.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
			this.colProduct.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
			this.colProduct.CellStyle.BorderWidth = 1;
			this.colProduct.DataField = "Product";
			this.colProduct.Movable = false;
			this.colProduct.Name = "colProduct";
			this.colProduct.Sortable = false;
			this.colProduct.Width = 230;
			// 
			// virtualTree1
			// 
			this.virtualTree1.AllowDrop = false;
			this.virtualTree1.AllowIndividualRowResize = false;
			this.virtualTree1.AllowMultiSelect = false;
			this.virtualTree1.AllowRowResize = false;
			this.virtualTree1.AllowUserPinnedColumns = false;
			this.virtualTree1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.virtualTree1.Columns.Add(this.colDevice);
			this.virtualTree1.Columns.Add(this.colVendor);
			this.virtualTree1.Columns.Add(this.colProduct);
			this.virtualTree1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.virtualTree1.HeaderStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
			this.virtualTree1.HeaderStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Adjust;
			this.virtualTree1.IndentWidth = 0;
			this.virtualTree1.Location = new System.Drawing.Point(0, 0);
			this.virtualTree1.Margin = new System.Windows.Forms.Padding(0);
			this.virtualTree1.Name = "virtualTree1";
			this.virtualTree1.RowBindings.Add(this.rowBindingDiscoveredDevice);
			this.virtualTree1.ShowRootRow = false;
			this.virtualTree1.Size = new System.Drawing.Size(534, 124);
			this.virtualTree1.StyleTemplate = Infralution.Controls.VirtualTree.StyleTemplate.WindowsXP;
			this.virtualTree1.TabIndex = 0;
			this.virtualTree1.SelectionChanged += new System.EventHandler(this.virtualTree1_SelectionChanged);
			this.virtualTree1.GetRowData += new Infralution.Controls.VirtualTree.GetRowDataHandler(this.virtualTree1_GetRowData);
			this.virtualTree1.Enter += new System.EventHandler(this.virtualTree1_Enter);
			// 
			// treeRefreshTimer
			// 
			this.treeRefreshTimer.Enabled = true;
			this.treeRefreshTimer.Interval = 500;
			this.treeRefreshTimer.Tick += new System.EventHandler(this.treeRefreshTimer_Tick);
			// 
			// rowBindingDiscoveredDevice
			// 
			objectCellBinding1.Column = this.colDevice;
			objectCellBinding1.Field = "Device";
			objectCellBinding2.Column = this.colVendor;
			objectCellBinding2.Field = "Vendor";
			objectCellBinding3.Column = this.colProduct;
			objectCellBinding3.Field = "Product";
			this.rowBindingDiscoveredDevice.CellBindings.Add(objectCellBinding1);
			this.rowBindingDiscoveredDevice.CellBindings.Add(objectCellBinding2);
			this.rowBindingDiscoveredDevice.CellBindings.Add(objectCellBinding3);
			this.rowBindingDiscoveredDevice.Name = "rowBindingDiscoveredDevice";
			this.rowBindingDiscoveredDevice.TypeName = "BRIVIREN.UsbAnalyzer.DiscoveredDevice";
			// 
			// DiscoveredDevicesForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(534, 124);
			this.Controls.Add(this.virtualTree1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "DiscoveredDevicesForm";
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.virtualTree1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
