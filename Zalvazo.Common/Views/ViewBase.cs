using System;
using System.Windows.Forms;

namespace SaiProfileCommon
{
	/// <summary>
	/// Base of the editor's views: a UserControl (so a view may have a transparent back colour)
	/// that holds the id the host gave it, by which SetViewById finds it again.
	/// </summary>
	public class ViewBase : UserControl
	{
		private String m_id = null;

		public String Id
		{
			get { return m_id; }
		}

		protected void SetId( String id )
		{
			m_id = id;
		}
	}
}
