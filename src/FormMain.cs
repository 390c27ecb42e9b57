using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Windows.Forms;
using System.IO.Ports;

namespace WindowsApp1;

public partial class FormMain : Form
{
    //Form overrides dispose to clean up the component list.
    [global::System.Diagnostics.DebuggerNonUserCode()]
    protected override void Dispose(bool disposing)
    {
        try
        {
            if (disposing && components is not null)
            {
                components.Dispose();
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }

    private global::System.ComponentModel.IContainer components;
    internal virtual global::System.Windows.Forms.TextBox TextBox3015 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox4015 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox4011 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox5016 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox5012 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox8006 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox8002 {get; set;}
    internal virtual global::System.Windows.Forms.TabPage Diagnostics {get; set;}
    internal virtual global::System.Windows.Forms.CheckBox CheckBoxGlobalHoldOffBattWarnShut2 {get; set;}
    internal virtual global::System.Windows.Forms.CheckBox CheckBoxGlobalHoldOffBattWarnShut1 {get; set;}
    internal virtual global::System.Windows.Forms.CheckBox CheckBoxGlobalHoldOffA3WarnShut2 {get; set;}
    internal virtual global::System.Windows.Forms.CheckBox CheckBoxGlobalHoldOffA4WarnShut2 {get; set;}
    internal virtual global::System.Windows.Forms.CheckBox CheckBoxGlobalHoldOffA4WarnShut1 {get; set;}
    internal virtual global::System.Windows.Forms.CheckBox CheckBoxGlobalHoldOffFreqWarnShut2 {get; set;}
    internal virtual global::System.Windows.Forms.CheckBox CheckBoxGlobalHoldOffFreqWarnShut1 {get; set;}
    internal virtual global::System.IO.Ports.SerialPort SerialPort1 {get; set;}
    internal virtual global::System.Windows.Forms.Timer TimerCOMsreSync {get; set;}

    /// <summary>
    /// Each hold-off checkbox toggles the same bit in its own textbox. Val reads a leading number
    /// and ignores trailing text, so a non-numeric textbox counts as 0. The checked cast throws if
    /// the rounded value does not fit in a long.
    /// </summary>
    private void CheckBoxGlobalHoldOffA3WarnShut2_CheckedChanged(object sender, EventArgs e)
    {
        if (CheckBoxGlobalHoldOffA3WarnShut2.Checked)
        {
            // Setting bit value 16 keeps the other bits of the stored value intact; for example 3
            // becomes 19, and 19 stays 19.
            TextBox3015.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox3015.Text))) | 16L);
        }
        else
        {
            // Masking with 239 clears only bit value 16 and also drops everything above the low
            // byte; for example 19 becomes 3, and 275 becomes 3.
            TextBox3015.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox3015.Text))) & 239L);
        }
    }

    private void CheckBoxGlobalHoldOffA4WarnShut1_CheckedChanged(object sender, EventArgs e)
    {
        if (CheckBoxGlobalHoldOffA4WarnShut1.Checked)
        {
            TextBox4011.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox4011.Text))) | 16L);
        }
        else
        {
            TextBox4011.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox4011.Text))) & 239L);
        }
    }

    private void CheckBoxGlobalHoldOffA4WarnShut2_CheckedChanged(object sender, EventArgs e)
    {
        if (CheckBoxGlobalHoldOffA4WarnShut2.Checked)
        {
            TextBox4015.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox4015.Text))) | 16L);
        }
        else
        {
            TextBox4015.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox4015.Text))) & 239L);
        }
    }

    private void CheckBoxGlobalHoldOffFreqWarnShut1_CheckedChanged(object sender, EventArgs e)
    {
        if (CheckBoxGlobalHoldOffFreqWarnShut1.Checked)
        {
            TextBox5012.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox5012.Text))) | 16L);
        }
        else
        {
            TextBox5012.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox5012.Text))) & 239L);
        }
    }

    private void CheckBoxGlobalHoldOffFreqWarnShut2_CheckedChanged(object sender, EventArgs e)
    {
        if (CheckBoxGlobalHoldOffFreqWarnShut2.Checked)
        {
            TextBox5016.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox5016.Text))) | 16L);
        }
        else
        {
            TextBox5016.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox5016.Text))) & 239L);
        }
    }

    private void CheckBoxGlobalHoldOffBattWarnShut1_CheckedChanged(object sender, EventArgs e)
    {
        if (CheckBoxGlobalHoldOffBattWarnShut1.Checked)
        {
            TextBox8002.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox8002.Text))) | 16L);
        }
        else
        {
            TextBox8002.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox8002.Text))) & 239L);
        }
    }

    private void CheckBoxGlobalHoldOffBattWarnShut2_CheckedChanged(object sender, EventArgs e)
    {
        if (CheckBoxGlobalHoldOffBattWarnShut2.Checked)
        {
            TextBox8006.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox8006.Text))) | 16L);
        }
        else
        {
            TextBox8006.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox8006.Text))) & 239L);
        }
    }

    private void ButtonCOMsSetup_Click(object sender, EventArgs e)
    {
        // Auto-detect is switched off and the link is closed before the settings window opens, so
        // the port is not held while it is being reconfigured.
        Global_variables.AutoDetectMode = false;
        CAN_common.CloseCANcoms();
        WindowsApp1.My.MyProject.Forms.FormCOMS.Show();
    }

    private void TimerGP_Tick(object sender, EventArgs e)
    {
        // The flag is only ever set here; it has to be cleared elsewhere before another timeout
        // can be noticed.
        Global_variables.GPtimeout = true;
    }

    /// <summary>
    /// This handler runs on a serial-port worker thread, not the UI thread. Both adapter branches
    /// write decoded data into shared buffers in Global_variables.
    /// </summary>
    private void SerialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        ProjectData.ClearProjectError();
        try
        {
            int CRC;
            int J;

            if (Operators.CompareString(Global_variables.InterfaceType, "MurphyUK", false) == 0)
            {
                // The loop runs only while at least one whole packet of RXpacketLength bytes is
                // waiting, so a partial packet stays in the port buffer until more data arrives.
                while (SerialPort1.BytesToRead > Global_variables.RXpacketLength - 1)
                {
                    SerialPort1.Read(Global_variables.RXpacket, 0, Global_variables.RXpacketLength);
                    // check checksum
                    CRC = 0;
                    int FSSB = Global_variables.RXpacketLength - 2;
                    // The checksum is the sum of bytes 1 through RXpacketLength-2, keeping only
                    // the low 8 bits. Byte 0 and the final checksum byte are left out of the sum.
                    for (J = 1; J <= FSSB; J++)
                        CRC = CRC + Global_variables.RXpacket[J];

                    CRC = CRC & 255;
                    if (CRC == Global_variables.RXpacket[Global_variables.RXpacketLength - 1])
                        MurphyUKCAN.ExtractRXcanDataMurphyUk();
                    else
                    {
                        Global_variables.CANrxCheckSumErrors = Global_variables.CANrxCheckSumErrors + 1;
                        // A bad checksum means the frame boundary may be lost, so
                        // resynchronisation runs before the loop reads another packet.
                        CAN_common.ReSyncComs();
                    }
                }
            }
            else if (Operators.CompareString(Global_variables.InterfaceType, "WaveShare", false) == 0)
            {
                // This adapter's frames are fixed at 20 bytes, so reading starts only once 20 or
                // more bytes are waiting.
                while (SerialPort1.BytesToRead > 19)
                {
                    SerialPort1.Read(Global_variables.WsRXbuffer, 0, 20);
                    // check checksum
                    CRC = 0;
                    int FSSB = 18;
                    // The sum covers bytes 2 through 18 and is compared with byte 19. A mismatched
                    // frame is dropped without counting an error or resynchronising.
                    for (J = 2; J <= FSSB; J++)
                        CRC = CRC + Global_variables.WsRXbuffer[J];

                    CRC = CRC & 255;
                    if (CRC == Global_variables.WsRXbuffer[19])
                        WaveShare_CAN.ExtractRXcanDataWaveShare();
                }
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
        }
    }

    private void TimerCOMsreSync_Tick(object sender, EventArgs e)
    {
        Global_variables.ReSyncTimeOut = true;
        // The timer fires once and then stops itself. It has to be enabled again for another
        // resync timeout.
        TimerCOMsreSync.Enabled = false;
    }
}
