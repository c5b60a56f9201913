namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.Drawing;
	using System.Text;
	using System.Windows.Forms;

	/// <summary>
	/// Hex pane form: offset, hex and ASCII columns of a node's bytes, 16 bytes a line, with the
	/// node's highlight range marked. Null data leaves the pane empty. It replaces what the panel
	/// showed.
	/// </summary>
	public class HexViewerForm : System.Windows.Forms.Form
	{
		private const int BYTES_PER_LINE = 16;
		// Characters before the first hex digit of a line ("0000  "), and per byte in each column.
		private const int HEX_COLUMN_START = 6;
		private const int ASCII_COLUMN_START = HEX_COLUMN_START + BYTES_PER_LINE * 3 + 1;

		private System.Windows.Forms.RichTextBox richTextBoxHex;

		public HexViewerForm(Panel hexViewerPanel, byte[] data, OffsetAndLength highlight)
		{
			this.richTextBoxHex = new RichTextBox();
			this.richTextBoxHex.ReadOnly = true;
			this.richTextBoxHex.WordWrap = false;
			this.richTextBoxHex.BorderStyle = BorderStyle.None;
			this.richTextBoxHex.Font = new Font(FontFamily.GenericMonospace, 9);
			this.richTextBoxHex.Dock = DockStyle.Fill;
			this.Controls.Add(this.richTextBoxHex);

			hexViewerPanel.Controls.Clear();
			this.TopLevel = false;
			this.FormBorderStyle = FormBorderStyle.None;
			this.Parent = hexViewerPanel;
			this.Dock = DockStyle.Fill;

			if (data != null)
			{
				this.richTextBoxHex.Text = FormatHexLines(data);
				if (highlight != null)
				{
					MarkBytes(data.Length, highlight.i32Offset, highlight.i32Length);
				}
			}
			Show();
		}

		/// <summary>
		/// One line per 16 bytes: a 4 digit hex offset, the bytes in hex and their printable
		/// ASCII characters ('.' for the others).
		/// </summary>
		private static string FormatHexLines(byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			for (int i32LineStart = 0; i32LineStart < data.Length; i32LineStart += BYTES_PER_LINE)
			{
				StringBuilder sbAscii = new StringBuilder();
				sb.AppendFormat("{0:X4}  ", i32LineStart);
				for (int i = i32LineStart; i < i32LineStart + BYTES_PER_LINE; i++)
				{
					if (i < data.Length)
					{
						sb.AppendFormat("{0:X2} ", data[i]);
						sbAscii.Append((data[i] >= 0x20 && data[i] < 0x7F) ? (char)data[i] : '.');
					}
					else
					{
						sb.Append("   ");
					}
				}
				sb.Append(' ').Append(sbAscii).Append('\n');
			}
			return sb.ToString();
		}

		/// <summary>
		/// Marks the highlighted bytes in both the hex and the ASCII column.
		/// </summary>
		private void MarkBytes(int i32DataLength, int i32Offset, int i32Length)
		{
			int i32End = Math.Min(i32DataLength, i32Offset + i32Length);
			for (int i = Math.Max(0, i32Offset); i < i32End; i++)
			{
				int i32LineStart = this.richTextBoxHex.GetFirstCharIndexFromLine(i / BYTES_PER_LINE);
				int i32Column = i % BYTES_PER_LINE;
				MarkText(i32LineStart + HEX_COLUMN_START + i32Column * 3, 2);
				MarkText(i32LineStart + ASCII_COLUMN_START + i32Column, 1);
			}
			this.richTextBoxHex.Select(0, 0);
		}

		private void MarkText(int i32Start, int i32Length)
		{
			this.richTextBoxHex.Select(i32Start, i32Length);
			this.richTextBoxHex.SelectionBackColor = Color.Yellow;
		}
	}
}
