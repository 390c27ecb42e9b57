/*
 * Provides shared plumbing for window tests. A base class saves name/value settings, shows the
 * program's default main window, waits for conditions while pumping window messages, and on
 * disposal closes the CAN link before disposing the form. A pseudo-terminal plays the adapter's
 * side of a serial link: tests point the program at its Path, write frames built by WaveShareFrame
 * or MurphyPacket, and read back what the program sends.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using WindowsApp1.My;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsApp1.Tests {
   /// <summary>
   /// Each test starts the main window with the settings it names, as the program does, and closes
   /// the link and the window afterwards.
   /// </summary>
   public abstract class WindowTest : IDisposable {
      protected FormMain Form;

      protected FormMain Start(params string[] settings) {
         // Settings come as name, value pairs, so an odd count leaves the last name without a
         // value and indexes past the end.
         for (int i = 0; i < settings.Length; i += 2) {
            Interaction.SaveSetting("SenderCAN Plus config", "Settings", settings[i], settings[i + 1]);
         }
         Form = MyProject.Forms.FormMain;
         Form.Show();
         return Form;
      }

      public void Dispose() {
         CAN_common.CloseCANcoms();
         Form?.Dispose();
      }

      protected static void WaitFor(Func<bool> condition) {
         DateTime end = DateTime.Now.AddSeconds(10);
         // Polls every 5 ms for up to 10 seconds, pumping messages so the window keeps processing;
         // the final Assert checks again, so a timeout fails the test.
         while (!condition() && DateTime.Now < end) {
            Application.DoEvents();
            Thread.Sleep(5);
         }
         Assert.True(condition());
      }

      protected string LastDiagnosticsLine() {
         // Returns the empty string for an empty list rather than indexing item -1.
         return Form.ListBoxCANrx.Items.Count == 0 ? "" : (string)Form.ListBoxCANrx.Items[Form.ListBoxCANrx.Items.Count - 1];
      }
   }

   /// <summary>
   /// The adapter's end of a serial link: a pseudo-terminal whose other end the program opens.
   /// </summary>
   internal sealed class Pty : IDisposable {
      [DllImport("libc")] private static extern int grantpt(int fd);
      [DllImport("libc")] private static extern int unlockpt(int fd);
      [DllImport("libc")] private static extern IntPtr ptsname(int fd);

      private readonly FileStream Master;
      public readonly string Path;

      public Pty() {
         Master = new FileStream("/dev/ptmx", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
         // POSIX requires grantpt and unlockpt on the master before the slave named by ptsname can
         // be opened.
         int fd = (int)Master.SafeFileHandle.DangerousGetHandle();
         grantpt(fd);
         unlockpt(fd);
         Path = Marshal.PtrToStringAnsi(ptsname(fd));
      }

      public void Write(params byte[] bytes) {
         Master.Write(bytes, 0, bytes.Length);
         Master.Flush();
      }

      public byte[] Read(int count) {
         byte[] bytes = new byte[count];
         Task reading = Task.Run(() => {
            // A read may return fewer bytes than asked, so this loops until count bytes arrive;
            // running it on a task lets the 10-second Wait fail the test instead of blocking
            // forever.
            for (int done = 0; done < count;) {
               done += Master.Read(bytes, done, count - done);
            }
         });
         Assert.True(reading.Wait(10000));
         return bytes;
      }

      public void Dispose() {
         Master.Dispose();
      }

      public static byte[] WaveShareFrame(uint id, params byte[] data) {
         byte[] frame = new byte[20];
         new byte[] { 0xAA, 0x55, 1, 2, 1 }.CopyTo(frame, 0);
         // BitConverter follows host byte order, so on little-endian hosts the id is stored least
         // significant byte first.
         BitConverter.GetBytes(id).CopyTo(frame, 5);
         frame[9] = (byte)data.Length;
         data.CopyTo(frame, 10);
         // Checksum is the low byte of the sum of bytes 2 to 18; a sum of 0x1F3 stores 0xF3.
         frame[19] = (byte)frame.Skip(2).Take(17).Sum(b => b);
         return frame;
      }

      public static byte[] MurphyPacket(uint id, params byte[] data) {
         byte[] packet = new byte[15];
         packet[0] = 0xAA;
         // Reversing BitConverter's bytes puts the id most significant byte first on a
         // little-endian host, so 0x123 becomes 00 00 01 23.
         BitConverter.GetBytes(id).Reverse().ToArray().CopyTo(packet, 1);
         packet[5] = (byte)data.Length;
         data.CopyTo(packet, 6);
         // Checksum is the low byte of the sum of bytes 1 to 13, leaving out the leading 0xAA.
         packet[14] = (byte)packet.Skip(1).Take(13).Sum(b => b);
         return packet;
      }
   }
}
