using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using WindowsApp1.My;

namespace WindowsApp1 {
   [StandardModule]
   internal sealed class Functions {
      /// <summary>
      /// Waits ms milliseconds through TimerGP while the UI keeps running.
      /// </summary>
      public static void DelayMs(int ms) {
         Timer timerGP = MyProject.Forms.FormMain.TimerGP;
         Global_variables.GPtimeout = false;
         timerGP.Interval = ms;
         timerGP.Enabled = true;
         while (!Global_variables.GPtimeout) {
            Application.DoEvents();
         }
         timerGP.Enabled = false;
      }

      /// <summary>
      /// Reads a file of "number,text" lines; lines that do not start with a number are skipped, as is
      /// a file that is missing.
      /// </summary>
      public static Dictionary<long, string> ReadNumberedLines(string file) {
         var lines = new Dictionary<long, string>();
         foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0]) {
            string[] fields = line.Split(new[] { ',' }, 2);
            if (fields.Length == 2 && long.TryParse(fields[0], out long number)) {
               lines[number] = fields[1].Trim();
            }
         }
         return lines;
      }
   }
}
