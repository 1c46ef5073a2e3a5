/*
 * The profile tree. Every node has a tag (its XML element name), string values (its attributes)
 * and ordered children; the typed nodes of a schema read and write their values through these.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace SaiNode
{
	public class Base : IEnumerable<Base>
	{
		#region Fields
		private readonly string m_tag;
		private Base m_parent;
		private List<Base> m_children = new List<Base>();
		private Dictionary<string, string> m_values = new Dictionary<string, string>();
		private bool m_save = true;
		#endregion

		public Base(string tag)
		{
			m_tag = tag;
		}

		/// <summary>Makes a node of type T and hangs it under parent (null leaves it detached).</summary>
		protected static T Create<T>(Base parent) where T : Base, new()
		{
			T node = new T();
			node.Parent = parent;
			return node;
		}

		#region Tree
		public string Tag { get { return m_tag; } }

		/// <summary>Setting moves the node to the end of the new owner's children; null detaches it.</summary>
		public Base Parent
		{
			get { return m_parent; }
			set
			{
				if (m_parent != null)
					m_parent.m_children.Remove(this);
				m_parent = value;
				if (value != null)
					value.m_children.Add(this);
			}
		}

		public int NChildren { get { return m_children.Count; } }

		public Base GetChild(int index)
		{
			return m_children[index];
		}

		public Base FindChild(string tag)
		{
			foreach (Base child in m_children)
				if (child.m_tag == tag)
					return child;
			return null;
		}

		/// <summary>First descendant with the tag, depth first.</summary>
		public Base FindChildRecursive(string tag)
		{
			foreach (Base child in m_children)
			{
				Base found = child.m_tag == tag ? child : child.FindChildRecursive(tag);
				if (found != null)
					return found;
			}
			return null;
		}

		public T FindAncestor<T>() where T : Base
		{
			Base node = m_parent;
			while (node != null && !(node is T))
				node = node.m_parent;
			return (T)node;
		}

		/// <summary>Visits a copy of the child list, so the action may move children away.</summary>
		public void ForEach(Action<Base> action)
		{
			foreach (Base child in m_children.ToArray())
				action(child);
		}

		public IEnumerator<Base> GetEnumerator()
		{
			return ((IEnumerable<Base>)m_children.ToArray()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>Deep copy hung under newParent (null: detached).</summary>
		public Base Clone(Base newParent)
		{
			Base copy = (Base)MemberwiseClone();
			copy.m_parent = null;
			copy.m_children = new List<Base>();
			copy.m_values = new Dictionary<string, string>(m_values);
			foreach (Base child in m_children)
				child.Clone(copy);
			copy.Parent = newParent;
			return copy;
		}

		/// <summary>Deep copy whose nodes are all written to file, e.g. a seed command taken into a profile.</summary>
		public Base CloneEnsureSave(Base newParent)
		{
			Base copy = Clone(newParent);
			copy.Save = true;
			copy.DownSaveFlag(true);
			return copy;
		}
		#endregion

		#region Save flags
		/// <summary>Whether the writer puts this node (and its children) in the file.</summary>
		public virtual bool Save
		{
			get { return m_save; }
			set { m_save = value; }
		}

		public void UpSaveFlag(bool save)
		{
			for (Base node = m_parent; node != null; node = node.m_parent)
				node.Save = save;
		}

		public void DownSaveFlag(bool save)
		{
			foreach (Base child in m_children)
			{
				child.Save = save;
				child.DownSaveFlag(save);
			}
		}
		#endregion

		#region Values
		public IEnumerable<KeyValuePair<string, string>> Values { get { return m_values; } }

		public string GetValue(string name)
		{
			string value;
			return m_values.TryGetValue(name, out value) ? value : null;
		}

		/// <summary>null removes the value.</summary>
		public void SetValue(string name, string value)
		{
			if (value == null)
				m_values.Remove(name);
			else
				m_values[name] = value;
		}

		protected void Set(string name, object value)
		{
			SetValue(name, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		protected string GetString(string name)
		{
			return GetValue(name) ?? string.Empty;
		}

		protected uint GetUInt(string name, uint defaultValue = 0)
		{
			uint value;
			return uint.TryParse(GetValue(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		protected int GetInt(string name, int defaultValue = 0)
		{
			int value;
			return int.TryParse(GetValue(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		protected bool GetBool(string name)
		{
			return string.Equals(GetValue(name), "true", StringComparison.OrdinalIgnoreCase);
		}

		protected Guid GetGuid(string name)
		{
			Guid value;
			return Guid.TryParse(GetValue(name), out value) ? value : Guid.Empty;
		}

		protected T GetEnum<T>(string name, T defaultValue) where T : struct
		{
			T value;
			return Enum.TryParse(GetValue(name), true, out value) ? value : defaultValue;
		}
		#endregion
	}

	/// <summary>A list entry the writer leaves out, e.g. the template shift behind the new-shift column.</summary>
	public class NotSavedNode : Base
	{
		public const string StaticTag = "notsaved";

		public NotSavedNode() : base(StaticTag)
		{
		}

		public override bool Save
		{
			get { return false; }
			set { }
		}
	}

	public enum EnumNodesState
	{
		eContinue,
		eStop
	}

	public delegate EnumNodesState EnumNodesProc(Base node);

	public class EnumNodes
	{
		/// <summary>
		/// Calls proc for each node reached from root by path, a '/'-separated list of child tags
		/// ("bands/band"), until it returns eStop.
		/// </summary>
		public EnumNodesState Enum(Base root, EnumNodesProc proc, string path)
		{
			int slash = path.IndexOf('/');
			string tag = slash < 0 ? path : path.Substring(0, slash);
			foreach (Base child in root)
			{
				if (child.Tag != tag)
					continue;
				EnumNodesState state = slash < 0 ? proc(child) : Enum(child, proc, path.Substring(slash + 1));
				if (state != EnumNodesState.eContinue)
					return state;
			}
			return EnumNodesState.eContinue;
		}
	}
}
