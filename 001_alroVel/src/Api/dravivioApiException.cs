namespace alroVel.Api
{
	/// <summary>
	/// A server operation failed.
	/// </summary>
	public class dravivioApiException : alroVelException
	{
		public dravivioApiException(string message) : base(message)
		{
		}

		public dravivioApiException(dravivioError error) : base(error)
		{
		}
	}

	/// <summary>
	/// The server does not know the requested item.
	/// </summary>
	public class dravivioApiNotFoundException : dravivioApiException
	{
		/// <summary>
		/// dravivioApiOperation.GetSpecificException gives this one when the error code is 404.
		/// </summary>
		public dravivioApiNotFoundException(dravivioError error) : base(error)
		{
		}
	}

	/// <summary>
	/// The online race has finished already.
	/// </summary>
	public class dravivioApiRaceFinishedException : dravivioApiException
	{
		public dravivioApiRaceFinishedException(dravivioError error) : base(error)
		{
		}
	}

	/// <summary>
	/// The server's answer misses what the operation needs.
	/// </summary>
	public class InvalidApiResponseException : dravivioApiException
	{
		/// <summary>
		/// Thrown when an answer arrives but lacks what is needed; it carries a message, no
		/// dravivioError.
		/// </summary>
		public InvalidApiResponseException(string message) : base(message)
		{
		}
	}
}
