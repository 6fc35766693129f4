// The host's part: loads the plug-in as the mod loader does and prints what it registered.
using System;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("example: host not yet written");
            return 0;
        }
    }
}
