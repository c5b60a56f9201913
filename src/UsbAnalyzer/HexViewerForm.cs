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
		// Characters before the first hex digit of a line ("0000  "), and before the ASCII column.
		private const int HEX_COLUMN_START = 6;
		private const int ASCII_COLUMN_START = HEX_COLUMN_START + BYTES_PER_LINE * 3 + 1;

		private string[] m_astrLines = new string[0];
		private int m_i32HighlightStart;
		private int m_i32HighlightEnd;
		private Font m_fontHex = new Font(FontFamily.GenericMonospace, 9);
		private SizeF m_charSize;

		public HexViewerForm(Panel hexViewerPanel, byte[] data, OffsetAndLength highlight)
		{
			this.BackColor = SystemColors.Window;
			this.AutoScroll = true;
			this.DoubleBuffered = true;

			if (data != null)
			{
				m_astrLines = FormatHexLines(data);
				if (highlight != null)
				{
					m_i32HighlightStart = Math.Max(0, highlight.i32Offset);
					m_i32HighlightEnd = Math.Min(data.Length, highlight.i32Offset + highlight.i32Length);
				}
			}

			// The font is fixed pitch, so every character takes the same cell.
			using (Graphics g = CreateGraphics())
			{
				SizeF textSize = g.MeasureString("0000000000", m_fontHex, PointF.Empty, StringFormat.GenericTypographic);
				m_charSize = new SizeF(textSize.Width / 10, m_fontHex.GetHeight(g));
			}
			this.AutoScrollMinSize = new Size((int)((ASCII_COLUMN_START + BYTES_PER_LINE) * m_charSize.Width), (int)(m_astrLines.Length * m_charSize.Height));
			PacketDetailsForm.ShowInPanel(this, hexViewerPanel);
		}

		/// <summary>
		/// The lines shown.
		/// </summary>
		internal string[] Lines
		{
			get { return m_astrLines; }
		}

		/// <summary>
		/// One line per 16 bytes: a 4 digit hex offset, the bytes in hex and their printable
		/// ASCII characters ('.' for the others).
		/// </summary>
		private static string[] FormatHexLines(byte[] data)
		{
			string[] astrLines = new string[(data.Length + BYTES_PER_LINE - 1) / BYTES_PER_LINE];
			for (int i32Line = 0; i32Line < astrLines.Length; i32Line++)
			{
				StringBuilder sb = new StringBuilder();
				StringBuilder sbAscii = new StringBuilder();
				sb.AppendFormat("{0:X4}  ", i32Line * BYTES_PER_LINE);
				for (int i = i32Line * BYTES_PER_LINE; i < (i32Line + 1) * BYTES_PER_LINE; i++)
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
				astrLines[i32Line] = sb.Append(' ').Append(sbAscii).ToString();
			}
			return astrLines;
		}

		/// <summary>
		/// Draws the lines, with the highlighted bytes marked in both the hex and the ASCII column.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.TranslateTransform(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);
			for (int i = m_i32HighlightStart; i < m_i32HighlightEnd; i++)
			{
				float fTop = (i / BYTES_PER_LINE) * m_charSize.Height;
				int i32Column = i % BYTES_PER_LINE;
				g.FillRectangle(Brushes.Yellow, (HEX_COLUMN_START + i32Column * 3) * m_charSize.Width, fTop, 2 * m_charSize.Width, m_charSize.Height);
				g.FillRectangle(Brushes.Yellow, (ASCII_COLUMN_START + i32Column) * m_charSize.Width, fTop, m_charSize.Width, m_charSize.Height);
			}
			for (int i32Line = 0; i32Line < m_astrLines.Length; i32Line++)
			{
				g.DrawString(m_astrLines[i32Line], m_fontHex, SystemBrushes.WindowText, 0, i32Line * m_charSize.Height, StringFormat.GenericTypographic);
			}
		}
	}
}
