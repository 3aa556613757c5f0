// The face-terminal stand-in as a program, for a running site: `mono FaceTerminal.exe <kind> <port> <pass>` serves one
// Terminal until stopped and prints, per request answered, the path and what the terminal then holds (persons with
// their names, faces with their sizes, door opens).
using System;
using System.Linq;
using System.Threading;

namespace FaceTerminal
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: FaceTerminal.exe <" + string.Join("|", Enum.GetNames(typeof(Kind))) + "> <port> <pass>");
                return 2;
            }
            Terminal t = new Terminal((Kind)Enum.Parse(typeof(Kind), args[0], true), int.Parse(args[1]), args[2]);
            t.Answered = path => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + path + " | persons: "
                + string.Join(", ", t.Persons.Select(p => p.Key + " " + p.Value.ToString(Newtonsoft.Json.Formatting.None)))
                + " | faces: " + string.Join(", ", t.Faces.Select(f => f.Key + " " + f.Value.Length + " chars")) + " | door opens: " + t.DoorOpens);
            Console.WriteLine("FaceTerminal " + t.Kind + " on 127.0.0.1:" + t.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
