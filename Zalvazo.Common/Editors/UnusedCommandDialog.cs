using System.Drawing;
using System.Windows.Forms;

namespace Pr0fileEditorForms
{
	/// <summary>
	/// The form of the "delete unused commands" dialog; the grid's subclass fills the list and acts on the buttons.
	/// Its images are, by index: key press, macro, advanced, cycle, temporal command.
	/// </summary>
	public class UnusedCommandDialog : Form
	{
		private readonly ListView m_listView = new ListView();
		private readonly Button m_buttonDeleteSelected = new Button();
		private readonly Button m_buttonDeleteAll = new Button();
		private readonly Button m_buttonOk = new Button();

		public UnusedCommandDialog()
		{
			ImageList images = new ImageList();
			images.ColorDepth = ColorDepth.Depth32Bit;
			images.Images.Add(Localize.KeyCmd);
			images.Images.Add(Localize.MacroCmd);
			images.Images.Add(Localize.AdvCmd);
			// No art for cycle and temporal commands: blank images keep the indices.
			images.Images.Add(new Bitmap(16, 16));
			images.Images.Add(new Bitmap(16, 16));

			Text = Localize.DeleteUnusedCommands;
			ClientSize = new Size(360, 300);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			// SmallIcon shows the groups and, unlike Details, needs no column (the subclass clears the list).
			m_listView.View = View.SmallIcon;
			m_listView.SmallImageList = images;
			m_listView.Bounds = new Rectangle(8, 8, 344, 248);
			m_listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			AddButton(m_buttonDeleteSelected, "Delete Selected", 8, 104);
			AddButton(m_buttonDeleteAll, "Delete All", 120, 88);
			AddButton(m_buttonOk, "OK", 272, 80);
			Controls.Add(m_listView);
		}

		private void AddButton(Button button, string text, int x, int width)
		{
			button.Text = text;
			button.Bounds = new Rectangle(x, 266, width, 26);
			button.Anchor = AnchorStyles.Bottom | (x > 200 ? AnchorStyles.Right : AnchorStyles.Left);
			Controls.Add(button);
		}

		public ListView ListView
		{
			get { return m_listView; }
		}

		public Button ButtonDeleteSelected
		{
			get { return m_buttonDeleteSelected; }
		}

		public Button ButtonDeleteAll
		{
			get { return m_buttonDeleteAll; }
		}

		public Button ButtonOk
		{
			get { return m_buttonOk; }
		}
	}
}
