using System;
using Newtonsoft.Json.Linq;
using System.Reflection;
using alroVel.User;

namespace alroVel.Api
{
	/// <summary>
	/// Typovaná operace komunikující s api
	/// </summary>
	/// <typeparam name="T">typ získávaného objektu z Api</typeparam>
	public abstract class dravivioApiOperation<T> : dravivioApiOperation
	{
		private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		/// <summary>
		/// Typovaný výsledek seazený do instance objektu
		/// </summary>
		public T Result {
			get;
			protected set;
		}

		public dravivioApiOperation(dravivioUser loggedUser) : base(loggedUser) {
		}

		/// <summary>
		/// Any parse error is logged and turned into Fail. Result then keeps its previous value.
		/// </summary>
		protected override void OperationResult(JToken json)
		{
			try {
				Result = ParseResult(json);
			} catch (InvalidApiResponseException e) {
				log.Error("Invalid JSON result", e);
				Fail(e);
			} catch (Exception e) {
				log.Error("Error parsing JSON result", e);
				Fail(e);
			}
		}

		/// <summary>
		/// Objects go to ParseResult(JObject) and arrays to ParseResultArray. Any other token,
		/// including null, throws and so ends in Fail.
		/// </summary>
		protected virtual T ParseResult(JToken json) {
			{
				JObject jObject = json as JObject;
				if (jObject != null) {
					return ParseResult(jObject);
				}
			}
			{
				JArray jArray = json as JArray;
				if (jArray != null) {
					return ParseResultArray(jArray);
				}
			}
			throw new NotImplementedException(String.Format("ParseResult({0})", json?.GetType()));
		}

		/// <summary>
		/// Poskládá Result z json objektu
		/// </summary>
		/// <param name="json">API JSON objekt</param>
		protected virtual T ParseResult(JObject json)
		{
			// Subclasses override only the shape their endpoint returns. The other shape throws
			// here.
			throw new NotImplementedException("ParseResult(JObject)");
		}

		protected virtual T ParseResultArray(JArray jsonArray) {
			throw new NotImplementedException("ParseResultArray(JArray)");
		}
	}
}
