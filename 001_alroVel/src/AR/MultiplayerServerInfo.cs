namespace alroVel.AR
{
    /// <summary>
    /// The multiplayer server a 3D ride connects to ("host:port").
    /// </summary>
    public class MultiplayerServerInfo
    {
        public MultiplayerServerInfo(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(ConnectionString);
        }
    }
}
