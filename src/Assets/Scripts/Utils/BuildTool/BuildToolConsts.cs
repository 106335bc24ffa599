namespace Assets.Scripts.Utils.BuildTool
{
    /// <summary>
    /// Names the build and the command line share.
    /// </summary>
    public static class BuildToolConsts
    {
        /// <summary>
        /// What a build runs as, parsed by name from the command line.
        /// </summary>
        public enum ClientType
        {
            Server,
            Host,
            Local,
            Remote
        }
    }
}
