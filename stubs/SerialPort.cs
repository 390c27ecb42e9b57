// STAND-IN for System.IO.Ports.SerialPort, compiled only where the OS is not Windows: Mono's own
// throws on ReceivedBytesThreshold, cannot open a pseudo-terminal and never raises DataReceived.
// This one opens the tty or pseudo-terminal named by PortName, sets raw mode and speed with stty,
// and its reader thread raises DataReceived once ReceivedBytesThreshold bytes wait. It has only the
// members that the program calls.
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace System.IO.Ports {
   public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);

   public class SerialDataReceivedEventArgs : EventArgs {
   }

   public class SerialPort : Component {
      private FileStream Stream;
      private Thread Reader;
      private readonly List<byte> Received = new List<byte>();

      public SerialPort(IContainer container) {
         container.Add(this);
      }

      public event SerialDataReceivedEventHandler DataReceived;
      public string PortName { get; set; } = "COM1";
      public int BaudRate { get; set; } = 9600;
      public int ReceivedBytesThreshold { get; set; } = 1;
      public Parity Parity { get; set; }
      public StopBits StopBits { get; set; } = StopBits.One;
      public int DataBits { get; set; } = 8;
      public Handshake Handshake { get; set; }
      public bool RtsEnable { get; set; }
      public bool DtrEnable { get; set; }
      public Encoding Encoding { get; set; } = Encoding.ASCII;
      public bool IsOpen => Stream != null;

      public int BytesToRead {
         get {
            lock (Received) {
               return Received.Count;
            }
         }
      }

      public static string[] GetPortNames() {
         return new[] { "ttyUSB*", "ttyACM*", "ttyS*" }.SelectMany(pattern => Directory.GetFiles("/dev", pattern)).ToArray();
      }

      /// <summary>
      /// Raw mode at BaudRate; a read returns after a tenth of a second without data, so the reader
      /// thread notices a close and leaves unread bytes to the next open.
      /// </summary>
      public void Open() {
         if (IsOpen) {
            throw new InvalidOperationException("The port is already open.");
         }
         var stty = Process.Start(new ProcessStartInfo("stty", "-F " + PortName + " raw -echo min 0 time 1 " + BaudRate) { UseShellExecute = false, RedirectStandardError = true });
         stty.WaitForExit();
         if (stty.ExitCode != 0) {
            throw new IOException(stty.StandardError.ReadToEnd());
         }
         Stream = new FileStream(PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
         Reader = new Thread(ReadPort) { IsBackground = true };
         Reader.Start(Stream);
      }

      private void ReadPort(object stream) {
         byte[] buffer = new byte[4096];
         while (Stream == stream) {
            int count = ((FileStream)stream).Read(buffer, 0, buffer.Length);
            lock (Received) {
               Received.AddRange(buffer.Take(count));
            }
            if (count > 0 && BytesToRead >= ReceivedBytesThreshold) {
               DataReceived?.Invoke(this, new SerialDataReceivedEventArgs());
            }
         }
      }

      public void Close() {
         FileStream stream = Stream;
         Stream = null;
         if (stream != null) {
            if (Thread.CurrentThread != Reader) {
               Reader.Join();
            }
            stream.Dispose();
         }
      }

      protected override void Dispose(bool disposing) {
         Close();
         base.Dispose(disposing);
      }

      public int Read(byte[] buffer, int offset, int count) {
         lock (Received) {
            count = Math.Min(count, Received.Count);
            Received.CopyTo(0, buffer, offset, count);
            Received.RemoveRange(0, count);
            return count;
         }
      }

      public void Write(byte[] buffer, int offset, int count) {
         if (!IsOpen) {
            throw new InvalidOperationException("The port is closed.");
         }
         Stream.Write(buffer, offset, count);
         Stream.Flush();
      }

      public void DiscardInBuffer() {
         lock (Received) {
            Received.Clear();
         }
      }
   }
}
