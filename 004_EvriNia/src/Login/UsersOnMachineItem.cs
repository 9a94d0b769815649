namespace EvriNia.Login
{
    /// <summary>
    /// A user who has signed in on this computer (mapped from the user by AutoMapper).
    /// </summary>
    public class UsersOnMachineItem
    {
        /// <summary>
        /// Used to look the user up again when this item is chosen.
        /// </summary>
        public int Id { get; set; }

        public string UserName { get; set; }

        public string FullName { get; set; }

        public string AvatarURL { get; set; }
    }
}
