// STAND-IN for the ECOM USB-CAN device and its Windows driver library, which are not here.
// It reports the devices whose serial numbers the environment variable ECOM_DEVICES lists
// (comma-separated) and, once one is opened, delivers the frames of the file that ECOM_FRAMES
// names, one "IDHEX B0 B1 ..." line each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WindowsApp1 {
   internal static class ECOMlibrary {
      private static Queue<string> Frames = new Queue<string>();

      public static uint[] DeviceSerialNumbers() {
         string devices = Environment.GetEnvironmentVariable("ECOM_DEVICES") ?? "";
         return devices.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray();
      }

      public static bool Open(uint serialNumber, string baudRate) {
         string file = Environment.GetEnvironmentVariable("ECOM_FRAMES");
         if (!DeviceSerialNumbers().Contains(serialNumber)) {
            return false;
         }
         Frames = new Queue<string>(File.Exists(file) ? File.ReadAllLines(file).Where(line => line.Trim() != "") : new string[0]);
         return true;
      }

      public static void Close() {
         Frames.Clear();
      }

      /// <summary>
      /// Takes the next frame: its 29-bit identifier, its data bytes and their count.
      /// </summary>
      public static bool Receive(out uint id, byte[] data, out byte length) {
         string[] fields = Frames.Count > 0 ? Frames.Dequeue().Split((char[])null, StringSplitOptions.RemoveEmptyEntries) : new string[0];
         id = fields.Length > 0 ? uint.Parse(fields[0], NumberStyles.HexNumber) : 0;
         length = (byte)Math.Max(fields.Length - 1, 0);
         for (int i = 1; i < fields.Length; i++) {
            data[i - 1] = byte.Parse(fields[i], NumberStyles.HexNumber);
         }
         return fields.Length > 0;
      }
   }
}
