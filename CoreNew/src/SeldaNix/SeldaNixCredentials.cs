namespace CoreNew.SeldaNix
{
    /// <summary>
    /// containing information regarding seldanix credentials
    /// </summary>
    public class SeldaNixCredentials
    {
        /// <summary>
        /// Gets the user name of the SeldaNix
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets the password of the SeldaNix
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// initialize the SeldaNix credentials
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        public SeldaNixCredentials(string user,string password)
        {
            // Values are stored exactly as given. Null or empty strings are not rejected.
            UserName = user;
            Password = password;
        }

        /// <summary>
        /// Update credentials
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        public void UpdateCredentials(string user, string password)
        {
            // Both values are replaced on this same instance, so every holder of it sees the new
            // pair at once.
            UserName = user;
            Password = password;
        }
    }
}
