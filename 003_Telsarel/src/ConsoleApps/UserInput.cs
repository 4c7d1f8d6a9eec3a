/*
 * Reads one line from the console without echoing what is typed. Each kept key shows as an
 * asterisk, Backspace removes the last one, and Enter ends input and returns the collected text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsarel.ConsoleApps
{
    public static class UserInput
    {
        public static string RequestMaskedInput(string prompt = null)
        {
            if (prompt != null)
            {
                Console.Write(prompt);
            }

            // Typed characters are pushed newest on top, so Backspace pops the last one. The final
            // Reverse restores typing order: keys a then b leave the stack as b,a and return "ab".
            var charStack = new Stack<char>();

            var isEntry = false;
            while (!isEntry)
            {
                var info = Console.ReadKey(intercept: true);

                if (info.Key == ConsoleKey.Enter)
                {
                    isEntry = true;
                }
                else if (info.Key == ConsoleKey.Backspace)
                {
                    if (charStack.Count > 0)
                    {
                        // Backspace, space, backspace wipes the last asterisk from the screen. It
                        // runs only when there is a character to remove.
                        Console.Write("\b \b");
                        charStack.Pop();
                    }
                }
                else
                {
                    Console.Write("*");
                    charStack.Push(info.KeyChar);
                }
            }

            Console.WriteLine();

            return new string(charStack.Reverse().ToArray());
        }
    }
}
