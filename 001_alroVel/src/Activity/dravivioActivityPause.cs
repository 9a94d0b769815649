/*
 * One training pause: an integer start and a fractional duration, filled from imported JSON.
 */
namespace alroVel.Activity
{
	public class dravivioActivityPause {
		public int Start { get; set; }
		public double Duration { get; set; }
	}
}
