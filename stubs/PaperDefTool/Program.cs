// Stand-in for PaperDefTool.exe, the printer maker's helper that transfers paper definitions to
// the printer. That helper cannot be had, so this plain console program takes its place beside each
// program's exe: it reads the UTF-16 ini that Send and Apply write and reports each medium section
// in the helper's output form, the way ProgressDlg reads it. Nothing is sent to a printer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PaperDefTool
{
    internal static class Program
    {
        /// <summary>
        /// args[0] is the ini file; further arguments (the DeviceID, /ND) are accepted and ignored.
        /// </summary>
        private static int Main(string[] args)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(args[0], Encoding.Unicode);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error=" + e.Message);
                return 1;
            }

            // One [UINumberN] section per medium, each naming its MediaDefinition id.
            var media = new List<string>();
            foreach (string line in lines)
            {
                if (line.StartsWith("[UINumber"))
                {
                    media.Add("");
                }
                else if (line.StartsWith("MediaDefinition=") && media.Count > 0)
                {
                    media[media.Count - 1] = line.Substring("MediaDefinition=".Length);
                }
            }

            Console.WriteLine("ProgressMax=" + media.Count);
            foreach (string id in media)
            {
                Console.WriteLine("Result=" + id);
            }
            Console.WriteLine("End");
            return 0;
        }
    }
}
