/*
 * Asks the server for the state of a process it runs for the user, by process id, and turns the
 * answer into dravivioAsyncStateData, keeping "statedetail" and the raw "result" token.
 */
using System;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Api
{
	public enum dravivioApiAsyncState
	{
		Waiting,
		Running,
		Succeeded,
		Failed
	}

	public class dravivioAsyncStateData
	{
		public dravivioApiAsyncState State { get; set; }

		public string StateDetail { get; set; }

		public JToken Result { get; set; }

		public bool Completed
		{
			// Only Succeeded and Failed count as completed; Waiting and Running do not.
			get { return State == dravivioApiAsyncState.Succeeded || State == dravivioApiAsyncState.Failed; }
		}
	}

	/// <summary>
	/// State of a process the server runs for the user (an activity import). Null when the server does not know the process.
	/// </summary>
	public class dravivioApiOperationGetAsyncState : dravivioApiOperation<dravivioAsyncStateData>
	{
		private string processId;

		public dravivioApiOperationGetAsyncState(dravivioUser loggedUser, string processId) : base(loggedUser)
		{
			this.processId = processId;
		}

		protected override string MethodUri
		{
			get { return "/user/asyncstate"; }
		}

		protected override void SetUpParameters()
		{
			parameters.Add(new QueryParameter("processid", processId));
		}

		protected override dravivioAsyncStateData ParseResult(JToken json)
		{
			// An empty or JSON null answer gives null instead of throwing.
			if (json == null || json.Type == JTokenType.Null)
				return null;
			dravivioApiAsyncState state;
			// Case is ignored, so "RUNNING" parses to Running; a missing or unknown state throws
			// InvalidApiResponseException.
			if (!Enum.TryParse(dravivioJsonConvertor.GetString(json, "state"), true, out state))
				throw new InvalidApiResponseException("unknown state");
			return new dravivioAsyncStateData
			{
				State = state,
				StateDetail = dravivioJsonConvertor.GetString(json, "statedetail"),
				Result = json["result"],
			};
		}
	}
}
