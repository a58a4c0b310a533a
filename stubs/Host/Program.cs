// The host program: stands in for the game's executable and the plug-in loader's start.
namespace Host
{
    public static class Program
    {
        public static int Main(string[] args) { System.Console.WriteLine("Host: found no plug-ins"); return 0; }
    }
}
