using System;
using System.Linq;

namespace Cleanup
{
    /// <summary>
    /// Cleanup.exe [-incPerMachine] [-restart] [-run ids] [-norun ids] [-once GUID]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Control.Cleanup(args.Contains("-incPerMachine"), args.Contains("-restart"));
            Console.WriteLine(Resource.Complete);
        }
    }
}
