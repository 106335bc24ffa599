// Stand-in for the game's meta server, written from the game's calls.
namespace MetaServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
