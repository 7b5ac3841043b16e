/*
 * Runs Program.Main on a sample name with console output captured, then checks the exit code and
 * the printed lines. Sample workers keep writing after Main returns, so run waits up to five
 * seconds for an expected text before taking the output. The Serial collection keeps the console
 * swap away from other tests.
 */
using System;
using System.IO;
using System.Threading;
using Telrira.Extensions;
using Xunit;

namespace Telrira.Tests
{
    [Collection("Serial")]
    public class ProgramTests
    {
        /// <summary>
        /// Runs the start with Console.Out captured until the output holds lastText.
        /// </summary>
        static string run(string name, int exitCode, string lastText)
        {
            var original = Console.Out;
            var output = new StringWriter();
            var writer = TextWriter.Synchronized(output);
            Console.SetOut(writer);
            try
            {
                Assert.Equal(exitCode, Program.Main(new[] { name }));
                // The synchronized writer locks itself while a worker writes.
                SpinWait.SpinUntil(() => { lock (writer) return output.ToString().Contains(lastText); }, 5000);
                lock (writer) return output.ToString();
            }
            finally
            {
                Console.SetOut(original);
            }
        }

        [Fact]
        public void Run_Selective_sings_from_five_down_to_the_store()
        {
            var lines = run("Run_Selective", 0, "Go to the store").Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            // One line from the main thread, eleven lines from the five-bottle line to the
            // zero-bottle line, and the closing store line.
            Assert.Equal(13, lines.Length);
            Assert.Equal("This message is from main process", lines[0]);
            Assert.Equal("5 bottles of beer on the wall, 5 bottles of beer", lines[1]);
            Assert.Equal("0 bottles of beer on the wall, 0 bottles of beer", lines[11]);
            Assert.Equal("Go to the store and buy some more, 5 bottles of beer on the wall", lines[12]);
        }

        [Fact]
        public void A_wrong_name_lists_the_samples_and_fails()
        {
            // An unknown name makes Main print the usage with every public static method declared
            // by ActionExt_, and return 1.
            Assert.Contains("Run_Periodical", run("Nothing", 1, "Run_Selective"));
        }
    }
}
