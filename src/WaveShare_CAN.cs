/*
 * Drives a USB-serial CAN adapter, framing every transmit as a fixed 20-byte packet with a
 * trailing checksum and turning received buffers into entries in a shared 1001-slot receive ring.
 * Opening the port sends two configuration frames, then records the time of day so that receive
 * timestamps count milliseconds from that moment. A received buffer is decoded by
 * ExtractRXcanDataWaveShare into private staging fields, which CanRXfifoPushWaveShare copies into
 * the ring at the in pointer. CheckWaveShareCANrx drains the ring through CanRXfifoPullWaveShare
 * into the single-message CANrx globals, then hands each message to bootloader or general
 * processing.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using WindowsApp1.My;

namespace WindowsApp1 {
   [StandardModule]
   internal sealed class WaveShare_CAN {
      /// <summary>
      /// Milliseconds since midnight captured when the port opened; subtracted from each receive
      /// time so timestamps start near zero.
      /// </summary>
      internal static long RxTimeOffsetMs;
      private static string CANbaudRate;
      private static long RXarbID;
      private static long rxPGN;
      private static byte rxPriority;
      private static byte rxSourceAddress;
      private static string rxPacketType;
      private static byte rxDataLength;
      private static byte rxErrors;
      private static byte txErrors;
      private static byte rxStatus;
      private static long rxTimeStamp;

      /// <summary>
      /// Shared transmit frame; bytes 0 to 18 are filled by the callers, byte 19 holds the
      /// checksum, and only 20 bytes are written to the port.
      /// </summary>
      private static byte[] WaveShareTXdata = new byte[21];

      /// <summary>
      /// Staging area for one received payload; only indices 0 to 7 are filled and copied into the
      /// ring.
      /// </summary>
      private static readonly byte[] RXdata = new byte[9];

      /// <summary>
      /// Count of decoded frames passed to the push routine, including any the push does not store.
      /// </summary>
      public static long PushCount = 0L;

      /// <summary>
      /// Count of pull attempts made by the drain loop.
      /// </summary>
      public static long PullCount = 0L;

      [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
      public static void OpenCANcomsWaveShare() {
        ProjectData.ClearProjectError();
        try {
            SerialPort serialPort1 = MyProject.Forms.FormMain.SerialPort1;
            if (!serialPort1.IsOpen) {
               // The port name comes from the stored registry setting, defaulting to COM1 when
               // none is saved.
               serialPort1.PortName = Interaction.GetSetting("SenderCAN Plus config", "Settings", "USB Com Port WaveShare", "COM1");
               serialPort1.BaudRate = 2000000;
               serialPort1.ReceivedBytesThreshold = 20;
               serialPort1.Parity = Parity.None;
               serialPort1.StopBits = StopBits.One;
               serialPort1.DataBits = 8;
               serialPort1.Handshake = Handshake.None;
               serialPort1.RtsEnable = false;
               serialPort1.DtrEnable = false;
               serialPort1.Encoding = Encoding.GetEncoding(28591);
               serialPort1.Open();
            }

            WaveShareTXdata[0] = 170;
            WaveShareTXdata[1] = 85;
            WaveShareTXdata[2] = 2;
            CANbaudRate = Interaction.GetSetting("SenderCAN Plus config", "Settings", "CAN Baud Rate", "250K");
            // Maps the stored CAN rate text to the adapter's rate code, for example "500K" to 3;
            // any other text ends the application.
            switch (CANbaudRate) {
               case "125K":
                  WaveShareTXdata[3] = 7;
                  break;
               case "250K":
                  WaveShareTXdata[3] = 5;
                  break;
               case "500K":
                  WaveShareTXdata[3] = 3;
                  break;
               case "1Mb":
                  WaveShareTXdata[3] = 1;
                  break;
               default:
                  ProjectData.EndApp();
                  break;
            }

            WaveShareTXdata[4] = 2;
            WaveShareTXdata[5] = 0;
            WaveShareTXdata[6] = 0;
            WaveShareTXdata[7] = 0;
            WaveShareTXdata[8] = 0;
            WaveShareTXdata[9] = 0;
            WaveShareTXdata[10] = 0;
            WaveShareTXdata[11] = 0;
            WaveShareTXdata[12] = 0;
            WaveShareTXdata[13] = 0;
            WaveShareTXdata[14] = 0;
            WaveShareTXdata[15] = 0;
            WaveShareTXdata[16] = 0;
            WaveShareTXdata[17] = 0;
            WaveShareTXdata[18] = 0;
            // Sends the first configuration frame with the chosen rate code in byte 3; for "250K"
            // the checksum is 2+5+2 = 9.
            WaveShareTXmessage();
            WaveShareTXdata[0] = 170;
            WaveShareTXdata[1] = 85;
            WaveShareTXdata[2] = 2;
            WaveShareTXdata[3] = 5;
            WaveShareTXdata[4] = 1;
            WaveShareTXdata[5] = 0;
            WaveShareTXdata[6] = 0;
            WaveShareTXdata[7] = 0;
            WaveShareTXdata[8] = 0;
            WaveShareTXdata[9] = 0;
            WaveShareTXdata[10] = 0;
            WaveShareTXdata[11] = 0;
            WaveShareTXdata[12] = 0;
            WaveShareTXdata[13] = 0;
            WaveShareTXdata[14] = 0;
            WaveShareTXdata[15] = 0;
            WaveShareTXdata[16] = 0;
            WaveShareTXdata[17] = 0;
            WaveShareTXdata[18] = 0;
            // Sends the second configuration frame, which differs from the first in bytes 3 and 4.
            WaveShareTXmessage();
            Functions.DelayMs(100);
            // Builds the offset as milliseconds since midnight, for example 10:15:30.250 gives
            // 36000000 + 900000 + 30000 + 250 = 36930250.
            RxTimeOffsetMs = DateTime.Now.Hour * 3600000;
            RxTimeOffsetMs += DateTime.Now.Minute * 60000;
            RxTimeOffsetMs += DateTime.Now.Second * 1000;
            RxTimeOffsetMs += DateTime.Now.Millisecond;

            Global_variables.COMstatus = true;
            }catch(Exception ex) {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

      /// <summary>
      /// Checksums and writes the shared frame, then returns only after a fixed message-pump loop.
      /// </summary>
      private static void WaveShareTXmessage() {
         // The checksum is the low 8 bits of the sum of bytes 2 to 18, so the two leading header
         // bytes are excluded; a sum of 300 stores 44.
         int sum = 0;
         int i = 2;
         do {
            sum += WaveShareTXdata[i];
            i++;
         }
         while (i <= 18);

         WaveShareTXdata[19] = (byte)(sum & 255);
         SerialPort serialPort1 = MyProject.Forms.FormMain.SerialPort1;
         // A closed port means the frame is silently not sent, while the pump loop below still
         // runs.
         if (serialPort1.IsOpen) {
            serialPort1.Write(WaveShareTXdata, 0, 20);
         }

         i = 1;
         // Pumps the Windows message queue 5000 times, letting pending UI and serial events run
         // before the next frame is built.
         do {
            Application.DoEvents();
            i++;
         }
         while (i <= 5000);
      }

      public static void CloseCANcomsWaveShare() {
         SerialPort serialPort1 = MyProject.Forms.FormMain.SerialPort1;
         if (serialPort1.IsOpen) {
            serialPort1.Close();
         }

         // The 100 ms pause and the cleared COMstatus happen even when the port was already
         // closed.
         Functions.DelayMs(100);
         Global_variables.COMstatus = false;
      }

      public static void ResetCOMsWaveShare() {
         // Remembers whether the link was open so it is reopened only in that case after counters
         // are zeroed.
         bool comStatus = Global_variables.COMstatus;
         CAN_common.CloseCANcoms();
         Global_variables.CANrxCheckSumErrors = 0L;
         Global_variables.CANrxPacketCount = 0L;
         Global_variables.CANtxPacketCount = 0L;
         if (comStatus) {
            CAN_common.OpenCANcoms();
         }
      }

      /// <summary>
      /// Packs the CANtx globals into a data frame and sends it; the PGN is split little-endian and
      /// bits above 16 are dropped.
      /// </summary>
      public static void TransmitSingleCANmessageWaveShareExtended() {
        WaveShareTXdata[0] = 170;
        WaveShareTXdata[1] = 85;
        WaveShareTXdata[2] = 1;
        WaveShareTXdata[3] = 2;
        WaveShareTXdata[4] = 1;
        WaveShareTXdata[5] = Global_variables.CANtxSourceAddress;
        // Example: CANtxPGN 0xFEF1 puts 0xF1 in byte 6 and 0xFE in byte 7.
        WaveShareTXdata[6] = (byte)(Global_variables.CANtxPGN & 255L);

        WaveShareTXdata[7] = (byte)((Global_variables.CANtxPGN & 65280L) / 256);
        // Priority and source address are sent as separate bytes, not combined into an identifier
        // here.
        WaveShareTXdata[8] = Global_variables.CANtxPriority;
        WaveShareTXdata[9] = Global_variables.CANtxDataLength;
        WaveShareTXdata[10] = Global_variables.CANtxData[0];
        WaveShareTXdata[11] = Global_variables.CANtxData[1];
        WaveShareTXdata[12] = Global_variables.CANtxData[2];
        WaveShareTXdata[13] = Global_variables.CANtxData[3];
        WaveShareTXdata[14] = Global_variables.CANtxData[4];
        WaveShareTXdata[15] = Global_variables.CANtxData[5];
        WaveShareTXdata[16] = Global_variables.CANtxData[6];
        WaveShareTXdata[17] = Global_variables.CANtxData[7];
        WaveShareTXdata[18] = 0;
        WaveShareTXmessage();
      }

      public static void ExtractRXcanDataWaveShare() {
        // Assembles the identifier little-endian from buffer bytes 5 to 8, so byte 8 is the most
        // significant.
        RXarbID = Global_variables.WsRXbuffer[8];
        RXarbID *= 256L;
        RXarbID += Global_variables.WsRXbuffer[7];
        RXarbID *= 256L;
        RXarbID += Global_variables.WsRXbuffer[6];
        RXarbID *= 256L;
        RXarbID += Global_variables.WsRXbuffer[5];

        // The mask keeps identifier bits 8 to 24, and the division shifts them down; for example,
        // buffer bytes 0x21, 0x04, 0xFF, 0x18 give identifier 0x18FF0421 and PGN 0xFF04.
        rxPGN = (RXarbID & 33554176L) / 256;

        // Priority is the whole top identifier byte, 0x18 in that example, without shifting.
        rxPriority = Global_variables.WsRXbuffer[8];
        rxSourceAddress = Global_variables.WsRXbuffer[5];
        // Any type code other than 1 or 2 leaves rxPacketType at the value from the previous
        // frame.
        if (Global_variables.WsRXbuffer[3] == 2) {
            rxPacketType = "EXTENDED";
        } else if (Global_variables.WsRXbuffer[3] == 1) {
            rxPacketType = "STANDARD";
        }

        rxDataLength = Global_variables.WsRXbuffer[9];
        // Copies the payload from buffer byte 10 onward and fills unused positions with 255; a
        // length of 3 copies three bytes and sets RXdata[3] to RXdata[7] to 255.
        int num = 1;
        do {
            if (num > rxDataLength) {
                RXdata[num - 1] = byte.MaxValue;
            } else {
                RXdata[num - 1] = Global_variables.WsRXbuffer[num + 9];
            }

            num++;
        }
        while (num <= 8);
        // Timestamp uses the same midnight-based formula as the offset, so the stored value is
        // milliseconds since the port was opened.
        rxTimeStamp = (long)DateTime.Now.Hour * 3600000 + DateTime.Now.Minute * 60000 + DateTime.Now.Second * 1000 + DateTime.Now.Millisecond - RxTimeOffsetMs;

        CanRXfifoPushWaveShare();
        PushCount++;
      }

      public static void CheckWaveShareCANrx() {
        // Drains until the pointers meet, dispatching each pulled message by the current program
        // mode.
        while (Global_variables.FIFOCANrxInPointer != Global_variables.FIFOCANrxOutPointer) {
            Application.DoEvents();
            CanRXfifoPullWaveShare();
            PullCount++;
            Global_variables.CANrxPacketCount++;
            if (Global_variables.InProgramMode) {
               Bootloader.ProgramModeCANrx();
            } else {
               CAN_common.ProcessCANrx();
            }
        }
      }

      [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
      public static void CanRXfifoPushWaveShare() {
        if (!PelriNixCAN.FifoWriteInProgress) {
            PelriNixCAN.FifoWriteInProgress = true;
            Global_variables.FIFOCANrxARBID[Global_variables.FIFOCANrxInPointer] = RXarbID;
            Global_variables.FIFOCANrxPGN[Global_variables.FIFOCANrxInPointer] = rxPGN;
            Global_variables.FIFOCANrxPriority[Global_variables.FIFOCANrxInPointer] = rxPriority;
            Global_variables.FIFOCANrxSourceAddress[Global_variables.FIFOCANrxInPointer] = rxSourceAddress;
            Global_variables.FIFOCANrxPacketType[Global_variables.FIFOCANrxInPointer] = rxPacketType;
            Global_variables.FIFOCANrxDataLength[Global_variables.FIFOCANrxInPointer] = rxDataLength;
            int num = 0;
            do {
               Global_variables.FIFOCANrxData[Global_variables.FIFOCANrxInPointer, num] = RXdata[num];
               num++;
            }
            while (num <= 7);
            Global_variables.FIFOCANrxStatus[Global_variables.FIFOCANrxInPointer] = rxStatus;
            Global_variables.FIFOCANrxTimeStamp[Global_variables.FIFOCANrxInPointer] = rxTimeStamp;
            // The ring has 1001 slots, indices 0 to 1000, so the pointer wraps to 0 after 1000.
            Global_variables.FIFOCANrxInPointer++;

            if (Global_variables.FIFOCANrxInPointer > 1000) {
               Global_variables.FIFOCANrxInPointer = 0;
            }

            // Fill level accounts for wraparound; with out at 995 and in at 3, the level is 1001 -
            // 995 + 3 = 9.
            if (Global_variables.FIFOCANrxInPointer > Global_variables.FIFOCANrxOutPointer) {
                Global_variables.FIFOlevel = Global_variables.FIFOCANrxInPointer - Global_variables.FIFOCANrxOutPointer;
            } else if (Global_variables.FIFOCANrxInPointer < Global_variables.FIFOCANrxOutPointer) {
                Global_variables.FIFOlevel = 1001 - Global_variables.FIFOCANrxOutPointer + Global_variables.FIFOCANrxInPointer;
            } else {
                Global_variables.FIFOlevel = 0;
            }

            // After advancing, equal pointers mean the writer caught up with the reader, which
            // ends the application after a message box.
            if (Global_variables.FIFOCANrxInPointer == Global_variables.FIFOCANrxOutPointer) {
                Global_variables.CANrxFIFOstatus = 0;
                Interaction.MsgBox("CAN rx FIFO overrun", MsgBoxStyle.Critical);
                ProjectData.EndApp();
            }

            PelriNixCAN.FifoWriteInProgress = false;
        }
      }

      public static void CanRXfifoPullWaveShare() {
        // Pulls only when the ring is non-empty and no write is flagged; otherwise CANrxValid is
        // set to 0 and the pointers stay unchanged.
        if (Global_variables.FIFOCANrxInPointer != Global_variables.FIFOCANrxOutPointer & !PelriNixCAN.FifoWriteInProgress) {
            Global_variables.CANrxARBID = Global_variables.FIFOCANrxARBID[Global_variables.FIFOCANrxOutPointer];
            Global_variables.CANrxPGN = Global_variables.FIFOCANrxPGN[Global_variables.FIFOCANrxOutPointer];
            Global_variables.CANrxPriority = Global_variables.FIFOCANrxPriority[Global_variables.FIFOCANrxOutPointer];
            Global_variables.CANrxSourceAddress = Global_variables.FIFOCANrxSourceAddress[Global_variables.FIFOCANrxOutPointer];
            Global_variables.CANrxPacketType = Global_variables.FIFOCANrxPacketType[Global_variables.FIFOCANrxOutPointer];
            Global_variables.CANrxDataLength = Global_variables.FIFOCANrxDataLength[Global_variables.FIFOCANrxOutPointer];
            // Clamps the length to 8 so consumers never index past the eight copied payload bytes.
            if (Global_variables.CANrxDataLength > 8) {
               Global_variables.CANrxDataLength = 8;
            }

            int num = 0;
            do {
                Global_variables.CANrxData[num] = Global_variables.FIFOCANrxData[Global_variables.FIFOCANrxOutPointer, num];
                num++;
            }
            while (num <= 7);
            Global_variables.CANrxStatus = Global_variables.FIFOCANrxStatus[Global_variables.FIFOCANrxOutPointer];
            Global_variables.CANrxTimeStamp = Global_variables.FIFOCANrxTimeStamp[Global_variables.FIFOCANrxOutPointer];
            Global_variables.FIFOCANrxOutPointer++;

            if (Global_variables.FIFOCANrxOutPointer > 1000) {
               Global_variables.FIFOCANrxOutPointer = 0;
            }

            // 255 marks the CANrx globals as holding a freshly pulled message.
            Global_variables.CANrxValid = 255;
         } else {
            Global_variables.CANrxValid = 0;
        }
      }
   }
}
