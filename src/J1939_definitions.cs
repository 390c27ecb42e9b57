using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace WindowsApp1 {
   /// <summary>
   /// PGN names from a definitions file of "PGN,name" lines.
   /// </summary>
   [StandardModule]
   internal sealed class J1939_definitions {
      private static Dictionary<long, string> PGNnames = new Dictionary<long, string>();

      public static void CheckJ1939FileAvailable() {
         if (!File.Exists(Global_variables.DefaultDefinitionFile)) {
            Interaction.MsgBox("J1939 definitions file not found: " + Global_variables.DefaultDefinitionFile, MsgBoxStyle.Exclamation);
         }
      }

      public static void loadj1939definitions(string file) {
         PGNnames = Functions.ReadNumberedLines(file);
      }

      public static string PGNname(long pgn) {
         return PGNnames.TryGetValue(pgn, out string name) ? name : "";
      }
   }
}
