using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using WindowsApp1.My;

namespace WindowsApp1 {
   /// <summary>
   /// The ECOM USB-CAN interface, reached through its driver library (ECOMlibrary).
   /// </summary>
   [StandardModule]
   internal sealed class ECOM_CAN {
      public static uint SelectedECOMserialNumber;

      /// <summary>
      /// Returns how many devices the library reports and keeps ComboBoxECOMselect's items equal to
      /// their serial numbers, the first selected when none is.
      /// </summary>
      public static int DetectECOMdevices() {
         string[] serials = ECOMlibrary.DeviceSerialNumbers().Select(serial => serial.ToString()).ToArray();
         ComboBox comboBoxECOMselect = MyProject.Forms.FormMain.ComboBoxECOMselect;
         if (!serials.SequenceEqual(comboBoxECOMselect.Items.Cast<string>())) {
            comboBoxECOMselect.Items.Clear();
            comboBoxECOMselect.Items.AddRange(serials);
         }
         if (comboBoxECOMselect.SelectedIndex == -1 && serials.Length > 0) {
            comboBoxECOMselect.SelectedIndex = 0;
         }
         return serials.Length;
      }

      public static void OpenCANcomsECOM() {
         Global_variables.COMstatus = ECOMlibrary.Open(SelectedECOMserialNumber, Interaction.GetSetting("SenderCAN Plus config", "Settings", "CAN Baud Rate", "250K"));
         WaveShare_CAN.RxTimeOffsetMs = (long)DateTime.Now.TimeOfDay.TotalMilliseconds;
      }

      public static void CloseCANcomsECOM() {
         ECOMlibrary.Close();
      }

      /// <summary>
      /// Takes every frame the device has received into the CANrx fields and hands it on.
      /// </summary>
      public static void CheckECOMCANrx() {
         while (ECOMlibrary.Receive(out uint id, Global_variables.CANrxData, out byte length)) {
            Global_variables.CANrxARBID = id;
            Global_variables.CANrxPGN = (id & 0x1FFFF00) / 256;
            Global_variables.CANrxPriority = (byte)(id >> 24);
            Global_variables.CANrxSourceAddress = (byte)(id & 255);
            Global_variables.CANrxPacketType = "EXTENDED";
            Global_variables.CANrxDataLength = length;
            Global_variables.CANrxValid = 255;
            Global_variables.CANrxTimeStamp = (long)DateTime.Now.TimeOfDay.TotalMilliseconds - WaveShare_CAN.RxTimeOffsetMs;
            Global_variables.CANrxPacketCount++;
            if (Global_variables.InProgramMode) {
               Bootloader.ProgramModeCANrx();
            } else {
               CAN_common.ProcessCANrx();
            }
         }
      }
   }
}
