/*
 * Reads the server's JSON array of categories into dravivioCategory objects, one per array
 * element, taking the id, order, name and picture fields of each; a subclass only has to say which
 * API method is called.
 */
using System.Collections.Generic;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Category
{
	/// <summary>
	/// Categories of a content type; the subclass gives the method.
	/// </summary>
	public abstract class dravivioApiOperationGetCategories : dravivioApiOperation<List<dravivioCategory>>
	{
		public dravivioApiOperationGetCategories(dravivioUser loggedUser)
			: base(loggedUser)
		{
		}

		protected override List<dravivioCategory> ParseResultArray(JArray jsonArray)
		{
			return jsonArray.ParseList(json => new dravivioCategory
			{
				Id = dravivioJsonConvertor.GetInt(json, "id"),
				Order = dravivioJsonConvertor.GetInt(json, "order"),
				Name = dravivioJsonConvertor.GetString(json, "name"),
				Picture = dravivioJsonConvertor.GetString(json, "picture")
			});
		}
	}
}
