// Stand-in for an Android device: starts the app's MainLauncher activity, then reads commands, one a line,
// and prints the screen after each. A crash of the app prints the exception and exits non-zero.
using System;
using System.Reflection;

class Program
{
    const string Help = "commands: show | type ID TEXT | click ID [ROW] | select ID N | dialog positive|negative|neutral | scan TEXT | back | quit";

    static int Main(string[] args)
    {
        int data = Array.IndexOf(args, "--data");
        using var device = new Android.Device(data >= 0 && data + 1 < args.Length ? args[data + 1] : "device-data");
        try
        {
            device.Launch(Assembly.Load("blockchain"));
            Console.Write(device.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    Run(device, words, line.Trim());
                    Console.Write(device.Screen());
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            return 0;
        }
        catch (InvalidOperationException e) when (e.InnerException != null)
        {
            Console.WriteLine(e.Message);
            Console.WriteLine(e.InnerException);
            return 1;
        }
    }

    static void Run(Android.Device device, string[] words, string line)
    {
        string Arg(int i) => i < words.Length ? words[i] : throw new ArgumentException(Help);
        switch (words[0])
        {
            case "show": break;
            case "type": device.Type(Arg(1), words.Length > 2 ? words[2] : ""); break;
            case "click": device.Click(Arg(1), words.Length > 2 ? Number(Arg(2)) : -1); break;
            case "select": device.Select(Arg(1), Number(Arg(2))); break;
            case "dialog": device.Dialog(Arg(1)); break;
            case "scan": device.Scan(line.Substring(4).Trim()); break;
            case "back": device.Back(); break;
            default: throw new ArgumentException(Help);
        }
    }

    static int Number(string word) => int.TryParse(word, out int n) ? n : throw new ArgumentException("not a number: " + word);
}
