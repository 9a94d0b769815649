/*
 * Builds and sends signed HTTP requests to the server API. SendAsync joins the API base URL and
 * the method path, collects the OAuth protocol parameters, signs them together with the call's own
 * parameters, then puts the call's parameters in the query or in a form body and the OAuth ones in
 * the Authorization header. Sign builds the base string from the method, the bare URL and the
 * sorted encoded parameters, and hashes it with a key made of the two secrets. Names and values
 * pass through Encode in both places, so what is signed matches what is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using alroVel.User;

namespace alroVel.Api
{
	/// <summary>
	/// Sends requests to the server API at dravivioApplicationBackendConfig.ApiUrl, signed by OAuth 1.0 (HMAC-SHA1)
	/// with the user's access token (without one before sign-in).
	/// </summary>
	public abstract class dravivioApiOAuthBase
	{
		public class QueryParameter
		{
			public QueryParameter(string name, string value)
			{
				Name = name;
				Value = value;
			}

			public string Name { get; private set; }

			public string Value { get; private set; }
		}

		private const string ConsumerKey = "sydenor-desktop";
		private const string ConsumerSecret = "sydenor-desktop-secret";

		private static readonly HttpClient httpClient = new HttpClient();

		protected dravivioUser oAuthUser;

		protected dravivioApiOAuthBase(dravivioUser user)
		{
			oAuthUser = user;
		}

		/// <summary>
		/// Sends the parameters in the query (GET, DELETE) or as a form (POST, PUT), with the OAuth header.
		/// </summary>
		protected Task<HttpResponseMessage> SendAsync(HttpMethod method, string methodUri, IList<QueryParameter> parameters)
		{
			// Trimming both sides leaves exactly one slash between the base and the path, e.g. a
			// base ending in "api/" and the path "/user/x" join as "api/user/x".
			string url = dravivioApplicationBackendConfig.ApiUrl.ToString().TrimEnd('/') + "/" + methodUri.TrimStart('/');
			// A fresh nonce and the current Unix time in seconds make each signature different;
			// the token is added only when there is a user, so calls before sign-in are signed
			// with an empty token secret.
			var oauth = new List<QueryParameter>
			{
				new QueryParameter("oauth_consumer_key", ConsumerKey),
				new QueryParameter("oauth_nonce", Guid.NewGuid().ToString("N")),
				new QueryParameter("oauth_signature_method", "HMAC-SHA1"),
				new QueryParameter("oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()),
				new QueryParameter("oauth_version", "1.0"),
			};
			if (oAuthUser != null)
				oauth.Add(new QueryParameter("oauth_token", oAuthUser.OAuthTokenKey));
			// The signature covers the call's parameters and every OAuth parameter but itself, so
			// it is appended last; the signed URL carries no query, because the parameters go into
			// the normalized string instead.
			oauth.Add(new QueryParameter("oauth_signature", Sign(method, url, parameters.Concat(oauth), oAuthUser?.OAuthTokenSecret)));

			string form = string.Join("&", parameters.Select(p => Encode(p.Name) + "=" + Encode(p.Value)));
			bool inBody = method == HttpMethod.Post || method == HttpMethod.Put;
			// With a form body, or with no parameters, the URL is sent bare; otherwise the same
			// encoded pairs form the query.
			var request = new HttpRequestMessage(method, inBody || form.Length == 0 ? url : url + "?" + form);
			if (inBody)
				request.Content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded");
			request.Headers.TryAddWithoutValidation("Authorization", "OAuth " + string.Join(", ", oauth.Select(p => Encode(p.Name) + "=\"" + Encode(p.Value) + "\"")));
			return httpClient.SendAsync(request);
		}

		/// <summary>
		/// The OAuth 1.0 signature (RFC 5849): HMAC-SHA1 of method, URL and sorted parameters, keyed by the consumer and token secrets.
		/// </summary>
		private static string Sign(HttpMethod method, string url, IEnumerable<QueryParameter> parameters, string tokenSecret)
		{
			// Sorting is ordinal by encoded name, then by encoded value, e.g. b=2, a=9, a=1 become
			// "a=1&a=9&b=2".
			string normalized = string.Join("&", parameters.Select(p => new { Name = Encode(p.Name), Value = Encode(p.Value) })
				.OrderBy(p => p.Name, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
				.Select(p => p.Name + "=" + p.Value));
			// The normalized string is encoded again as a whole, so its "&" and "=" appear as %26
			// and %3D in the base string.
			string baseString = method.Method.ToUpperInvariant() + "&" + Encode(url) + "&" + Encode(normalized);
			// With no token secret the key ends in "&".
			using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(ConsumerSecret) + "&" + Encode(tokenSecret))))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
			}
		}

		private static string Encode(string text)
		{
			// Null becomes the empty string, so a missing value is signed and sent as empty.
			return Uri.EscapeDataString(text ?? "");
		}
	}
}
