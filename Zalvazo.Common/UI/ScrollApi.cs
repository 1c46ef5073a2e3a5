/*
 * The window scroll-bar calls the grid makes, done with WinForms' own scroll bars and layout
 * members instead of user32 (which Mono lacks). Each window gets an HScrollBar and a VScrollBar
 * child, created on the first SetScrollInfo for that bar; the bar's Tag holds its SCROLLINFO, so
 * range, page and position behave as the Win32 ones do: the position is clamped to
 * nMin..nMax-nPage+1 and the bar is shown only while the range is longer than the page. A user's
 * scroll on the bar reaches the window's OnScroll, as WM_HSCROLL/WM_VSCROLL would.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace PInvoke.ScrollApi
{
	public enum ScrollMask : uint
	{
		SIF_RANGE = 0x1,
		SIF_PAGE = 0x2,
		SIF_POS = 0x4,
		SIF_TRACKPOS = 0x10,
		SIF_ALL = SIF_RANGE | SIF_PAGE | SIF_POS | SIF_TRACKPOS
	}

	public struct SCROLLINFO
	{
		public uint cbSize;
		public uint fMask;
		public int nMin;
		public int nMax;
		public uint nPage;
		public int nPos;
		public int nTrackPos;

		/// <summary>
		/// Filled with the bar's current values, which the callers then change and set back.
		/// </summary>
		public SCROLLINFO(IntPtr hwnd, int bar, uint mask)
		{
			this = new SCROLLINFO();
			cbSize = 28;
			fMask = mask;
			ScrollApiClass.GetScrollInfo(hwnd, bar, ref this);
		}

		public SCROLLINFO(IntPtr hwnd, ScrollOrientation orientation)
			: this(hwnd, (ScrollOrientation.HorizontalScroll == orientation) ? ScrollApiClass.SB_HORZ : ScrollApiClass.SB_VERT, (uint)ScrollMask.SIF_ALL)
		{
		}

		/// <summary>
		/// The event's value is where the thumb is being dragged to.
		/// </summary>
		public SCROLLINFO(IntPtr hwnd, ScrollEventArgs se)
			: this(hwnd, se.ScrollOrientation)
		{
			nTrackPos = se.NewValue;
		}
	}

	public static class ScrollApiClass
	{
		public const int SB_HORZ = 0;
		public const int SB_VERT = 1;

		private static readonly MethodInfo s_onScroll = typeof(ScrollableControl).GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic);

		public static int HScrollPos(IntPtr hwnd)
		{
			SCROLLINFO si = new SCROLLINFO(hwnd, SB_HORZ, (uint)ScrollMask.SIF_POS);
			return si.nPos;
		}

		public static int VScrollPos(IntPtr hwnd)
		{
			SCROLLINFO si = new SCROLLINFO(hwnd, SB_VERT, (uint)ScrollMask.SIF_POS);
			return si.nPos;
		}

		/// <summary>
		/// The client area left once the bars the data needs are shown; a horizontal bar can make a
		/// vertical one necessary and the other way round.
		/// </summary>
		public static Size AvailableSpaceAccountingForScrollbars(IntPtr hwnd, Size clientArea, Size dataSize)
		{
			bool vertical = dataSize.Height > clientArea.Height;
			bool horizontal = dataSize.Width > clientArea.Width - (vertical ? SystemInformation.VerticalScrollBarWidth : 0);
			if (horizontal && !vertical)
			{
				vertical = dataSize.Height > clientArea.Height - SystemInformation.HorizontalScrollBarHeight;
			}
			return new Size(
				clientArea.Width - (vertical ? SystemInformation.VerticalScrollBarWidth : 0),
				clientArea.Height - (horizontal ? SystemInformation.HorizontalScrollBarHeight : 0));
		}

		public static int GetScrollInfo(IntPtr hwnd, int bar, ref SCROLLINFO si)
		{
			ScrollBar scrollBar = FindBar(hwnd, bar);
			SCROLLINFO current = (null == scrollBar) ? new SCROLLINFO() : (SCROLLINFO)scrollBar.Tag;
			si.nMin = current.nMin;
			si.nMax = current.nMax;
			si.nPage = current.nPage;
			si.nPos = current.nPos;
			si.nTrackPos = current.nPos;
			return 1;
		}

		/// <summary>
		/// Sets the fields named in fMask and returns the position after clamping.
		/// </summary>
		public static int SetScrollInfo(IntPtr hwnd, int bar, ref SCROLLINFO si, int redraw)
		{
			ScrollBar scrollBar = FindBar(hwnd, bar) ?? AddBar(hwnd, bar);
			if (null == scrollBar)
			{
				return 0;
			}

			SCROLLINFO current = (SCROLLINFO)scrollBar.Tag;
			if (0 != (si.fMask & (uint)ScrollMask.SIF_RANGE))
			{
				current.nMin = si.nMin;
				current.nMax = si.nMax;
			}
			if (0 != (si.fMask & (uint)ScrollMask.SIF_PAGE))
			{
				current.nPage = si.nPage;
			}
			if (0 != (si.fMask & (uint)ScrollMask.SIF_POS))
			{
				current.nPos = si.nPos;
			}
			int lastPos = current.nMax - Math.Max((int)current.nPage - 1, 0);
			current.nPos = Math.Max(current.nMin, Math.Min(current.nPos, lastPos));
			scrollBar.Tag = current;

			// The bar's own thumb shows the same range, page and position.
			scrollBar.Minimum = current.nMin;
			scrollBar.Maximum = Math.Max(current.nMin, current.nMax);
			scrollBar.LargeChange = Math.Max(1, (int)current.nPage);
			scrollBar.Value = current.nPos;
			scrollBar.Visible = current.nMax > current.nMin && (int)current.nPage <= current.nMax - current.nMin;
			return current.nPos;
		}

		/// <summary>
		/// The painting code draws everything at the scroll positions, so the moved area is simply
		/// repainted; child windows are not moved (no SW_SCROLLCHILDREN).
		/// </summary>
		public static int ScrollWindowEx(IntPtr hwnd, int dx, int dy, Rectangle? prcScroll, Rectangle? prcClip, IntPtr hrgnUpdate, Rectangle? prcUpdate, int flags)
		{
			Control window = Control.FromHandle(hwnd);
			if (null == window)
			{
				return 0;
			}
			window.Invalidate(false);
			return 1;
		}

		private static string BarName(int bar)
		{
			return (SB_HORZ == bar) ? "ScrollApiHorizontal" : "ScrollApiVertical";
		}

		private static ScrollBar FindBar(IntPtr hwnd, int bar)
		{
			Control window = Control.FromHandle(hwnd);
			if (null == window)
			{
				return null;
			}
			Control[] found = window.Controls.Find(BarName(bar), false);
			return (found.Length > 0) ? found[0] as ScrollBar : null;
		}

		private static ScrollBar AddBar(IntPtr hwnd, int bar)
		{
			Control window = Control.FromHandle(hwnd);
			if (null == window)
			{
				return null;
			}
			ScrollBar scrollBar = (SB_HORZ == bar) ? (ScrollBar)new HScrollBar() : new VScrollBar();
			scrollBar.Name = BarName(bar);
			scrollBar.Dock = (SB_HORZ == bar) ? DockStyle.Bottom : DockStyle.Right;
			scrollBar.Visible = false;
			scrollBar.Tag = new SCROLLINFO();
			scrollBar.Scroll += new ScrollEventHandler(Event_Scroll);
			window.Controls.Add(scrollBar);
			// Above the window's other children (the grid's header).
			scrollBar.BringToFront();
			return scrollBar;
		}

		/// <summary>
		/// The window decides the new position in its OnScroll; the bar then shows that position.
		/// </summary>
		private static void Event_Scroll(object sender, ScrollEventArgs e)
		{
			ScrollBar scrollBar = (ScrollBar)sender;
			ScrollEventArgs se = new ScrollEventArgs(e.Type, e.OldValue, e.NewValue,
				(scrollBar is HScrollBar) ? ScrollOrientation.HorizontalScroll : ScrollOrientation.VerticalScroll);
			if (scrollBar.Parent is ScrollableControl)
			{
				s_onScroll.Invoke(scrollBar.Parent, new object[] { se });
			}
			e.NewValue = ((SCROLLINFO)scrollBar.Tag).nPos;
		}
	}

	/// <summary>
	/// SetWindowPos on a WinForms child: moves and sizes it unless SWP_NOMOVE / SWP_NOSIZE says
	/// not to. The z-order flags are not needed by the callers (they pass SWP_NOZORDER).
	/// </summary>
	public static class SafeNativeMethods
	{
		private const int SWP_NOSIZE = 0x0001;
		private const int SWP_NOMOVE = 0x0002;

		public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags)
		{
			Control control = Control.FromHandle(hWnd);
			if (null == control)
			{
				return false;
			}
			if (0 == (flags & SWP_NOMOVE))
			{
				control.Location = new Point(x, y);
			}
			if (0 == (flags & SWP_NOSIZE))
			{
				control.Size = new Size(cx, cy);
			}
			return true;
		}
	}
}
