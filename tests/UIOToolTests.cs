/*
 * The UIO test tool (004) under Xvfb: its window, the printer and path boxes, the model buttons,
 * HTTPS, and the GET and SET buttons against the sample printer. The message boxes the buttons
 * open are closed by the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UIOTest;
using Xunit;

namespace Backend.Tests.UIOTool
{
    /// <summary>
    /// Every test opens the tool's window over a fresh TestEnv, so it reads the copied sample
    /// printer and repository, and drives the window only by setting controls and clicking buttons
    /// in code.
    /// </summary>
    public class UIOToolTests
    {
        /// <summary>
        /// The tool's log, c:\Temp\UIOLog.txt, which lands below the working folder under this name.
        /// </summary>
        static readonly string Log = Path.GetFullPath(@"c:\Temp\UIOLog.txt");

        /// <summary>
        /// Searches nested containers too; Single fails the test if the name matches no control or
        /// more than one.
        /// </summary>
        static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Clicks the button and returns the text of the message box it opens, closing it.
        /// </summary>
        static string ClickAndCloseMessage(Button button)
        {
            // Stays null when the click opens no message box before it returns.
            string message = null;
            // A Windows Forms timer ticks on the UI thread and keeps ticking inside the modal loop
            // of the message box, which is how the box is reached while PerformClick is still
            // blocked in it.
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                // Any open form whose type name contains MessageBox counts; until one appears, the
                // tick does nothing and waits 200 ms for the next one.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                if (box == null)
                    return;
                // The box does not expose its text, so every private string field is read and the
                // values are joined with a bar; callers find their text with Contains.
                message = string.Join("|", box.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box)));
                // Stopping first keeps a later tick from reading the box again while it closes;
                // closing it ends the modal loop and lets PerformClick return.
                timer.Stop();
                box.Close();
            };
            timer.Start();
            button.PerformClick();
            // Stops the timer when no box opened, so it cannot tick into a later test's window.
            timer.Stop();
            return message;
        }

        /// <summary>
        /// Opens the window as a new start of the tool would: its static printer map starts empty.
        /// </summary>
        static Form1 Open()
        {
            ((System.Collections.IDictionary)typeof(Form1).GetField("USBPrinterPortList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
            var form = new Form1();
            form.Show();
            // Processes the messages that Show queued, so the controls hold their loaded state
            // before a test reads them.
            Application.DoEvents();
            return form;
        }

        static void ChoosePrinter(Form1 form)
        {
            // Picks the first listed printer, which with the sample repository is the one on
            // USB001.
            Control<ComboBox>(form, "USB_Deviced_List_comboBox").SelectedIndex = 0;
        }

        [Fact]
        public void WindowListsUsbPrintersAndCommonPaths()
        {
            using (var env = new TestEnv())
            {
                // Of these three, only the busy USB001 printer is listed below: the tool keeps
                // that printer despite status 4, and leaves out the idle USB002 printer and the
                // FILE: port.
                env.WriteRepository(
                    TestEnv.Instance("Win32_Printer", "Name", "String", "Sample Printer M402dn", "DriverName", "String", "D", "PortName", "String", "USB001", "PrinterStatus", "UInt16", "4"),
                    TestEnv.Instance("Win32_Printer", "Name", "String", "Universal Printing PCL 6", "DriverName", "String", "D", "PortName", "String", "USB002", "PrinterStatus", "UInt16", "3"),
                    TestEnv.Instance("Win32_Printer", "Name", "String", "File", "DriverName", "String", "D", "PortName", "String", "FILE:", "PrinterStatus", "UInt16", "3"));
                using (Form1 form = Open())
                {
                    Assert.Equal("UIO Test Tool", form.Text);
                    Assert.Equal(new object[] { "Sample Printer M402dn" }, Control<ComboBox>(form, "USB_Deviced_List_comboBox").Items.Cast<object>());
                    var paths = Control<ComboBox>(form, "LEDM_Tree_comboBox").Items.Cast<string>().ToList();
                    // These 16 common paths are listed before any model is chosen; the model
                    // counts below are added to this same 16.
                    Assert.Equal(16, paths.Count);
                    Assert.Contains("/DevMgmt/DiscoveryTree.xml", paths);
                    Assert.Contains("/IoMgmt/Adapters", paths);
                }
            }
        }

        [Fact]
        public void ChoosingPrinterModelAndHttpsUpdatesTheControls()
        {
            using (new TestEnv())
            using (Form1 form = Open())
            {
                ChoosePrinter(form);
                Assert.Equal("USB001", Control<TextBox>(form, "usbid_textBox").Text);
                var paths = Control<ComboBox>(form, "LEDM_Tree_comboBox");
                paths.SelectedItem = "/DevMgmt/DiscoveryTree.xml";
                Assert.True(Control<Button>(form, "Get_button").Enabled);
                // Set stays off for the discovery tree and turns on for MediaDyn.xml, so the
                // button follows the chosen path.
                Assert.False(Control<Button>(form, "Set_button").Enabled);
                paths.SelectedItem = "/DevMgmt/MediaDyn.xml";
                Assert.True(Control<Button>(form, "Set_button").Enabled);

                Control<RadioButton>(form, "LonepineButton").Checked = true;
                Assert.Equal(6 + 16, paths.Items.Count);
                Assert.Contains("/DevMgmt/FaxConfigDyn.xml", paths.Items.Cast<string>());
                // Another model's paths take the place of the first's.
                Control<RadioButton>(form, "CheetahButton").Checked = true;
                Assert.Equal(11 + 16, paths.Items.Count);
                Assert.Contains("/DevMgmt/CallerIdList.xml", paths.Items.Cast<string>());
                Assert.DoesNotContain("/DevMgmt/CopyConfigDyn.xml", paths.Items.Cast<string>());

                Assert.False(Control<TextBox>(form, "Password_textBox").Visible);
                Control<CheckBox>(form, "HTTPS_checkBox").Checked = true;
                Assert.True(Control<TextBox>(form, "Password_textBox").Visible);
                Control<CheckBox>(form, "HTTPS_checkBox").Checked = false;
                Assert.False(Control<TextBox>(form, "Password_textBox").Visible);
            }
        }

        [Fact]
        public void GetOnAllTreesLogsOneLinePerPath()
        {
            using (new TestEnv())
            using (Form1 form = Open())
            {
                // Deleting the log first means the count below holds only this click's lines.
                File.Delete(Log);
                ChoosePrinter(form);
                // With no path chosen, Get requests all 16 common paths and logs one line for
                // each, whatever the status.
                Assert.Contains("Get Completed", ClickAndCloseMessage(Control<Button>(form, "Get_button")));
                string[] lines = File.ReadAllLines(Log).Where(l => l.Contains("The tree is:")).ToArray();
                Assert.Equal(16, lines.Length);
                Assert.Contains(lines, l => l.Contains("The tree is:/DevMgmt/ProductConfigDyn.xml  And The Response Status Code is :200"));
                // A 404 is logged the same way as a 200, so failing paths still count toward the
                // 16.
                Assert.Contains(lines, l => l.Contains("The tree is:/DevMgmt/MediaDyn.xml  And The Response Status Code is :404"));
            }
        }

        [Fact]
        public void GetOnSelectedTreeLogsTheTypedPathWithTheGivenPassword()
        {
            using (var env = new TestEnv())
            using (Form1 form = Open())
            {
                File.Delete(Log);
                ChoosePrinter(form);
                // Setting Text types a path instead of selecting an item; the logged path shows
                // that the typed text is what gets requested.
                Control<ComboBox>(form, "LEDM_Tree_comboBox").Text = "/DevMgmt/IOConfigDyn.xml";
                Assert.Contains("Get Completed", ClickAndCloseMessage(Control<Button>(form, "Get_On_A_Selected_Tree_button")));

                // A .password file in the copied printer's folder makes the printer require that
                // password, so the wrong one typed below draws the 401.
                File.WriteAllText(Path.Combine(env.Printer, ".password"), "secret");
                Control<CheckBox>(form, "HTTPS_checkBox").Checked = true;
                Control<TextBox>(form, "Password_textBox").Text = "wrong";
                ClickAndCloseMessage(Control<Button>(form, "Get_On_A_Selected_Tree_button"));
                Control<CheckBox>(form, "HTTPS_checkBox").Checked = false;

                string[] lines = File.ReadAllLines(Log).Where(l => l.Contains("The tree is:")).ToArray();
                // One line per click, in click order: the plain request first, then the one with
                // the wrong password.
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("The tree is:/DevMgmt/IOConfigDyn.xml  And The Response Status Code is :200", lines[0]);
                Assert.EndsWith("The tree is:/DevMgmt/IOConfigDyn.xml  And The Response Status Code is :401", lines[1]);
            }
        }

        [Fact]
        public void SetPutsThePayloadToTheChosenPath()
        {
            using (var env = new TestEnv())
            using (Form1 form = Open())
            {
                ChoosePrinter(form);
                Control<ComboBox>(form, "LEDM_Tree_comboBox").SelectedItem = "/DevMgmt/MediaDyn.xml";
                Control<RichTextBox>(form, "PutPauload_TextBox").Text = "<Media>letter</Media>";
                Assert.Contains("Successfully Set", ClickAndCloseMessage(Control<Button>(form, "Set_button")));
                // The printer copy stores the request body as sent, so the file matches the typed
                // payload character for character.
                Assert.Equal("<Media>letter</Media>", File.ReadAllText(Path.Combine(env.Printer, "DevMgmt", "MediaDyn.xml")));
            }
        }
    }
}
