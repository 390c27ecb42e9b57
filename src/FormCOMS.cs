using System;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using WindowsApp1.My;

namespace WindowsApp1 {
   /// <summary>
   /// The interface settings window: interface type, serial ports, CAN baud rate, auto-detect.
   /// </summary>
   public class FormCOMS : Form {
      internal ComboBox ComboBoxInterfaceType, ComboBoxCOMport, ComboBoxCOMportWaveShare, ComboBoxCANbaudRate;
      internal CheckBox CheckBoxAutoDetect;
      internal Button ButtonOK, ButtonCancel;

      public FormCOMS() {
         ComboBoxInterfaceType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
         ComboBoxInterfaceType.Items.AddRange(new object[] { "ECOM", "MurphyUK", "WaveShare" });
         ComboBoxCOMport = new ComboBox();
         ComboBoxCOMport.Items.AddRange(SerialPort.GetPortNames());
         ComboBoxCOMportWaveShare = new ComboBox();
         ComboBoxCOMportWaveShare.Items.AddRange(SerialPort.GetPortNames());
         ComboBoxCANbaudRate = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
         ComboBoxCANbaudRate.Items.AddRange(new object[] { "125K", "250K", "500K", "1Mb" });
         CheckBoxAutoDetect = new CheckBox { Text = "AutoDetect Mode", AutoSize = true };
         ButtonOK = new Button { Text = "OK" };
         ButtonOK.Click += ButtonOK_Click;
         ButtonCancel = new Button { Text = "Cancel" };
         ButtonCancel.Click += ButtonCancel_Click;

         var table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill };
         string[] captions = { "Interface type", "USB Com Port (MurphyUK)", "USB Com Port (WaveShare)", "CAN Baud Rate" };
         Control[] controls = { ComboBoxInterfaceType, ComboBoxCOMport, ComboBoxCOMportWaveShare, ComboBoxCANbaudRate };
         for (int i = 0; i < captions.Length; i++) {
            table.Controls.Add(new Label { Text = captions[i], AutoSize = true });
            table.Controls.Add(controls[i]);
         }
         table.Controls.Add(CheckBoxAutoDetect);
         table.SetColumnSpan(CheckBoxAutoDetect, 2);
         table.Controls.Add(ButtonOK);
         table.Controls.Add(ButtonCancel);
         Controls.Add(table);
         AcceptButton = ButtonOK;
         CancelButton = ButtonCancel;
         ClientSize = new System.Drawing.Size(340, 200);
         Text = "COMs setup";
         Load += FormCOMS_Load;
      }

      private void FormCOMS_Load(object sender, EventArgs e) {
         ComboBoxInterfaceType.Text = Interaction.GetSetting("SenderCAN Plus config", "Settings", "Interface Type", "ECOM");
         ComboBoxCOMport.Text = Interaction.GetSetting("SenderCAN Plus config", "Settings", "USB Com Port", "COM1");
         ComboBoxCOMportWaveShare.Text = Interaction.GetSetting("SenderCAN Plus config", "Settings", "USB Com Port WaveShare", "COM1");
         ComboBoxCANbaudRate.Text = Interaction.GetSetting("SenderCAN Plus config", "Settings", "CAN Baud Rate", "250K");
         CheckBoxAutoDetect.Checked = Conversions.ToBoolean(Interaction.GetSetting("SenderCAN Plus config", "Settings", "AutoDetect Mode", "TRUE"));
      }

      private void ButtonOK_Click(object sender, EventArgs e) {
         Interaction.SaveSetting("SenderCAN Plus config", "Settings", "Interface Type", ComboBoxInterfaceType.Text);
         Interaction.SaveSetting("SenderCAN Plus config", "Settings", "USB Com Port", ComboBoxCOMport.Text);
         Interaction.SaveSetting("SenderCAN Plus config", "Settings", "USB Com Port WaveShare", ComboBoxCOMportWaveShare.Text);
         Interaction.SaveSetting("SenderCAN Plus config", "Settings", "CAN Baud Rate", ComboBoxCANbaudRate.Text);
         Interaction.SaveSetting("SenderCAN Plus config", "Settings", "AutoDetect Mode", Conversions.ToString(CheckBoxAutoDetect.Checked));
         CAN_common.CloseCANcoms();
         MyProject.Forms.FormMain.SetCurrentCOMsMode();
         Close();
      }

      private void ButtonCancel_Click(object sender, EventArgs e) {
         Close();
      }
   }
}
