using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using WindowsApp1.My;

namespace WindowsApp1 {
   [StandardModule]
   internal sealed class CAN_common {
      public static void OpenCANcoms() {
         switch (Global_variables.InterfaceType) {
            case "ECOM":
               ECOM_CAN.OpenCANcomsECOM();
               break;
            case "MurphyUK":
               MurphyUKCAN.OpenCANcomsMurphyUK();
               break;
            case "WaveShare":
               WaveShare_CAN.OpenCANcomsWaveShare();
               break;
         }
      }

      public static void CloseCANcoms() {
         switch (Global_variables.InterfaceType) {
            case "ECOM":
               ECOM_CAN.CloseCANcomsECOM();
               break;
            case "MurphyUK":
            case "WaveShare":
               // both serial adapters are on SerialPort1
               WaveShare_CAN.CloseCANcomsWaveShare();
               break;
         }
         Global_variables.COMstatus = false;
      }

      /// <summary>
      /// Handles every frame received since the last call. The serial adapters share the rx FIFO.
      /// </summary>
      public static void CheckCANrx() {
         if (Global_variables.InterfaceType == "ECOM") {
            ECOM_CAN.CheckECOMCANrx();
         } else {
            WaveShare_CAN.CheckWaveShareCANrx();
         }
      }

      /// <summary>
      /// Lists the frame held in the CANrx fields on the Diagnostics tab; the last 1000 lines stay.
      /// Nothing is listed when CANrxValid says that no frame was taken (a drain loop that a nested
      /// one emptied while it pumped messages).
      /// </summary>
      public static void ProcessCANrx() {
         if (Global_variables.CANrxValid == 0) {
            return;
         }
         ListBox listBoxCANrx = MyProject.Forms.FormMain.ListBoxCANrx;
         string data = "";
         for (int i = 0; i < Global_variables.CANrxDataLength; i++) {
            data += " " + Global_variables.CANrxData[i].ToString("X2");
         }
         listBoxCANrx.Items.Add(Global_variables.CANrxTimeStamp + " ms   PGN " + Global_variables.CANrxPGN + " " +
            J1939_definitions.PGNname(Global_variables.CANrxPGN) + "   SA " + Global_variables.CANrxSourceAddress +
            "   Priority " + Global_variables.CANrxPriority + "   Data" + data);
         if (listBoxCANrx.Items.Count > 1000) {
            listBoxCANrx.Items.RemoveAt(0);
         }
         listBoxCANrx.TopIndex = listBoxCANrx.Items.Count - 1;
      }

      /// <summary>
      /// Runs on the serial thread after a checksum error: drops incoming bytes until the line has
      /// been quiet for one TimerCOMsreSync interval, so that the next read starts a packet.
      /// </summary>
      public static void ReSyncComs() {
         FormMain formMain = MyProject.Forms.FormMain;
         SerialPort serialPort1 = formMain.SerialPort1;
         do {
            serialPort1.DiscardInBuffer();
            Global_variables.ReSyncTimeOut = false;
            formMain.BeginInvoke(new Action(() => {
               formMain.TimerCOMsreSync.Enabled = false;
               formMain.TimerCOMsreSync.Enabled = true;
            }));
            while (serialPort1.IsOpen && !Global_variables.ReSyncTimeOut && serialPort1.BytesToRead == 0) {
               Thread.Sleep(1);
            }
         } while (serialPort1.IsOpen && serialPort1.BytesToRead > 0);
      }
   }
}
