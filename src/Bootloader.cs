using Microsoft.VisualBasic.CompilerServices;

namespace WindowsApp1 {
   [StandardModule]
   internal sealed class Bootloader {
      public static long ReplyPGN;
      public static byte[] ReplyData = new byte[8];

      /// <summary>
      /// In program mode each received frame is kept as the bootloader's last reply.
      /// </summary>
      public static void ProgramModeCANrx() {
         ReplyPGN = Global_variables.CANrxPGN;
         Global_variables.CANrxData.CopyTo(ReplyData, 0);
      }
   }
}
