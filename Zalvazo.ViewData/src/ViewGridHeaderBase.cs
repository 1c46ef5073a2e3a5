using System.Windows.Forms;

namespace Zalvazo.ViewData
{
	/// <summary>
	/// The control the column header strip is drawn on; ViewGridHeader does all the work.
	/// </summary>
	public class ViewGridHeaderBase : UserControl
	{
	}
}
