using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// the tests read what the plug-in writes to the console: none of them runs beside another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XAds.Tests
{
    internal static class ConsoleOutput
    {
        public static async Task<string> Of(Func<Task> action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                await action();
            }
            finally
            {
                // Restoring the console in finally means a failing action or assert still leaves
                // later tests writing to the real console.
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }
}
