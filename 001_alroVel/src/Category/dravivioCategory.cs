using alroVel.Synchronization;

namespace alroVel.Category
{
	/// <summary>
	/// Category of routes or workouts, as the server lists it.
	/// </summary>
	public class dravivioCategory
	{
		public int Id { get; set; }

		public int Order { get; set; }

		public string Name { get; set; }

		public string Picture { get; set; }

		public void Update(dravivioCategory downloaded)
		{
			dravivioUpdateHelper.UpdateFromObject(this, downloaded);
		}

		public override string ToString()
		{
			// Returns Name unchanged, null included, so lists show only the name.
			return Name;
		}
	}
}
