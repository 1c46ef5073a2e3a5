/*
 * A minimal WPF skin control and a stream source that returns null for every name.
 */
using System.IO;
using Zalvazo.Interfaces;

namespace WpfPlugin
{
	public class Skin : System.Windows.Controls.UserControl
	{
	}

	public class Streams : IGetStreamData
	{
		public Stream OpenStream(string name)
		{
			return null;
		}
	}
}
