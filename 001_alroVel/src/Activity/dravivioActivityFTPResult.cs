namespace alroVel.Activity
{
	/// <summary>
	/// Vysledek FTP testu
	/// </summary>
	public class dravivioActivityFTPResult {
		/// <summary>
		/// Test byl proveden v poradku
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Nova hodnota FTP
		/// </summary>
		public int NewValue { get; set; }
	}
}
