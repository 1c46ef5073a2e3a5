using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PInvoke.ScrollApi;
using SaiNode.Schema.SD;
using Xunit;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEditorControl;
using Zalvazo.ViewData;

namespace Zalvazo.Tests
{
	/// <summary>
	/// The command grid in a shown form under Xvfb, on the sample profile: every shift and the new-shift column as a
	/// multi-shift editor has them, or one shift (none for null) as the product view shows it.
	/// </summary>
	internal class TestView : DataView
	{
		public TestView(int width, int height, string shift, bool allShifts = false)
		{
			ProfileDocument doc = GridTestHelpers.OpenSample();
			Form form = new Form { StartPosition = FormStartPosition.Manual, Location = Point.Empty, ClientSize = new Size(width, height) };
			form.Controls.Add(this);
			form.Show();
			if (allShifts)
			{
				Grid.AddNewShiftColumn();
				Profile = doc.CurrentProfile;
				Controller = doc.CurrentController;
				LoadColumns(Profile, Controller);
			}
			else
			{
				InitData(doc.CurrentProfile, doc.CurrentController);
				CurrentDisplayedShift = (null == shift) ? null : GridTestHelpers.ShiftNamed(shift);
				ResizeTo(form.ClientSize);
			}
			Application.DoEvents();
		}

		public void Key(Keys key)
		{
			Message m = new Message();
			ProcessCmdKey(ref m, key);
		}

		public void Wheel(int delta)
		{
			Message m = Message.Create(Handle, 0x020A, (IntPtr)(delta << 16), IntPtr.Zero);
			WndProc(ref m);
		}

		public Bitmap Snapshot()
		{
			Bitmap bitmap = new Bitmap(ClientSize.Width, ClientSize.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				OnPaint(new PaintEventArgs(graphics, ClientRectangle));
			}
			return bitmap;
		}

		/// <summary>Scrolls as the scroll bar does (not by selecting a control, which also tells the cell where it is).</summary>
		public void ScrollTo(int y)
		{
			OnScroll(new ScrollEventArgs(ScrollEventType.ThumbPosition, y, ScrollOrientation.VerticalScroll));
		}
	}

	internal static class GridTestHelpers
	{
		/// <summary>CodeBase, not Location: the runner shadow-copies Tests.dll without the data beside it.</summary>
		public static string TestBin
		{
			get { return Path.GetDirectoryName(new Uri(typeof(GridTestHelpers).Assembly.CodeBase).LocalPath); }
		}

		/// <summary>The editor's start: the definitions, the current one, then the profile.</summary>
		public static ProfileDocument OpenSample()
		{
			Environment.SetEnvironmentVariable("ZALVAZO_ROOT", TestBin);
			Seeds.Instance.LoadSeeds();
			Seeds.Instance.CurIndex = 0;
			ProfileDocument doc = ProfileDoc.Instance.Profile;
			Assert.True(doc.Open(Path.Combine(TestBin, "Profiles", "Sample.xml")));
			return doc;
		}

		public static Shift ShiftNamed(string name)
		{
			return ProfileParts.Instance.ShiftList.Shifts.First(s => s.Name == name);
		}

		public static int Row(ViewGrid view, uint hid)
		{
			return view.Grid.Columns[0].Cells.TakeWhile(c => !c.ContainsHid(hid)).Count();
		}

		/// <summary>The client point dx into the control's cell (from its right when negative), dy below its top; scrolls its row up first unless told not to.</summary>
		public static Point At(TestView view, uint hid, int dx, int dy, bool scroll = true)
		{
			int top = Enumerable.Range(0, Row(view, hid)).Sum(row => view.Grid.MaxRowHeight(row));
			if (scroll)
			{
				view.ScrollTo(top);
			}
			top += view.Grid.MaxHeaderCellHeight + 1 - ScrollApiClass.VScrollPos(view.Handle);
			return new Point((dx < 0) ? view.Grid.Columns[0].Width + dx : dx, top + dy);
		}

		/// <summary>A press through the grid's own hit testing (IDragColumns), as a user's.</summary>
		public static void Press(ViewGrid view, Point client, MouseButtons button = MouseButtons.Left)
		{
			Cursor.Position = view.PointToScreen(client);
			// An axis cell tells a band just entered (token Name) from a band hovered again (token Data).
			view.SetCursor();
			view.SetCursor();
			view.StartDragColumns(new MouseEventArgs(button, 1, client.X, client.Y, 0));
			view.EndDragColumns(true);
			Application.DoEvents();
		}

		/// <summary>The cell menus are kept by no one; Mono's ToolStripManager lists every strip.</summary>
		public static ContextMenuStrip ShownMenu()
		{
			List<WeakReference> strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			return strips.Select(w => w.Target).OfType<ContextMenuStrip>().Last(m => m.Visible);
		}

		public static ToolStripMenuItem Item(ToolStrip menu, string text)
		{
			return menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith(text));
		}

		/// <summary>The menu button sits at the top right of every cell and group header.</summary>
		public static Point MenuButton(TestView view, uint hid)
		{
			return At(view, hid, -10, 8);
		}

		public static ContextMenuStrip OpenMenu(ViewGrid view, Point client, MouseButtons button = MouseButtons.Left)
		{
			Press(view, client, button);
			return ShownMenu();
		}

		/// <summary>Presses the point, chooses the item of the menu that opens there.</summary>
		public static void Choose(ViewGrid view, Point client, string text, MouseButtons button = MouseButtons.Left)
		{
			Choose(OpenMenu(view, client, button), text);
		}

		public static void Choose(ToolStrip menu, string text)
		{
			Item(menu, text).PerformClick();
			menu.Hide();
			Application.DoEvents();
		}

		/// <summary>Runs a control's protected On... method, as WinForms does for user input.</summary>
		public static void Call(Control control, string method, EventArgs e)
		{
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		/// <summary>Acts on the modal dialog T once it shows; the returned check says it did and passes on its failure.</summary>
		public static Action Answer<T>(Action<T> act) where T : Form
		{
			Exception error = null;
			bool shown = false;
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(d => d.Visible);
				if (null != dialog)
				{
					timer.Dispose();
					shown = true;
					try
					{
						act(dialog);
					}
					catch (Exception e)
					{
						error = e;
						dialog.Close();
					}
				}
			};
			timer.Start();
			return delegate
			{
				timer.Dispose();
				Assert.True(shown);
				if (null != error)
				{
					throw error;
				}
			};
		}
	}
}
