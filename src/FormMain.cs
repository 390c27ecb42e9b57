/*
 * Builds the configuration window entirely in code and wires its events, then passes incoming
 * serial frames on for decoding. InitializeComponent creates the timers and the top row first,
 * then uses reflection over the form's own members to create each still-empty text box, combo box,
 * check box and numbered label and place it on a channel tab page chosen from its name. Each
 * hold-off check box keeps one bit of a paired text box's number in step with its state. Serial
 * data is cut into fixed-size frames, checked with an 8-bit sum and handed to a decoder picked by
 * Global_variables.InterfaceType. The timer handlers only raise flags in Global_variables for
 * other code to poll.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO.Ports;

namespace WindowsApp1;

public partial class FormMain : Form
{
    //Form overrides dispose to clean up the component list.
    [global::System.Diagnostics.DebuggerNonUserCode()]
    protected override void Dispose(bool disposing)
    {
        // The try/finally makes base.Dispose run even if disposing the component container throws.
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

    /// <summary>
    /// Owns the serial port, the timers and the tooltip created in InitializeComponent, so
    /// disposing it in Dispose disposes them too.
    /// </summary>
    private global::System.ComponentModel.IContainer components;
    /// <summary>
    /// Properties are picked up by the reflection pass in InitializeComponent whatever their value.
    /// Those whose type is not TextBox, CheckBox, Label or ComboBox, such as Diagnostics,
    /// SerialPort1 and the timer, are skipped there.
    /// </summary>
    internal virtual global::System.Windows.Forms.TextBox TextBox3015 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox4015 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox4011 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox5016 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox5012 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox8006 {get; set;}
    internal virtual global::System.Windows.Forms.TextBox TextBox8002 {get; set;}
    internal virtual global::System.Windows.Forms.TabPage Diagnostics {get; set;}
    /// <summary>
    /// Each check box lands on a page by a channel key in its name and drives bit 4 of one text box
    /// through its CheckedChanged handler.
    /// </summary>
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
    /// The digits after "TextBox" fix both creation order and page. 1–90 go to A1 and 1091–1148 go
    /// to A2. From 3000 up, the thousands digit 3, 4, 5, 6, 7, 8 or 9 picks A3, A4, Frequency,
    /// Outputs, Outputs, Battery or General.
    /// </summary>
    internal TextBox TextBox1, TextBox2, TextBox3, TextBox4, TextBox5, TextBox6, TextBox7, TextBox8, TextBox9, TextBox10,
        TextBox11, TextBox12, TextBox13, TextBox14, TextBox15, TextBox16, TextBox17, TextBox18, TextBox19, TextBox20,
        TextBox21, TextBox22, TextBox23, TextBox24, TextBox25, TextBox26, TextBox27, TextBox28, TextBox29, TextBox30,
        TextBox31, TextBox32, TextBox33, TextBox34, TextBox35, TextBox36, TextBox37, TextBox38, TextBox39, TextBox40,
        TextBox41, TextBox42, TextBox43, TextBox44, TextBox45, TextBox46, TextBox47, TextBox48, TextBox49, TextBox50,
        TextBox51, TextBox52, TextBox53, TextBox54, TextBox55, TextBox56, TextBox57, TextBox58, TextBox59, TextBox60,
        TextBox61, TextBox62, TextBox63, TextBox64, TextBox65, TextBox66, TextBox67, TextBox68, TextBox69, TextBox70,
        TextBox71, TextBox72, TextBox73, TextBox74, TextBox75, TextBox76, TextBox77, TextBox78, TextBox79, TextBox80,
        TextBox81, TextBox82, TextBox83, TextBox84, TextBox85, TextBox86, TextBox87, TextBox88, TextBox89, TextBox90;
    internal TextBox TextBox1091, TextBox1092, TextBox1093, TextBox1094, TextBox1095, TextBox1096, TextBox1097, TextBox1098,
        TextBox1099, TextBox1100, TextBox1101, TextBox1102, TextBox1103, TextBox1104, TextBox1105, TextBox1106,
        TextBox1107, TextBox1108, TextBox1109, TextBox1110, TextBox1111, TextBox1112, TextBox1113, TextBox1114,
        TextBox1115, TextBox1116, TextBox1117, TextBox1118, TextBox1119, TextBox1120, TextBox1121, TextBox1122,
        TextBox1123, TextBox1124, TextBox1125, TextBox1126, TextBox1127, TextBox1128, TextBox1129, TextBox1130,
        TextBox1131, TextBox1132, TextBox1133, TextBox1134, TextBox1135, TextBox1136, TextBox1137, TextBox1138,
        TextBox1139, TextBox1140, TextBox1141, TextBox1142, TextBox1143, TextBox1144, TextBox1145, TextBox1146,
        TextBox1147, TextBox1148;
    internal TextBox TextBox3000, TextBox3001, TextBox3002, TextBox3003, TextBox3004, TextBox3005, TextBox3006, TextBox3007,
        TextBox3008, TextBox3009, TextBox3010, TextBox3011, TextBox3012, TextBox3013, TextBox3014, TextBox3016,
        TextBox3017, TextBox3018, TextBox3019, TextBox3020, TextBox3021, TextBox3022, TextBox3023, TextBox3024,
        TextBox3025, TextBox3026, TextBox3027, TextBox3028, TextBox3029, TextBox3030, TextBox3031, TextBox3032,
        TextBox3033, TextBox3034, TextBox3035, TextBox3036, TextBox3037, TextBox3038, TextBox3039, TextBox3040,
        TextBox3041, TextBox3042, TextBox3043, TextBox3044, TextBox3045, TextBox3046, TextBox3047, TextBox3048,
        TextBox3049, TextBox3050, TextBox3051, TextBox3052, TextBox3053, TextBox3054, TextBox3055, TextBox3056,
        TextBox3057;
    internal TextBox TextBox4000, TextBox4001, TextBox4002, TextBox4003, TextBox4004, TextBox4005, TextBox4006, TextBox4007,
        TextBox4008, TextBox4009, TextBox4010, TextBox4012, TextBox4013, TextBox4014, TextBox4016, TextBox4017,
        TextBox4018, TextBox4019, TextBox4020, TextBox4021, TextBox4022, TextBox4023, TextBox4024, TextBox4025,
        TextBox4026, TextBox4027, TextBox4028, TextBox4029, TextBox4030, TextBox4031, TextBox4032, TextBox4033,
        TextBox4034, TextBox4035, TextBox4036, TextBox4037, TextBox4038, TextBox4039, TextBox4040, TextBox4041,
        TextBox4042, TextBox4043, TextBox4044, TextBox4045, TextBox4046, TextBox4047, TextBox4048, TextBox4049,
        TextBox4050, TextBox4051, TextBox4052, TextBox4053, TextBox4054, TextBox4055, TextBox4056, TextBox4057;
    internal TextBox TextBox5000, TextBox5001, TextBox5002, TextBox5003, TextBox5004, TextBox5005, TextBox5006, TextBox5007,
        TextBox5008, TextBox5009, TextBox5010, TextBox5011, TextBox5013, TextBox5014, TextBox5015, TextBox5017,
        TextBox5018, TextBox5019, TextBox5020;
    internal TextBox TextBox6000, TextBox6001, TextBox6002, TextBox6003, TextBox6004, TextBox6005, TextBox6006, TextBox6007,
        TextBox6008, TextBox6009, TextBox6010, TextBox6011;
    internal TextBox TextBox7000, TextBox7001, TextBox7002, TextBox7003, TextBox7004, TextBox7005, TextBox7006, TextBox7007,
        TextBox7008, TextBox7009, TextBox7010, TextBox7011;
    internal TextBox TextBox8000, TextBox8001, TextBox8003, TextBox8004, TextBox8005, TextBox8007, TextBox8008, TextBox8009,
        TextBox8010, TextBox8011, TextBox8012, TextBox8013, TextBox8014, TextBox8015, TextBox8016;
    internal TextBox TextBox9000, TextBox9001;
    /// <summary>
    /// ComboBox1–12 come in pairs per channel, in the order A1, A2, A3, A4, Frequency, Battery.
    /// Within a pair the odd one is captioned "Warn/shut 1 FMI" and the even one "Warn/shut 2 FMI".
    /// Named combo boxes are captioned with the name minus "ComboBox".
    /// </summary>
    internal ComboBox ComboBox1, ComboBox2, ComboBox3, ComboBox4, ComboBox5, ComboBox6, ComboBox7, ComboBox8, ComboBox9, ComboBox10,
        ComboBox11, ComboBox12, ComboBoxA1PGNpriority, ComboBoxA1SPNdataLength, ComboBoxA1SPNstartPosition,
        ComboBoxA1WarnShut1delay, ComboBoxA1WarnShut2delay, ComboBoxA1tableLength, ComboBoxA2PGNpriority,
        ComboBoxA2SPNdataLength, ComboBoxA2SPNstartPosition, ComboBoxA2WarnShut1Delay, ComboBoxA2WarnShut2delay,
        ComboBoxA2tableLength, ComboBoxA3PGNpriority, ComboBoxA3SPNdataLength, ComboBoxA3SPNstartPosition,
        ComboBoxA3WarnShut1Delay, ComboBoxA3WarnShut2Delay, ComboBoxA3tableLength, ComboBoxA4PGNpriority,
        ComboBoxA4SPNdataLength, ComboBoxA4SPNstartPosition, ComboBoxA4WarnShut1Delay, ComboBoxA4WarnShut2Delay,
        ComboBoxA4tableLength, ComboBoxAlarmHoldOff, ComboBoxAverageCH1, ComboBoxAverageCH2, ComboBoxAverageCH3,
        ComboBoxAverageCH4, ComboBoxBattWarnShut1Delay, ComboBoxBattWarnShut2Delay, ComboBoxBatteryPGNpriority,
        ComboBoxBatterySPNdataLength, ComboBoxBatterySPNstartPosition, ComboBoxExEngRunSource,
        ComboBoxExMachineHoursConfig, ComboBoxFreqWarnShut1Delay, ComboBoxFreqWarnShut2Delay,
        ComboBoxFrequencyPGNpriority, ComboBoxFrequencySPNdataLength, ComboBoxFrequencySPNstartPosition,
        ComboBoxOutput1SPNdataLength, ComboBoxOutput1SPNstartPosition, ComboBoxOutput2SPNdataLength,
        ComboBoxOutput2SPNstartPosition, ComboBoxTerminator;
    /// <summary>
    /// Label128–135 form a pair for each of A1–A4. Even numbers read "Switch inactive" and odd ones
    /// read "Switch active".
    /// </summary>
    internal Label Label128, Label129, Label130, Label131, Label132, Label133, Label134, Label135;
    /// <summary>
    /// These and ComboBoxECOMselect are assigned before the reflection pass, so being non-null
    /// keeps them out of it.
    /// </summary>
    internal Label LabelInterfaceType, LabelConfigError;
    internal ComboBox ComboBoxECOMselect;
    internal Button ButtonCOMsSetup;
    internal GroupBox GroupBoxECOMdriver;
    internal LinkLabel LinkLabelECOMdriver;
    internal ListBox ListBoxCANrx;
    internal ToolTip ToolTip1;
    /// <summary>
    /// TimerECOMdetect (1000 ms) and TimerCANrx (50 ms) start running. TimerGP, TimerCOMsreSync (50
    /// ms) and TimerConfigValidate (250 ms) start stopped.
    /// </summary>
    internal Timer TimerGP, TimerECOMdetect, TimerCANrx, TimerConfigValidate;
    /// <summary>
    /// Array-typed fields are left alone by the reflection pass, because InitializeChannelControl
    /// acts only on single control types.
    /// </summary>
    internal TextBox[] TextBoxEE, TextBoxFMI;
    internal ComboBox[] ComboBoxFMI;
    internal Label[] LabelSwitchInactive, LabelSwitchActive;
    // the combo boxes of the configuration, on the channel pages
    private readonly List<ComboBox> ConfigComboBoxes = new List<ComboBox>();

    /// <summary>
    /// Timers and the top row are created first, so their fields are non-null and the field filter
    /// leaves them out. The pass takes every declared non-public property and every still-null
    /// field except backing fields (names starting "&lt;"). It sorts TextBox members by the number
    /// after "TextBox", so TextBox90 comes before TextBox1091, and puts everything else after them
    /// in reflection order. Each member then goes to InitializeChannelControl. The check-box
    /// handlers can only be attached after this pass has created the check boxes.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        SerialPort1 = new SerialPort(components);
        SerialPort1.DataReceived += SerialPort1_DataReceived;
        TimerGP = new Timer(components);
        TimerGP.Tick += TimerGP_Tick;
        TimerCOMsreSync = new Timer(components) { Interval = 50 };
        TimerCOMsreSync.Tick += TimerCOMsreSync_Tick;
        TimerECOMdetect = new Timer(components) { Interval = 1000, Enabled = true };
        TimerECOMdetect.Tick += TimerECOMdetect_Tick;
        TimerCANrx = new Timer(components) { Interval = 50, Enabled = true };
        TimerCANrx.Tick += TimerCANrx_Tick;
        TimerConfigValidate = new Timer(components) { Interval = 250 };
        TimerConfigValidate.Tick += TimerConfigValidate_Tick;
        ToolTip1 = new ToolTip(components);

        // interface, link and configuration state above the pages
        LabelInterfaceType = new Label { AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
        ComboBoxECOMselect = new ComboBox();
        ButtonCOMsSetup = new Button { Text = "COMs setup", AutoSize = true };
        ButtonCOMsSetup.Click += ButtonCOMsSetup_Click;
        LabelConfigError = new Label { AutoSize = true, ForeColor = System.Drawing.Color.Red, Margin = new Padding(3, 8, 3, 3) };
        LinkLabelECOMdriver = new LinkLabel { Text = "www.cancapture.com/ecom", AutoSize = true, Dock = DockStyle.Fill };
        LinkLabelECOMdriver.LinkClicked += LinkLabelECOMdriver_LinkClicked;
        GroupBoxECOMdriver = new GroupBox { Text = "ECOM driver not installed, download it from:", Size = new System.Drawing.Size(300, 45) };
        GroupBoxECOMdriver.Controls.Add(LinkLabelECOMdriver);
        var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        top.Controls.AddRange(new Control[] { LabelInterfaceType, ComboBoxECOMselect, ButtonCOMsSetup, GroupBoxECOMdriver, LabelConfigError });

        // a page a channel; the EE textboxes, combo boxes, check boxes and switch labels go to theirs
        var tabControl = new TabControl { Dock = DockStyle.Fill };
        foreach (string channel in new[] { "A1", "A2", "A3", "A4", "Frequency", "Outputs", "Battery", "General" })
        {
            tabControl.TabPages.Add(channel, channel);
            tabControl.TabPages[channel].Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true });
        }
        const BindingFlags members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        var channelControls = GetType().GetProperties(members)
            .Select(property => (property.Name, property.PropertyType, (Action<Control>)(value => property.SetValue(this, value))))
            .Concat(GetType().GetFields(members).Where(field => field.GetValue(this) == null && !field.Name.StartsWith("<"))
                .Select(field => (field.Name, field.FieldType, (Action<Control>)(value => field.SetValue(this, value)))));
        // the EE textboxes first, in element order
        foreach (var (name, type, setMember) in channelControls.OrderBy(member => member.Item2 == typeof(TextBox) ? int.Parse(member.Item1.Substring(7)) : int.MaxValue))
            InitializeChannelControl(tabControl, name, type, setMember);
        ListBoxCANrx = new ListBox { Dock = DockStyle.Fill, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9) };
        Diagnostics = new TabPage("Diagnostics");
        Diagnostics.Controls.Add(ListBoxCANrx);
        tabControl.TabPages.Add(Diagnostics);

        CheckBoxGlobalHoldOffA3WarnShut2.CheckedChanged += CheckBoxGlobalHoldOffA3WarnShut2_CheckedChanged;
        CheckBoxGlobalHoldOffA4WarnShut1.CheckedChanged += CheckBoxGlobalHoldOffA4WarnShut1_CheckedChanged;
        CheckBoxGlobalHoldOffA4WarnShut2.CheckedChanged += CheckBoxGlobalHoldOffA4WarnShut2_CheckedChanged;
        CheckBoxGlobalHoldOffFreqWarnShut1.CheckedChanged += CheckBoxGlobalHoldOffFreqWarnShut1_CheckedChanged;
        CheckBoxGlobalHoldOffFreqWarnShut2.CheckedChanged += CheckBoxGlobalHoldOffFreqWarnShut2_CheckedChanged;
        CheckBoxGlobalHoldOffBattWarnShut1.CheckedChanged += CheckBoxGlobalHoldOffBattWarnShut1_CheckedChanged;
        CheckBoxGlobalHoldOffBattWarnShut2.CheckedChanged += CheckBoxGlobalHoldOffBattWarnShut2_CheckedChanged;

        Controls.Add(tabControl);
        Controls.Add(top);
        ClientSize = new System.Drawing.Size(1000, 650);
        Text = "SenderCAN Plus config";
    }

    /// <summary>
    /// Creates the EE textbox, combo box, check box or switch label that member name holds and adds
    /// it, with a caption where it has none, to the page of its channel.
    /// </summary>
    private void InitializeChannelControl(TabControl tabControl, string name, Type type, Action<Control> setMember)
    {
        // Only plain names such as TextBox12, ComboBox3 or Label130 match. Names like
        // ComboBoxA1PGNpriority or any CheckBox get number 0.
        Match numbered = Regex.Match(name, @"^(TextBox|ComboBox|Label)(\d+)$");
        int number = numbered.Success ? int.Parse(numbered.Groups[2].Value) : 0;
        Control control;
        string caption = null;
        // Any other member type returns before setMember, so that member keeps its value. A
        // CheckBox caption drops the 8-character "CheckBox", e.g. "GlobalHoldOffA3WarnShut2".
        if (type == typeof(TextBox))
            control = new TextBox { Name = name, Width = 50 };
        else if (type == typeof(CheckBox))
            control = new CheckBox { Name = name, Text = name.Substring(8), AutoSize = true };
        else if (type == typeof(Label) && number > 0)
            control = new Label { Name = name, Text = number % 2 == 0 ? "Switch inactive" : "Switch active", AutoSize = true };
        else if (type == typeof(ComboBox))
        {
            // Numbered FMI combo boxes are drawn wider (330) than the named settings (150).
            control = new ComboBox { Name = name, DropDownStyle = ComboBoxStyle.DropDownList, Width = number > 0 ? 330 : 150 };
            // Collects every combo box made here. ComboBoxECOMselect is not among them, since it
            // never reaches this method.
            ConfigComboBoxes.Add((ComboBox)control);
            // For example, ComboBox1 and ComboBox3 give "Warn/shut 1 FMI", ComboBox4 gives
            // "Warn/shut 2 FMI", and ComboBoxA1tableLength gives "A1tableLength".
            caption = number > 0 ? "Warn/shut " + ((number - 1) % 2 + 1) + " FMI" : name.Substring(8);
        }
        else
            return;
        // The member is set before any caption wrapping, so it holds the combo box itself and not
        // the panel.
        setMember(control);

        // Numbered labels use (number − 128) / 2, so Label130 goes to A2. Numbered combo boxes use
        // (number − 1) / 2, so ComboBox9 goes to Frequency. Other names take the first key pair
        // with either string in the name, e.g. ComboBoxAverageCH3 goes to A3. Names matching no
        // pair, such as ComboBoxTerminator, stay on General.
        string channel = "General";
        // Example: TextBox5012 gives 5012 / 1000 − 3 = 2, which is "Frequency".
        if (numbered.Success && type == typeof(TextBox))
            channel = number <= 90 ? "A1" : number < 3000 ? "A2" : new[] { "A3", "A4", "Frequency", "Outputs", "Outputs", "Battery", "General" }[number / 1000 - 3];
        else if (numbered.Success)
            channel = new[] { "A1", "A2", "A3", "A4", "Frequency", "Battery" }[type == typeof(Label) ? (number - 128) / 2 : (number - 1) / 2];
        else
            foreach (string[] key in new[] { new[] { "A1", "CH1" }, new[] { "A2", "CH2" }, new[] { "A3", "CH3" }, new[] { "A4", "CH4" },
                new[] { "Frequency", "Freq" }, new[] { "Battery", "Batt" }, new[] { "Outputs", "Output" } })
                if (name.Contains(key[0]) || name.Contains(key[1]))
                {
                    // Breaking on the first hit means list order settles names that contain more
                    // than one key.
                    channel = key[0];
                    break;
                }
        // Only combo boxes get a caption; it is stacked above the control in its own panel.
        if (caption != null)
        {
            var captioned = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            captioned.Controls.Add(new Label { Text = caption, AutoSize = true });
            captioned.Controls.Add(control);
            control = captioned;
        }
        // Controls[0] is the scrolling FlowLayoutPanel added to each page in InitializeComponent,
        // so channel must be one of those page keys.
        tabControl.TabPages[channel].Controls[0].Controls.Add(control);
    }

    /// <summary>
    /// The text is read with Conversion.Val, which takes the leading numeric part and gives 0 for
    /// empty or non-numeric text. The value is rounded half-to-even, then converted with overflow
    /// checking. Checking ORs in 16, e.g. "5" becomes "21". Unchecking ANDs with 239, which clears
    /// bit 4 and every bit above bit 7, e.g. "21" becomes "5" and "300" becomes "44".
    /// </summary>
    private void CheckBoxGlobalHoldOffA3WarnShut2_CheckedChanged(object sender, EventArgs e)
    {
        if (CheckBoxGlobalHoldOffA3WarnShut2.Checked)
        {
            TextBox3015.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox3015.Text))) | 16L);
        }
        else
        {
            TextBox3015.Text = Conversions.ToString(checked((long)System.Math.Round(Conversion.Val(TextBox3015.Text))) & 239L);
        }
    }

    /// <summary>
    /// Same bit rule as the A3 handler, applied to TextBox4011.
    /// </summary>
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

    /// <summary>
    /// Same bit rule, applied to TextBox4015.
    /// </summary>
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

    /// <summary>
    /// Same bit rule, applied to TextBox5012.
    /// </summary>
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

    /// <summary>
    /// Same bit rule, applied to TextBox5016.
    /// </summary>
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

    /// <summary>
    /// Same bit rule, applied to TextBox8002.
    /// </summary>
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

    /// <summary>
    /// Same bit rule, applied to TextBox8006.
    /// </summary>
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

    /// <summary>
    /// Show is modeless, so this returns at once and the main form stays usable while FormCOMS is
    /// open.
    /// </summary>
    private void ButtonCOMsSetup_Click(object sender, EventArgs e)
    {
        Global_variables.AutoDetectMode = false;
        CAN_common.CloseCANcoms();
        WindowsApp1.My.MyProject.Forms.FormCOMS.Show();
    }

    /// <summary>
    /// The timer is not stopped here, so it keeps setting the flag every interval while enabled.
    /// Its Interval is not set in InitializeComponent, so it uses the Timer default of 100 ms.
    /// </summary>
    private void TimerGP_Tick(object sender, EventArgs e)
    {
        Global_variables.GPtimeout = true;
    }

    /// <summary>
    /// SerialPort raises DataReceived on a secondary thread, not the UI thread.
    /// </summary>
    private void SerialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        ProjectData.ClearProjectError();
        try
        {
            int CRC;
            int J;

            // A frame is RXpacketLength bytes. Bytes 1 to length − 2 are summed, and the low 8
            // bits must equal the last byte; byte 0 is not summed. Example with length 5: inner
            // bytes 100, 200 and 10 sum to 310, and 310 & 255 = 54, so the last byte must be 54.
            if (Global_variables.InterfaceType == "MurphyUK")
            {
                // The loop runs only while a whole frame is buffered, so a partial frame waits for
                // a later event.
                while (SerialPort1.BytesToRead > Global_variables.RXpacketLength - 1)
                {
                    SerialPort1.Read(Global_variables.RXpacket, 0, Global_variables.RXpacketLength);
                    // check checksum
                    CRC = 0;
                    int FSSB = Global_variables.RXpacketLength - 2;
                    for (J = 1; J <= FSSB; J++)
                        CRC = CRC + Global_variables.RXpacket[J];

                    CRC = CRC & 255;
                    if (CRC == Global_variables.RXpacket[Global_variables.RXpacketLength - 1])
                        MurphyUKCAN.ExtractRXcanDataMurphyUk();
                    else
                    {
                        // A mismatch is counted and CAN_common.ReSyncComs is called before the
                        // loop tests the buffer again.
                        Global_variables.CANrxCheckSumErrors = Global_variables.CANrxCheckSumErrors + 1;
                        CAN_common.ReSyncComs();
                    }
                }
            }
            else if (Global_variables.InterfaceType == "WaveShare")
            {
                // Frames here are a fixed 20 bytes. Bytes 2–18 are summed, and the low 8 bits must
                // equal byte 19. A frame that fails is dropped without counting or resync.
                while (SerialPort1.BytesToRead > 19)
                {
                    SerialPort1.Read(Global_variables.WsRXbuffer, 0, 20);
                    // check checksum
                    CRC = 0;
                    int FSSB = 18;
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
            // Any exception ends this event's processing. The VB error object is set and cleared
            // at once, so the error is neither reported nor rethrown.
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// One-shot: each time the timer is enabled it sets ReSyncTimeOut once, 50 ms later, and then
    /// stops itself.
    /// </summary>
    private void TimerCOMsreSync_Tick(object sender, EventArgs e)
    {
        Global_variables.ReSyncTimeOut = true;
        TimerCOMsreSync.Enabled = false;
    }
}
