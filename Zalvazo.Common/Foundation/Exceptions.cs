using System;

namespace Zalvazo.Exceptions
{
	/// <summary>A view's config file is missing from the controller DLL or unreadable.</summary>
	public class ViewConfigFileNotFoundException : Exception
	{
		public ViewConfigFileNotFoundException(string message) : base(message) { }
	}

	/// <summary>A view could not be built; the message is meant for the user.</summary>
	public class ViewFailedException : Exception
	{
		public ViewFailedException(string message) : base(message) { }
	}
}
