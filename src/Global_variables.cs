using System;
using System.IO;
using Microsoft.VisualBasic.CompilerServices;

namespace WindowsApp1 {
   [StandardModule]
   internal sealed class Global_variables {
      // settings and link state
      public static string InterfaceType = "ECOM";
      public static bool AutoDetectMode;
      public static bool COMstatus;
      public static bool COMopenError;
      public static bool ECOMlibraryInstalled;
      public static bool InProgramMode;
      public static bool GPtimeout;
      public static bool ReSyncTimeOut;
      public static int TPstate;
      public static int UpLoadState;
      public static int DetectConnectedUnitsState;
      public static string DefaultDefinitionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "J1939definitions.csv");

      // configuration
      public static double[] EEmap = new double[328];
      public static string[] FMIdescription = new string[32];
      public static string[] ConfigErrorString = new string[8];

      // serial adapters
      public static int RXpacketLength;
      public static byte[] RXpacket = new byte[15];
      public static byte[] WsRXbuffer = new byte[20];

      // transmit
      public static long CANtxPGN;
      public static byte CANtxPriority;
      public static byte CANtxSourceAddress;
      public static byte CANtxDataLength;
      public static byte[] CANtxData = new byte[8];
      public static long CANtxPacketCount;

      // receive
      public static long CANrxARBID;
      public static long CANrxPGN;
      public static byte CANrxPriority;
      public static byte CANrxSourceAddress;
      public static string CANrxPacketType;
      public static byte CANrxDataLength;
      public static byte[] CANrxData = new byte[8];
      public static byte CANrxStatus;
      public static long CANrxTimeStamp;
      public static byte CANrxValid;
      public static long CANrxPacketCount;
      public static long CANrxCheckSumErrors;

      // receive FIFO, slots 0 to 1000
      public static int FIFOCANrxInPointer;
      public static int FIFOCANrxOutPointer;
      public static int FIFOlevel;
      public static int CANrxFIFOstatus;
      public static long[] FIFOCANrxARBID = new long[1001];
      public static long[] FIFOCANrxPGN = new long[1001];
      public static byte[] FIFOCANrxPriority = new byte[1001];
      public static byte[] FIFOCANrxSourceAddress = new byte[1001];
      public static string[] FIFOCANrxPacketType = new string[1001];
      public static byte[] FIFOCANrxDataLength = new byte[1001];
      public static byte[,] FIFOCANrxData = new byte[1001, 8];
      public static byte[] FIFOCANrxStatus = new byte[1001];
      public static long[] FIFOCANrxTimeStamp = new long[1001];

      public static void SetupFMIdescriptions() {
         string[] text = {
            "Data valid but above normal operational range - most severe level",
            "Data valid but below normal operational range - most severe level",
            "Data erratic, intermittent or incorrect",
            "Voltage above normal, or shorted to high source",
            "Voltage below normal, or shorted to low source",
            "Current below normal or open circuit",
            "Current above normal or grounded circuit",
            "Mechanical system not responding or out of adjustment",
            "Abnormal frequency or pulse width or period",
            "Abnormal update rate",
            "Abnormal rate of change",
            "Root cause not known",
            "Bad intelligent device or component",
            "Out of calibration",
            "Special instructions",
            "Data valid but above normal operating range - least severe level",
            "Data valid but above normal operating range - moderately severe level",
            "Data valid but below normal operating range - least severe level",
            "Data valid but below normal operating range - moderately severe level",
            "Received network data in error",
            "Data drifted high",
            "Data drifted low" };
         for (int i = 0; i <= 31; i++) {
            FMIdescription[i] = i + " - " + (i < text.Length ? text[i] : i < 31 ? "Reserved for SAE assignment" : "Condition exists");
         }
      }

      public static void SetupConfigErrorStrings() {
         string[] channel = { "A1", "A2", "A3", "A4", "Frequency", "Output 1", "Output 2", "Battery" };
         for (int i = 0; i <= 7; i++) {
            ConfigErrorString[i] = channel[i] + ": SPN start position and data length run past the 64 data bits";
         }
      }
   }
}
