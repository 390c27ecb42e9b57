using Microsoft.VisualBasic.CompilerServices;

namespace WindowsApp1 {
   [StandardModule]
   internal sealed class PelriNixCAN {
      // Set while a frame is being written into the rx FIFO.
      public static bool FifoWriteInProgress;
   }
}
