using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using alroVel.User;
using log4net;
using Newtonsoft.Json.Linq;

namespace alroVel.Api
{
	/// <summary>
	/// One call of the server API: Start() sends it, onFinish tells that it ended, Success / Error / ErrorCode how.
	/// The server answers a result as JSON, an error as {"code", "key", "message"} with an HTTP error status.
	/// </summary>
	public abstract class dravivioApiOperation : dravivioApiOAuthBase
	{
		private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		public delegate void OAuthOperationAction(dravivioApiOperation operation);

		public event OAuthOperationAction onFinish;

		/// <summary>Whether the server answered the last call; ApiConnectedChanged tells each change.</summary>
		public static bool ApiConnected { get; private set; }

		public static event Action<bool> ApiConnectedChanged;

		protected List<QueryParameter> parameters = new List<QueryParameter>();

		public dravivioApiOperation(dravivioUser loggedUser) : base(loggedUser)
		{
		}

		public dravivioUser LoggedUser
		{
			get { return oAuthUser; }
		}

		protected abstract string MethodUri { get; }

		protected virtual HttpMethod HttpMethod
		{
			get { return HttpMethod.Get; }
		}

		public bool Success { get; private set; }

		/// <summary>The API error code, or the HTTP status when the answer has none.</summary>
		public int ErrorCode { get; private set; }

		public dravivioError Error { get; private set; }

		protected virtual void SetUpParameters()
		{
		}

		protected virtual void OperationResult(JToken json)
		{
		}

		/// <summary>
		/// True for an error that is no fault of the program (the server could not be reached): it is not logged as an error.
		/// </summary>
		public virtual bool IsErrorIgnored()
		{
			// Only HttpRequestException counts; an error status from the server leaves Exception
			// null and is logged as an error.
			return Error?.Exception is HttpRequestException;
		}

		protected virtual dravivioApiException GetSpecificException()
		{
			if (ErrorCode == (int)HttpStatusCode.NotFound)
				return new dravivioApiNotFoundException(Error);
			return new dravivioApiException(Error);
		}

		protected void Fail(Exception e)
		{
			Success = false;
			Error = new dravivioError(e.Message, null, e);
		}

		public void ThrowExceptionIfError()
		{
			if (!Success)
				throw GetSpecificException();
		}

		public dravivioErrorEventArgs GetErrorEventArgs()
		{
			return new dravivioErrorEventArgs(Error);
		}

		/// <summary>
		/// Sends the call; onFinish comes later on another turn, never inside this call (the synchronizers rely on that).
		/// </summary>
		public async Task Start()
		{
			// Yield first, so onFinish never runs inside the caller's Start() call, even when
			// sending fails at once.
			await Task.Yield();
			// Parameters are rebuilt on each Start.
			parameters.Clear();
			// Set once any HTTP response arrives; an error status still counts as connected.
			bool answered = false;
			try
			{
				SetUpParameters();
				using (HttpResponseMessage response = await SendAsync(HttpMethod, MethodUri, parameters).ConfigureAwait(false))
				{
					answered = true;
					string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					// An empty body gives null json; the GetInt and GetString defaults then fall
					// back to the HTTP status.
					JToken json = string.IsNullOrEmpty(text) ? null : dravivioJsonConvertor.Parse(new StringReader(text));
					if (response.IsSuccessStatusCode)
					{
						Success = true;
						OperationResult(json);
					}
					else
					{
						Success = false;
						// E.g. a 404 without a JSON body gives ErrorCode 404 and key "api404".
						ErrorCode = dravivioJsonConvertor.GetInt(json, "code", (int)response.StatusCode);
						Error = new dravivioError(dravivioJsonConvertor.GetString(json, "message", response.ReasonPhrase), "api" + ErrorCode, null);
						// Only a signed-in user's 401 asks for a new sign-in.
						if (response.StatusCode == HttpStatusCode.Unauthorized && oAuthUser != null)
							dravivioApplicationBackend.PublishMessageLastInstance(new dravivioApiOAuthFailedMessage(oAuthUser));
					}
				}
			}
			catch (Exception e)
			{
				// Network failures, parse errors and exceptions from OperationResult all end here
				// as a failed call, even after Success was set.
				Fail(e);
			}
			// The event fires only when the state changes, not on every call.
			if (ApiConnected != answered)
			{
				ApiConnected = answered;
				ApiConnectedChanged?.Invoke(answered);
			}
			if (!Success)
			{
				string message = string.Format("{0} {1} {2} failed: {3} {4}", GetType().Name, HttpMethod, MethodUri, ErrorCode, Error);
				if (IsErrorIgnored())
					log.Info(message);
				else
					log.Error(message);
			}
			// Raised on success and failure alike, after ApiConnected and the log are updated.
			onFinish?.Invoke(this);
		}
	}
}
