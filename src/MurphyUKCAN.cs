using System;
using System.IO.Ports;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using WindowsApp1.My;

namespace WindowsApp1 {
   /// <summary>
   /// The MurphyUK serial adapter. Its 15-byte packet: [0] 0xAA, [1..4] 29-bit identifier, most
   /// significant byte first, [5] data length, [6..13] data, [14] low 8 bits of the sum of bytes 1 to 13.
   /// </summary>
   [StandardModule]
   internal sealed class MurphyUKCAN {
      /// <summary>
      /// Opens SerialPort1 unless it is open already; the detect timer calls this on every tick.
      /// </summary>
      public static void OpenCANcomsMurphyUK() {
         ProjectData.ClearProjectError();
         try {
            SerialPort serialPort1 = MyProject.Forms.FormMain.SerialPort1;
            if (!serialPort1.IsOpen) {
               serialPort1.PortName = Interaction.GetSetting("SenderCAN Plus config", "Settings", "USB Com Port", "COM1");
               serialPort1.BaudRate = 115200;
               // 8 data bits, no parity, one stop bit: the port's defaults, which WaveShare sets too
               serialPort1.ReceivedBytesThreshold = 15;
               serialPort1.Open();
               WaveShare_CAN.RxTimeOffsetMs = (long)DateTime.Now.TimeOfDay.TotalMilliseconds;
            }

            Global_variables.RXpacketLength = 15;
            Global_variables.COMopenError = false;
            Global_variables.COMstatus = true;
         } catch (Exception ex) {
            ProjectData.SetProjectError(ex);
            Global_variables.COMopenError = true;
            ProjectData.ClearProjectError();
         }
      }

      /// <summary>
      /// Puts the packet in RXpacket into the WaveShare frame layout and decodes it there, so that
      /// both serial adapters share one decoder and the rx FIFO.
      /// </summary>
      public static void ExtractRXcanDataMurphyUk() {
         byte[] frame = Global_variables.WsRXbuffer;
         frame[3] = 2;
         for (int i = 0; i <= 3; i++) {
            frame[5 + i] = Global_variables.RXpacket[4 - i];
         }
         frame[9] = Global_variables.RXpacket[5];
         Array.Copy(Global_variables.RXpacket, 6, frame, 10, 8);
         WaveShare_CAN.ExtractRXcanDataWaveShare();
      }
   }
}
