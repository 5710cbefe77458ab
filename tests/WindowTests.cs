/*
 * Checks the main window without a transfer: the prompt at start, which port detection names, and
 * what the device buttons do with and without a found Classic and a matching file. It also checks
 * the Ctrl+Alt+C console toggle and the progress dialog on its own. Ports are made with Plug and
 * firmware files with Firmware, both in the test's own folders. Results are read from the status
 * label, the captured console output or a non-public field.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ClassicChargeControllerProgrammer.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// The PnP device ID that detection accepts as the Classic; UpdateTests also waits for
        /// Found, which names its port.
        /// </summary>
        public const string ClassicId = @"USB\VID_0403&PID_6001\DEADC0DE";
        public const string Reconnect = "Please (re)connect Classic to detect COM Port.";
        public const string Found = "Found Classic on COM3. Please select device.";

        [Fact]
        public void StartShowsTheDevicesAndAsksForTheClassic()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            {
                // With an empty ports folder, the window asks for the Classic.
                Assert.Equal(Reconnect, program.Status);
                // Captions are sorted here so the buttons' layout order does not matter; exactly
                // these five devices are offered.
                Assert.Equal(new[] { "Classic 150V", "Classic 200V", "Classic 250V", "Classic 250V KS", "MNGP Remote" },
                    program.OnUi(() => program.Form.Controls.OfType<Button>().Select(button => button.Text).OrderBy(text => text).ToArray()));
            }
        }

        // COM4, listed after the Classic's port, must not be named.
        [Fact]
        public void DetectionNamesThePortWhosePnpIdMatches()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            {
                // COM4 appears first with another PnP id, so naming the first port seen would fail
                // this test.
                program.Plug("COM4", @"ACPI\PNP0501\1");
                program.Plug("COM3", ClassicId);
                program.WaitForStatus(Found);
            }
        }

        [Fact]
        public void DeviceButtonBeforeAClassicWasFoundAsksToReconnect()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            {
                program.Firmware("Classic150.hex", ProgramUnderTest.Frames(1));
                // A matching file alone changes nothing while no Classic has been found.
                program.Press("Classic_150V_Button");
                Assert.Equal(Reconnect, program.Status);
            }
        }

        [Fact]
        public void DeviceButtonWithTheClassicFoundLoadsTheFileOrDoesNothingWithoutOne()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            {
                program.Plug("COM3", ClassicId);
                program.WaitForStatus(Found);
                program.Firmware("Classic200.hex", ProgramUnderTest.Frames(1));
                // No MNGP file exists, so this press leaves the status unchanged, while the
                // Classic 200V press finds Classic200.hex and moves on to the power-cycle prompt.
                program.Press("MNGP_button");
                Assert.Equal(Found, program.Status);
                program.Press("Classic_200V_Button");
                Assert.Equal("Turn off Classic.", program.Status);
            }
        }

        [Fact]
        public void DeviceButtonsTakeTheNewestMatchingFile()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            {
                byte[] image = ProgramUnderTest.Frames(1);
                // Ages are minutes before now: of the two 150V files the 5-minute one is newer,
                // while the 250V button must skip Classic250_KS.hex even though it is the newest,
                // since only the KS button takes it.
                program.Firmware("Classic150_old.hex", image, 10);
                program.Firmware("Classic150_new.hex", image, 5);
                program.Firmware("Classic250_plain.hex", image, 5);
                program.Firmware("Classic250_KS.hex", image, 0);
                string selected = "";
                foreach (var press in new[] { new[] { "Classic_150V_Button", "Classic150_new.hex" },
                    new[] { "Classic_250V_Button", "Classic250_plain.hex" }, new[] { "Classic_250VKS_Button", "Classic250_KS.hex" } })
                {
                    program.Press(press[0]);
                    // Taking the last matching line of console output reads the choice made by the
                    // press just done.
                    selected = program.Output.Split('\n').Last(line => line.StartsWith("Selected file: ")).Trim();
                    Assert.Equal("Selected file: " + press[1], selected);
                }
            }
        }

        [Fact]
        public void CtrlAltCShowsThenHidesTheConsole()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            {
                // ProcessCmdKey and consoleVisible are non-public, so they are reached by
                // reflection and called on the UI thread with an empty Message.
                MethodInfo processCmdKey = typeof(ClassicProgrammerForm).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
                FieldInfo consoleVisible = typeof(ClassicProgrammerForm).GetField("consoleVisible", BindingFlags.NonPublic | BindingFlags.Instance);
                // The first Ctrl+Alt+C must show the console and the second must hide it, so the
                // console has to start hidden.
                foreach (bool visible in new[] { true, false })
                {
                    program.OnUi(() => processCmdKey.Invoke(program.Form, new object[] { new Message(), Keys.C | Keys.Control | Keys.Alt }));
                    Assert.Equal(visible, (bool)consoleVisible.GetValue(program.Form));
                }
            }
        }

        [Fact]
        public void ProgressDialogShowsPercentThenCompletionAndClosesOnlyAtCompletion()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            {
                // The dialog is made and shown on the UI thread, outside any update.
                updateBarForm dialog = program.OnUi(() => { updateBarForm form = new updateBarForm(); form.Show(); return form; });
                // Each step sets the progress, checks the label, clicks the button and checks
                // visibility: 50 shows 50% and stays open, while 104 shows completion and the
                // click closes it.
                foreach (var step in new[] { new object[] { 50, "50%", true }, new object[] { 104, "Update Completed!", false } })
                {
                    program.OnUi(() => dialog.progressBarUpdate = (int)step[0]);
                    Assert.Equal(step[1], program.OnUi(() => dialog.Controls["progressLabel"].Text));
                    program.OnUi(() => { ((Button)dialog.Controls["button1"]).PerformClick(); return 0; });
                    Assert.Equal(step[2], program.OnUi(() => dialog.Visible));
                }
            }
        }
    }
}
