// Stand-in for the phone itself: the console program that the README's start command runs.
using System;
using System.Text;

namespace PhoneHost {
    static class Program {
        static void Main() {
            Console.InputEncoding = Encoding.UTF8;
            Console.OutputEncoding = Encoding.UTF8;
            Phone phone = Phone.Start(Console.In, Console.Out);
            Console.WriteLine(Phone.Help);
            while (phone.Running) {
                if (!phone.Idle) {
                    Console.Write(phone.Screen());
                    Console.WriteLine("... working");
                    // Unlike the phone, which takes taps while the app works, input waits until
                    // that work ends.
                    phone.WaitIdle();
                }
                Console.Write(phone.Screen());
                Console.Write("> ");
                string command = Console.ReadLine();
                if (command == null) {
                    Console.WriteLine();
                    phone.Quit();
                    break;
                }
                Console.WriteLine(command);
                string problem = phone.Do(command);
                if (problem != null) {
                    Console.WriteLine(problem);
                }
            }
        }
    }
}
