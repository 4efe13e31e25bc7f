// Stands in for the external Sesam programs (GeniE, Sestra, Prepost, Submod, Xtract, ...): the build puts one copy of this
// program under each program's name (Sestra.exe, ...), and the copy takes its name from its file. It reads the command input
// file it is given (/COMM=, /com=, /INPUT=, -InputFile, -b, else <Name>.inp in the working directory), writes each line to
// <NAME>.LIS and to <input>.log, ends them with "*** <NAME> ENDED - OK ***", and exits 0. Input lines it obeys:
// "ERROR <text>" writes an ERROR line and exits 1; "WAIT <seconds>" waits; "WRITE <file>" writes that result file.
// A command input file that is named and missing is an error (exit 2).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SesamProgram
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location).ToUpperInvariant();
            string input = FindInput(name, args);
            var log = new List<string> { name + " (Sesam program stand-in)", "Arguments: " + string.Join(" ", args) };
            int exitCode = 0;
            if (input != null && !File.Exists(input))
            {
                log.Add("ERROR Command input file not found: " + input);
                exitCode = 2;
            }
            else if (input != null)
            {
                log.Add("Command input file: " + input);
                exitCode = Run(File.ReadAllLines(input), log);
            }

            log.Add(string.Format("*** {0} ENDED - {1} ***", name, exitCode == 0 ? "OK" : "ERROR"));
            File.WriteAllLines(name + ".LIS", log);
            if (input != null)
            {
                File.WriteAllLines(Path.GetFileNameWithoutExtension(input) + ".log", log);
            }

            return exitCode;
        }

        private static int Run(IEnumerable<string> lines, List<string> log)
        {
            foreach (string line in lines)
            {
                log.Add("  " + line);
                string[] words = line.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                string command = words.Length > 0 ? words[0].ToUpperInvariant() : string.Empty;
                string argument = words.Length > 1 ? words[1].Trim().Trim('"') : string.Empty;
                if (command == "ERROR")
                {
                    log.Add("ERROR " + argument);
                    return 1;
                }

                if (command == "WAIT")
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture)));
                }
                else if (command == "WRITE")
                {
                    File.WriteAllText(argument, "Result written by the Sesam program stand-in." + Environment.NewLine);
                }
            }

            return 0;
        }

        private static string FindInput(string name, string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                foreach (string key in new[] { "/COMM=", "/COM=", "/INPUT=" })
                {
                    if (args[i].StartsWith(key, StringComparison.OrdinalIgnoreCase))
                    {
                        return args[i].Substring(key.Length).Trim('"');
                    }
                }

                if ((args[i] == "-InputFile" || args[i] == "-b") && i + 1 < args.Length)
                {
                    return args[i + 1];
                }
            }

            return Directory.GetFiles(".").FirstOrDefault(f => string.Equals(Path.GetFileName(f), name + ".inp", StringComparison.OrdinalIgnoreCase));
        }
    }
}
