namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HostScenes.RegisterAll();
        }
    }
}
