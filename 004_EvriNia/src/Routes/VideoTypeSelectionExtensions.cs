/*
 * Bit values describing a chosen video type, with helpers that test each bit through HasFlag;
 * values combine, e.g. Selected | Hd = 5 makes IsSelected and IsHd true and IsLocal false.
 */
#region Using

using alroVel.Route;
using EvriNia.Main;
using alroVel.Route.RoutePoint;
using alroVel.Route.RouteVideo;
using EvriNia.Controls;
using EvriNia.Routes.Messages;
using Caliburn.Micro;
using EvriNia.Routes.GoogleMapsComponent;
#endregion

namespace EvriNia.Routes
{
	public enum VideoTypeSelection
	{
		None = 0,
		Selected = 1,
		Local = 2,
		Hd = 4,
	}

	public static class VideoTypeSelectionExtensions
	{
		public static bool IsSelected(this VideoTypeSelection thiz)
		{
			return thiz.HasFlag(VideoTypeSelection.Selected);
		}

		public static bool IsHd(this VideoTypeSelection thiz)
		{
			return thiz.HasFlag(VideoTypeSelection.Hd);
		}

		public static bool IsLocal(this VideoTypeSelection thiz)
		{
			return thiz.HasFlag(VideoTypeSelection.Local);
		}
	}
}
