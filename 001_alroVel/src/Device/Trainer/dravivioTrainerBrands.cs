/*
 * Holds a trainer brand name together with a flag marking it as featured.
 */
using alroVel.Api;

namespace alroVel.Device.Trainer
{
	public class dravivioTrainerBrand
	{
		public string Name { get; set; }

		public bool Featured { get; set; }

		public dravivioTrainerBrand(string name, bool featured)
		{
			Name = name;
			Featured = featured;
		}
	}
}
