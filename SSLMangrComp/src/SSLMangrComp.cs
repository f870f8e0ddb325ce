namespace SSLMangrComp
{
    /// <summary>
    /// Base of the component's classes: every instance reaches the same process-wide
    /// configuration and the one ConnectionManager.
    /// </summary>
    public class SSLMangrComp
    {
        private static readonly ConnectionConfig connConfig = new ConnectionConfig();
        private static readonly PathConfig pathConfig = new PathConfig();

        public ConnectionConfig mConnConfig { get { return connConfig; } }
        public PathConfig mPathConfig { get { return pathConfig; } }
        public ConnectionManager mConnMangr { get { return ConnectionManager.Instance; } }
    }
}
