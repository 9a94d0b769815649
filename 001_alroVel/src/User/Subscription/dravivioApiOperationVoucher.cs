/*
 * Posts a voucher code with a device id to the server's voucher method on behalf of the user. Both
 * values go as query parameters named voucher and deviceid.
 */
using System.Net.Http;
using alroVel.Api;

namespace alroVel.User.Subscription
{
	/// <summary>
	/// Applies a voucher to the user's subscription on this device.
	/// </summary>
	public class dravivioApiOperationVoucher : dravivioApiOperation
	{
		private string voucher;
		private string deviceId;

		public dravivioApiOperationVoucher(dravivioUser user, string voucher, string deviceId) : base(user)
		{
			this.voucher = voucher;
			this.deviceId = deviceId;
		}

		protected override string MethodUri
		{
			get { return "/user/voucher"; }
		}

		protected override HttpMethod HttpMethod
		{
			get { return HttpMethod.Post; }
		}

		protected override void SetUpParameters()
		{
			parameters.Add(new QueryParameter("voucher", voucher));
			parameters.Add(new QueryParameter("deviceid", deviceId));
		}
	}
}
