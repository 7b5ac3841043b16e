/*
 * Sample routines for the Action extensions: each one builds a delegate, passes it through an
 * extension such as Run, Delay, Periodical, Timeout, Pass or When, and then writes a line from the
 * calling method. The order in which the two lines reach the console shows how each call relates
 * to the main flow. The methods share no state and can be called in any order.
 */
using System;
using System.Threading;
using Telrira.Threading;

namespace Telrira.Extensions {
    public static class ActionExt_ {
        public static void Run() {
            Action anotherProcess = () => {
                Thread.Sleep(1000);
                Console.WriteLine("This message is from another process");
            };

            // The value returned by Run is discarded here; Run_Abort keeps it to stop the work.
            anotherProcess.Run();
            Console.WriteLine("This message is from main process");
        }

        public static void Run_Abort() {
            Action anotherProcess = () => {
                Thread.Sleep(1000);
                Console.WriteLine("This message will never been shown");
            };

            var processor = anotherProcess.Run();
            // Abort is called straight after Run, while the lambda is still in its 1000 ms sleep.
            processor.Abort();

            Console.WriteLine("This message is from main process");
        }

        public static void Run_Delay() {
            Action anotherProcess = () => {
                Console.WriteLine("This message is from another process");
            };

            anotherProcess.Delay(1000);
            Console.WriteLine("This message is from main process");
        }

        public static void Run_Periodical() {
            Action anotherProcess = () => {
                Console.WriteLine("This message is from another process");
            };

            var processor =anotherProcess.Periodical(1000);

            Console.WriteLine("This message is from main process");

            // The stop lambda captures the processor, so the periodical work can be stopped
            // through the same Delay extension, here after 5000 ms.
            Action stop = () => processor.Abort();
            stop.Delay(5000);
        }

        public static void Run_Timeout() {
            Action anotherProcess = () => {
                Thread.Sleep(1000);
                Console.WriteLine("This message will be shown");
            };

            Action timeout = () => {
                Thread.Sleep(1000);
                Console.WriteLine("This message will never been shown");
            };

            // Each limit is set against a 1000 ms sleep: 2000 ms leaves time for the line to
            // print, while 500 ms ends before it.
            anotherProcess.Timeout(2000);
            timeout.Timeout(500);


            Console.WriteLine("This message is from main process");
        }

        public static void Run_With_Parameters() {
            // The Action<string> target type selects the string overload of Console.WriteLine.
            Action<string> anotherProcess = Console.WriteLine;

            anotherProcess
                .Pass("This message is from another process")
                .Delay(1000);

            Console.WriteLine("This message is from main process");
        }

        public static void Run_With_Anonymous_Parameters() {
            var anotherProcess =
                ActionExt.Create(new { Name = string.Empty, Age = 0 }, Console.WriteLine);

            anotherProcess
                .Pass(new { Name = "John", Age = 20 })
                .Delay(1000);


            Console.WriteLine("This message is from main process");
        }

        public static void Run_Selective() {
            var totalBeer = 5;
            // Assigning null first lets the lambda below refer to singBeer, which C# definite
            // assignment requires.
            Action<int> singBeer = null;

            // The lambda calls the variable, not itself, so after the When assignment below swaps in
            // the wrapped delegate each recursive step goes through the check and the countdown
            // ends at 0.
            singBeer = i => {
                Console.WriteLine("{0} bottles of beer on the wall, {0} bottles of beer", i);
                Console.WriteLine("Take one down and pass it around, {0} bottles of beer on the wall", i - 1);
                singBeer(i - 1);
            };

            // With totalBeer at 5, verses run for 5, 4, 3, 2 and 1. At 0 this branch prints the
            // closing verse, restocking to 5 bottles, and does not recurse.
            singBeer = singBeer.When(i => i == 0, i => {
                Console.WriteLine("{0} bottles of beer on the wall, {0} bottles of beer", i);
                Console.WriteLine("Go to the store and buy some more, {0} bottles of beer on the wall", totalBeer);
            });

            singBeer.Pass(totalBeer).Delay(1000);

            Console.WriteLine("This message is from main process");
        }
    }
}
