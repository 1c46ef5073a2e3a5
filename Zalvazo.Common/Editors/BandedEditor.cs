using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SaiEdit.Utils;
using SaiNode;
using SaiNode.Schema.SD;

namespace SaiEdit
{
	/// <summary>
	/// In-place editor of an axis' bands, laid over the axis cell: drag a band edge to move it, double-click in a band
	/// to split it there, right-click an edge to remove it (the band above takes the room). OK and X end the edit.
	/// A band's Value is its upper edge in percent of the axis' travel; the last band ends at 100.
	/// </summary>
	public class BandedEditor : Control
	{
		private const int Grip = 3;
		private Bands m_bands;
		private ControlAxis.EnumAxisOrientation m_orientation;
		private bool m_leftTicks;
		private int m_tickWidth = 6;
		private NodeControl m_template;
		private int m_cellHeight = 20;
		private CommandList m_commandlist;
		private Band m_dragged;
		private readonly Button m_ok = new Button();
		private readonly Button m_cancel = new Button();

		public event EventHandler<InplaceEditFinishedEventArgs> InplaceFinished;

		public BandedEditor()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw, true);
			m_ok.Text = "OK";
			m_cancel.Text = "X";
			m_ok.Click += delegate { InplaceEditFinishedEventArgs.RaiseLater(this, InplaceFinished, true); };
			m_cancel.Click += delegate { InplaceEditFinishedEventArgs.RaiseLater(this, InplaceFinished, false); };
			Controls.Add(m_ok);
			Controls.Add(m_cancel);
		}

		#region Properties
		/// <summary>The bands being edited: a detached copy that the owner puts in place on OK.</summary>
		public Bands Bands
		{
			get { return m_bands; }
			set { m_bands = value; Invalidate(); }
		}

		public ControlAxis.EnumAxisOrientation Orientation
		{
			get { return m_orientation; }
			set { m_orientation = value; }
		}

		public bool LeftTicks
		{
			get { return m_leftTicks; }
			set { m_leftTicks = value; }
		}

		public int TickWidth
		{
			get { return m_tickWidth; }
			set { m_tickWidth = value; }
		}

		public NodeControl TemplateControl
		{
			get { return m_template; }
			set { m_template = value; }
		}

		public int CellHeight
		{
			get { return m_cellHeight; }
			set { m_cellHeight = value; PerformLayout(); }
		}

		/// <summary>Where the band's command names come from.</summary>
		public CommandList Commandlist
		{
			get { return m_commandlist; }
			set { m_commandlist = value; }
		}
		#endregion

		#region Geometry
		/// <summary>The first row holds the control's name; the bands fill the rest.</summary>
		private static Rectangle BandsArea(Rectangle rectangle, int cellHeight)
		{
			return new Rectangle(rectangle.X, rectangle.Y + cellHeight, rectangle.Width, Math.Max(1, rectangle.Height - cellHeight));
		}

		private static int EdgeY(Rectangle area, uint percent, ControlAxis.EnumAxisOrientation orientation)
		{
			int offset = (int) (area.Height * percent / 100);
			return orientation == ControlAxis.EnumAxisOrientation.Reverse ? area.Bottom - offset : area.Y + offset;
		}

		private static int PercentAt(Rectangle area, int y, ControlAxis.EnumAxisOrientation orientation)
		{
			int offset = orientation == ControlAxis.EnumAxisOrientation.Reverse ? area.Bottom - y : y - area.Y;
			return Math.Max(0, Math.Min(100, offset * 100 / area.Height));
		}

		/// <summary>The band under y in the bands' rectangle, or null outside it.</summary>
		public static Band BandFromY(Rectangle rectangle, Bands bands, int y, ControlAxis.EnumAxisOrientation orientation)
		{
			if (bands == null || rectangle.Height <= 0 || y < rectangle.Top || y > rectangle.Bottom)
			{
				return null;
			}
			int percent = PercentAt(rectangle, y, orientation);
			foreach (Base child in bands)
			{
				Band band = child as Band;
				if (band != null && percent <= band.Value)
				{
					return band;
				}
			}
			return null;
		}

		/// <summary>The band whose upper edge lies within a grip of y; the last band's edge is the end and stays.</summary>
		private Band EdgeAt(int y)
		{
			if (m_bands == null)
			{
				return null;
			}
			Rectangle area = BandsArea(ClientRectangle, m_cellHeight);
			Band found = null;
			foreach (Base child in m_bands)
			{
				Band band = child as Band;
				if (band != null && band.Value < 100 && Math.Abs(EdgeY(area, band.Value, m_orientation) - y) <= Grip)
				{
					found = band;
				}
			}
			return found;
		}
		#endregion

		#region Drawing
		/// <summary>
		/// Draws the bands below the first row of the rectangle: each with its command's name and, where there is room,
		/// its keys; a tick at each edge; a red line at the live position (percent) when one is given. Hot draws on
		/// the window colour; a fallback's bands are drawn greyed.
		/// </summary>
		public static void DrawData(Graphics graphics, Rectangle rectangle, int cellHeight, Brush background, Color controlColor,
			CommandList commandlist, NodeControl template, ControlProgrammable assignment, Bands bands,
			ControlAxis.EnumAxisOrientation orientation, Brush windowBrush, Color windowColor, bool grips, bool leftTicks,
			int tickWidth, bool hot, bool isFallback, int position = -1)
		{
			Rectangle area = BandsArea(rectangle, cellHeight);
			Brush fill = hot ? windowBrush : background;
			graphics.FillRectangle(fill, area);
			if (bands == null)
			{
				return;
			}
			Color text = isFallback ? SystemColors.GrayText : SystemColors.WindowText;
			int tickX = leftTicks ? area.X : area.Right - tickWidth;
			uint bottom = 0;
			using (Pen edge = new Pen(ControlPaint.Dark(controlColor)))
			{
				foreach (Base child in bands)
				{
					Band band = child as Band;
					if (band == null)
					{
						continue;
					}
					int y1 = EdgeY(area, bottom, orientation);
					int y2 = EdgeY(area, band.Value, orientation);
					Rectangle bandRectangle = Rectangle.FromLTRB(area.X + 2, Math.Min(y1, y2) + 1, area.Right - tickWidth - 1, Math.Max(y1, y2));
					DrawCommand(graphics, bandRectangle, cellHeight, commandlist == null ? null : commandlist.GetCommand(band.Command), fill, text);
					if (band.Value < 100)
					{
						graphics.DrawLine(edge, area.X, y2, area.Right, y2);
						if (grips)
						{
							graphics.FillRectangle(SystemBrushes.ControlDark, area.X + area.Width / 2 - 8, y2 - 2, 16, 5);
						}
					}
					graphics.DrawLine(edge, tickX, y2, tickX + tickWidth, y2);
					bottom = band.Value;
				}
			}
			if (position >= 0)
			{
				int y = EdgeY(area, (uint) Math.Min(position, 100), orientation);
				graphics.DrawLine(Pens.Red, area.X, y, area.Right, y);
			}
		}

		private static void DrawCommand(Graphics graphics, Rectangle rectangle, int cellHeight, Command command, Brush fill, Color text)
		{
			if (command == null || rectangle.Height <= 2)
			{
				return;
			}
			// The name on a line at the top (where a click edits the name), the keys below it where there is room.
			Rectangle name = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, Math.Min(SystemFonts.DefaultFont.Height + 4, rectangle.Height));
			TextRenderer.DrawText(graphics, command.Name, SystemFonts.DefaultFont, name, text,
				TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			CommandAction action = command as CommandAction;
			int keys = Math.Min(cellHeight, rectangle.Bottom - name.Bottom);
			if (action != null && keys >= name.Height)
			{
				ActionCommandEditor.DrawData(graphics, new Rectangle(rectangle.X, name.Bottom, rectangle.Width, keys), keys, action, fill);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle client = ClientRectangle;
			using (Brush background = new SolidBrush(BackColor))
			{
				e.Graphics.FillRectangle(background, new Rectangle(0, 0, client.Width, m_cellHeight));
				if (m_template != null)
				{
					TextRenderer.DrawText(e.Graphics, m_template.Name, SystemFonts.DefaultFont, new Rectangle(2, 0, m_ok.Left - 2, m_cellHeight),
						ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
				}
				DrawData(e.Graphics, client, m_cellHeight, background, SystemColors.Control, m_commandlist, m_template, null, m_bands,
					m_orientation, SystemBrushes.Window, SystemColors.Window, true, m_leftTicks, m_tickWidth, true, false);
			}
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			// OK and X sit at the right end of the name row.
			m_cancel.Bounds = new Rectangle(Width - 24, 1, 22, m_cellHeight - 2);
			m_ok.Bounds = new Rectangle(m_cancel.Left - 34, 1, 32, m_cellHeight - 2);
		}
		#endregion

		#region Mouse
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Band band = EdgeAt(e.Y);
			if (band == null)
			{
				return;
			}
			if (e.Button == MouseButtons.Right)
			{
				band.Parent = null;
				Invalidate();
			}
			else if (e.Button == MouseButtons.Left)
			{
				m_dragged = band;
				Capture = true;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (m_dragged == null)
			{
				Cursor = EdgeAt(e.Y) != null ? Cursors.SizeNS : Cursors.Default;
				return;
			}
			// An edge stays strictly between its neighbours, so that no band becomes empty.
			uint below = 0;
			uint above = 100;
			Band previous = null;
			foreach (Base child in m_bands)
			{
				Band band = child as Band;
				if (band == null)
				{
					continue;
				}
				if (previous == m_dragged)
				{
					above = band.Value;
				}
				if (band == m_dragged && previous != null)
				{
					below = previous.Value;
				}
				previous = band;
			}
			int percent = PercentAt(BandsArea(ClientRectangle, m_cellHeight), e.Y, m_orientation);
			m_dragged.Value = (uint) Math.Max(below + 1, Math.Min(above - 1, percent));
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			m_dragged = null;
			Capture = false;
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			Rectangle area = BandsArea(ClientRectangle, m_cellHeight);
			Band band = BandFromY(area, m_bands, e.Y, m_orientation);
			int percent = PercentAt(area, e.Y, m_orientation);
			if (band == null || EdgeAt(e.Y) != null || percent <= 0 || percent >= band.Value)
			{
				return;
			}
			// The lower part becomes a new band with the same command; the bands stay in order of their edges.
			Band split = Band.CreateNode(m_bands);
			split.Value = (uint) percent;
			split.Command = band.Command;
			List<Band> bands = new List<Band>();
			foreach (Base child in m_bands)
			{
				if (child is Band)
				{
					bands.Add((Band) child);
				}
			}
			bands.Sort(delegate(Band lhs, Band rhs) { return lhs.Value.CompareTo(rhs.Value); });
			bands.ForEach(delegate(Band b) { b.Parent = m_bands; });
			Invalidate();
		}
		#endregion
	}
}
