using System;
using System.Reflection;

namespace Telrira.Extensions {
    public static class Program {
        /// <summary>
        /// Runs the sample of ActionExt_ that the argument names. Workers are foreground threads,
        /// so the process ends when the sample's workers end.
        /// </summary>
        public static int Main(string[] args) {
            const BindingFlags samples = BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly;
            var sample = args.Length == 1 ? typeof(ActionExt_).GetMethod(args[0], samples) : null;
            if (sample == null) {
                Console.WriteLine("Usage: dotnet run --project 001_TelriraExtensions -- NAME, where NAME is one of:");
                foreach (var method in typeof(ActionExt_).GetMethods(samples))
                    Console.WriteLine("  " + method.Name);
                return 1;
            }
            sample.Invoke(null, null);
            return 0;
        }
    }
}
