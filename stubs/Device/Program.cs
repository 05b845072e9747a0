// The text-mode device's console: one command a line on standard input, the screen after each.
using System;
using System.IO;

namespace TextDevice
{
    static class Program
    {
        static void Main(string[] args)
        {
            var phone = new Phone(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "appdata"));
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0) continue;
                try { Console.Write(phone.Do(line)); }
                catch (Exception e) { Console.WriteLine("? " + (e.InnerException ?? e).Message); }
            }
        }
    }
}
