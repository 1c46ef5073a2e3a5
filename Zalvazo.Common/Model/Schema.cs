/*
 * Reading and writing a node tree as XML: one element per node named by its tag, its values as
 * attributes, its saved children as child elements. A schema says which class each tag becomes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace SaiNode.Schema
{
	public class SchemaBase
	{
		private readonly Dictionary<string, Func<Base>> m_nodes = new Dictionary<string, Func<Base>>();

		protected SchemaBase(string rootTag)
		{
			RootTag = rootTag;
		}

		/// <summary>The tag a file of this schema must start with.</summary>
		public string RootTag { get; private set; }

		protected void Register(string tag, Func<Base> create)
		{
			m_nodes[tag] = create;
		}

		/// <summary>Tags the schema does not know become plain nodes, so a file keeps them on saving.</summary>
		public Base CreateNode(string tag)
		{
			Func<Base> create;
			return m_nodes.TryGetValue(tag, out create) ? create() : new Base(tag);
		}
	}

	public class GenericSchemaReader
	{
		private readonly SchemaBase m_schema;

		public GenericSchemaReader(SchemaBase schema)
		{
			m_schema = schema;
		}

		public Base Root { get; private set; }

		/// <summary>False when the stream is not XML or does not start with the schema's root tag.</summary>
		public bool Open(Stream stream)
		{
			Root = null;
			XElement element;
			try
			{
				element = XElement.Load(stream);
			}
			catch (XmlException)
			{
				return false;
			}
			if (element.Name.LocalName != m_schema.RootTag)
				return false;
			Root = Read(element);
			return true;
		}

		public bool Open(string path)
		{
			using (Stream stream = File.OpenRead(path))
				return Open(stream);
		}

		private Base Read(XElement element)
		{
			Base node = m_schema.CreateNode(element.Name.LocalName);
			foreach (XAttribute attribute in element.Attributes())
				node.SetValue(attribute.Name.LocalName, attribute.Value);
			foreach (XElement child in element.Elements())
				Read(child).Parent = node;
			return node;
		}
	}

	public static class GenericSchemaWriter
	{
		public static XElement ToXml(Base node)
		{
			XElement element = new XElement(node.Tag);
			foreach (KeyValuePair<string, string> value in node.Values)
				element.SetAttributeValue(value.Key, value.Value);
			foreach (Base child in node)
				if (child.Save)
					element.Add(ToXml(child));
			return element;
		}

		public static void Save(Base root, string path)
		{
			new XDocument(ToXml(root)).Save(path);
		}
	}
}
