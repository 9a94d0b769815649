using System;
using System.Xml.Serialization;

namespace alroVel.Api
{
	/// <summary>
	/// Error of a server operation: the message, the key of its text ("api" + the API error code) and the exception that caused it.
	/// </summary>
	public class dravivioError
	{
		/// <summary>
		/// Parameterless constructor for XML serialization.
		/// </summary>
		public dravivioError()
		{
		}

		public dravivioError(string message, string key, Exception exception)
		{
			Message = message;
			Key = key;
			Exception = exception;
		}

		public string Message { get; set; }

		public string Key { get; set; }

		/// <summary>
		/// Exceptions are not XML-serialized, so a restored error has only Message and Key.
		/// </summary>
		[XmlIgnore]
		public Exception Exception { get; set; }

		public override string ToString()
		{
			// Shows the key, or the exception type when there is no key, e.g. "timeout
			// (HttpRequestException)".
			return string.Format("{0} ({1})", Message, Key ?? Exception?.GetType().Name);
		}
	}

	public class dravivioErrorEventArgs : EventArgs
	{
		public dravivioErrorEventArgs(dravivioError error)
		{
			Error = error;
		}

		public dravivioError Error { get; private set; }
	}
}
