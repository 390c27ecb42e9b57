using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using WindowsApp1.My;
using Xunit;

namespace WindowsApp1.Tests {
   public class FormMainTests : WindowTest {
      [Fact]
      public void StartBuildsTheEEmapTableAndPutsTheDefaultConfigurationIn() {
         Start("Interface Type", "ECOM");
         Assert.Equal(328, Form.TextBoxEE.Distinct().Count());
         Assert.Equal(Form.TextBox1138, Form.TextBoxEE[137]);
         Assert.All(Form.TextBoxEE, textbox => Assert.Equal("0", textbox.Text));
         Assert.Equal(0, Form.ComboBoxBatterySPNstartPosition.SelectedIndex);
         Assert.Equal(32, Form.ComboBox12.Items.Count);
         Assert.Equal("Element 163: A3 warning/shutdown 2 flags (16 = global hold-off)", Form.ToolTip1.GetToolTip(Form.TextBox3015));
         Assert.Equal("Element 0", Form.ToolTip1.GetToolTip(Form.TextBox1));
         Assert.Equal("Cruise Control/Vehicle Speed", J1939_definitions.PGNname(65265));
         Assert.Equal("ECOM Interface:", Form.LabelInterfaceType.Text);
         Assert.True(Form.GroupBoxECOMdriver.Visible);
      }

      [Fact]
      public void EditingAnEEtextboxUpdatesItsElement() {
         Start("Interface Type", "ECOM");
         Form.TextBox3015.Text = "19";
         Assert.Equal(19, Global_variables.EEmap[163]);
         Form.TextBox3015.Text = "";
         Assert.Equal(0, Global_variables.EEmap[163]);
      }

      [Fact]
      public void EachFMIcomboBoxAndItsHiddenTextboxFollowEachOther() {
         Start("Interface Type", "ECOM");
         Form.ComboBox5.SelectedIndex = 7;
         Assert.Equal("7", Form.TextBox3013.Text);
         Assert.Equal(7, Global_variables.EEmap[161]);
         Form.TextBox8008.Text = "31";
         Assert.Equal(31, Form.ComboBox12.SelectedIndex);
         Assert.False(Form.TextBox8008.Visible);
      }

      [Fact]
      public void HoldOffCheckBoxesSetAndClearBit16AndKeepTheOtherBits() {
         Start("Interface Type", "ECOM");
         var pairs = new (CheckBox, TextBox)[] {
            (Form.CheckBoxGlobalHoldOffA3WarnShut2, Form.TextBox3015), (Form.CheckBoxGlobalHoldOffA4WarnShut1, Form.TextBox4011),
            (Form.CheckBoxGlobalHoldOffA4WarnShut2, Form.TextBox4015), (Form.CheckBoxGlobalHoldOffFreqWarnShut1, Form.TextBox5012),
            (Form.CheckBoxGlobalHoldOffFreqWarnShut2, Form.TextBox5016), (Form.CheckBoxGlobalHoldOffBattWarnShut1, Form.TextBox8002),
            (Form.CheckBoxGlobalHoldOffBattWarnShut2, Form.TextBox8006) };
         foreach (var (checkBox, textBox) in pairs) {
            textBox.Text = "3";
            checkBox.Checked = true;
            Assert.Equal("19", textBox.Text);
            checkBox.Checked = false;
            Assert.Equal("3", textBox.Text);
         }
      }

      [Fact]
      public void ConfigValidationShowsTheFirstSPNthatRunsPastTheDataBits() {
         Start("Interface Type", "ECOM");
         Form.ComboBoxA1SPNstartPosition.SelectedItem = 60;
         Form.ComboBoxA1SPNdataLength.SelectedItem = 8;
         Form.ComboBoxBatterySPNstartPosition.SelectedItem = 64;
         Form.ComboBoxBatterySPNdataLength.SelectedItem = 2;
         WaitFor(() => Form.LabelConfigError.Text == Global_variables.ConfigErrorString[0]);
         Form.ComboBoxA1SPNstartPosition.SelectedItem = 57;
         WaitFor(() => Form.LabelConfigError.Text == Global_variables.ConfigErrorString[7]);
         Form.ComboBoxBatterySPNstartPosition.SelectedItem = 63;
         WaitFor(() => Form.LabelConfigError.Text == "");
      }

      [Fact]
      public void COMsSetupSavesTheSettingsAndSwitchesTheInterface() {
         Start("Interface Type", "ECOM");
         Form.ButtonCOMsSetup.PerformClick();
         FormCOMS setup = MyProject.Forms.FormCOMS;
         setup.ComboBoxInterfaceType.SelectedItem = "WaveShare";
         setup.ComboBoxCOMportWaveShare.Text = "/dev/ttyUSB7";
         setup.ComboBoxCANbaudRate.SelectedItem = "500K";
         setup.ButtonOK.PerformClick();
         Assert.True(setup.IsDisposed);
         Assert.Equal("WaveShare", Global_variables.InterfaceType);
         Assert.Equal("WaveShare Interface on: /dev/ttyUSB7", Form.LabelInterfaceType.Text);

         setup = MyProject.Forms.FormCOMS;
         setup.Show();
         Assert.Equal("500K", setup.ComboBoxCANbaudRate.Text);
         setup.ComboBoxInterfaceType.SelectedItem = "MurphyUK";
         setup.ButtonCancel.PerformClick();
         Assert.Equal("WaveShare", Interaction.GetSetting("SenderCAN Plus config", "Settings", "Interface Type"));
      }
   }
}
