using System;
using alroVel.Api;

namespace alroVel
{
	/// <summary>
	/// Exception of the backend carrying the error it reports.
	/// </summary>
	public class alroVelException : Exception
	{
		public alroVelException(string message) : base(message)
		{
		}

		/// <summary>
		/// A null error gives a null message and inner exception. Error is null here and after the
		/// message constructor.
		/// </summary>
		public alroVelException(dravivioError error) : base(error?.Message, error?.Exception)
		{
			Error = error;
		}

		public dravivioError Error { get; private set; }
	}
}
