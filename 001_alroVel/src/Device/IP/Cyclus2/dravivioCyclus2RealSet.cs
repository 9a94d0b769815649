/*
 * Holds the trainer's real crank length and front and rear counts with defaults. A flag starts
 * true, is raised by any setter that changes a value, and is cleared by SetAsConfigurated once the
 * device acknowledges the cycle settings.
 */
namespace alroVel.Device.IP.Cyclus2
{
	public class dravivioCyclus2RealSet
	{
		//Defaults
		int front = 53;
		int rear = 12;
		double crank = 0.1725;
		bool needreset = true;

		internal void SetAsConfigurated()
		{
			needreset = false;
		}

		public int FrontCount
		{
			get
			{
				return front;
			}

			set
			{
				if (front == value)
					return;
				front = value;
				needreset = true;
			}
		}

		public int RearCount
		{
			get
			{
				return rear;
			}

			set
			{
				if (rear == value)
					return;
				rear = value;
				needreset = true;
			}
		}

		public double Crank
		{
			get
			{
				return crank;
			}

			set
			{
				if (value == crank)
					return;
				crank = value;
				needreset = true;
			}
		}

		public bool NeedConfigure
		{
			get
			{
				return needreset;
			}
		}
	}
}
