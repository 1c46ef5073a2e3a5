/*
 * Small helpers: run a call on the UI thread, find a DLL's class by interface name, and byte-order
 * conversions for device data.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Zalvazo.Helpers
{
	public delegate void ThreadSafeMethod(object[] args);

	public class Threading
	{
		private readonly Thread m_uiThread;
		private readonly SynchronizationContext m_uiContext;

		/// <summary>
		/// Made by a control's field initializer on the UI thread, before Control's constructor has
		/// installed the WinForms context; so one is made here when there is none yet.
		/// </summary>
		public Threading()
		{
			m_uiThread = Thread.CurrentThread;
			m_uiContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
		}

		/// <summary>
		/// Runs method at once on the UI thread; from another thread (device values) it is posted,
		/// not sent, so a UI thread waiting on that thread cannot deadlock.
		/// </summary>
		public void MakeThreadSafe(ThreadSafeMethod method, object[] args)
		{
			if (Thread.CurrentThread == m_uiThread)
				method(args);
			else
				m_uiContext.Post(delegate { method(args); }, null);
		}
	}

	public static class Reflection
	{
		/// <summary>
		/// An instance of the first class in the DLL that implements the named interface, or null.
		/// Under Mono a DLL that also holds WPF classes throws ReflectionTypeLoadException from
		/// GetTypes; the classes that did load are in its Types.
		/// </summary>
		public static object GrabInterface(string dll, string interfaceName)
		{
			Type[] types;
			try
			{
				types = Assembly.LoadFrom(dll).GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types;
			}
			catch (Exception)
			{
				return null;
			}

			foreach (Type type in types.Where(t => t != null && t.IsClass && !t.IsAbstract))
			{
				try
				{
					if (type.GetInterface(interfaceName) != null)
						return Activator.CreateInstance(type);
				}
				catch (TypeLoadException)
				{
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The bool says little-endian; false is big-endian (device order), so values written with
	/// ToBigEndianByteArray or ToByteArray(false) read back unchanged with ToUShort/ToUInt(.., false).
	/// </summary>
	public static class ByteOrder
	{
		public static byte[] ToBigEndianByteArray(this ushort value)
		{
			return new byte[] { (byte)(value >> 8), (byte)value };
		}

		public static byte[] ToByteArray(this uint value, bool littleEndian)
		{
			byte[] bytes = { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
			if (littleEndian)
				Array.Reverse(bytes);
			return bytes;
		}

		public static ushort ToUShort(this byte[] data, int offset, bool littleEndian)
		{
			return littleEndian ? (ushort)(data[offset] | data[offset + 1] << 8)
			                    : (ushort)(data[offset] << 8 | data[offset + 1]);
		}

		public static uint ToUInt(this byte[] data, int offset, bool littleEndian)
		{
			uint value = 0;
			for (int i = 0; i < 4; i++)
				value = value << 8 | data[offset + (littleEndian ? 3 - i : i)];
			return value;
		}
	}
}
