/*
 * Keeps the views the editor shows and which one of them the user has picked. The host turns all
 * of them off while the editor moves between hosts or its window is hidden (ViewsVisible), and on
 * closing records the picked view (SaveViewsStatus), so the next start shows the same one.
 */
using System;
using System.Collections.Generic;
using Zalvazo.Interfaces;

namespace Zalvazo.ProfileEditorControl
{
	public class ViewManager
	{
		#region Singleton
		/// <summary>
		/// The one manager the editor and its host share (ViewManager.Instance.Manager).
		/// </summary>
		public static class Instance
		{
			public static readonly ViewManager Manager = new ViewManager();
		}
		#endregion

		#region Member Variables
		private List<IProfileView> m_views = new List<IProfileView>();
		private string m_shownId = Properties.Settings.Default.ShownView;
		private bool m_viewsVisible = true;
		#endregion

		#region public properties
		public List<IProfileView> Views
		{
			get { return m_views; }
		}

		/// <summary>
		/// The picked view: the one with the remembered id, else the first.
		/// </summary>
		public IProfileView ShownView
		{
			get
			{
				return m_views.Find(v => v.Id == m_shownId) ?? (m_views.Count > 0 ? m_views[0] : null);
			}
		}

		public bool ViewsVisible
		{
			get { return m_viewsVisible; }
			set
			{
				m_viewsVisible = value;
				UpdateVisibility();
			}
		}
		#endregion

		#region public methods
		public void Add(IProfileView view)
		{
			m_views.Add(view);
			UpdateVisibility();
		}

		public void Clear()
		{
			m_views.Clear();
		}

		/// <summary>
		/// Picks the view with that id; nothing changes when no view has it.
		/// </summary>
		public void Show(string id)
		{
			if (m_views.Exists(v => v.Id == id))
			{
				m_shownId = id;
				UpdateVisibility();
			}
		}

		public void SaveViewsStatus()
		{
			IProfileView shown = ShownView;
			if (shown != null)
			{
				Properties.Settings.Default.ShownView = shown.Id;
				Properties.Settings.Default.Save();
			}
		}
		#endregion

		#region private methods
		private void UpdateVisibility()
		{
			IProfileView shown = ShownView;
			foreach (IProfileView view in m_views)
			{
				view.Visible = m_viewsVisible && view == shown;
			}
		}
		#endregion
	}
}
