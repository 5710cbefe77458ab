/*
 * Runs whole firmware updates through the main window while a separate device process acts as the
 * Classic or MNGP on COM3. Each test builds a new window and device, then goes through plugging
 * in, choosing the device and power-cycling in StartUpdate. It then waits for either the idle
 * status that follows success or the Failed status. Results are read from the window's status
 * text, the lines the device prints and the image file the device writes.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ClassicChargeControllerProgrammer.Tests
{
    // Whole updates, with the device stand-in as the Classic or MNGP on COM3.
    public class UpdateTests
    {
        /// <summary>
        /// The status text the window shows after any failed update; the failure tests wait for it.
        /// </summary>
        const string Failed = "Update Failed. Please try again.";

        // Plugs the device in, chooses the device and power-cycles it, which starts the update.
        static void StartUpdate(ProgramUnderTest program, Device device, string button, string file, byte[] image)
        {
            // The file holds the image as hex text, so a byte array cut short before this call
            // gives a shorter hex file.
            program.Firmware(file, image);
            device.Type("on");
            // Typing on makes the device's port appear; until the window reports it on COM3, a
            // device button only asks to reconnect.
            program.WaitForStatus(WindowTests.Found);
            program.Press(button);
            // Press runs the click on the UI thread and returns after it, so the status the click
            // sets can be read at once without waiting.
            Assert.Equal("Turn off Classic.", program.Status);
            device.Type("off");
            program.WaitForStatus("Turn on Classic to start Update");
            device.Type("on");
        }

        /// <summary>
        /// Returns the progress dialog that is showing, or null while none is; OpenForms is read on
        /// the UI thread.
        /// </summary>
        static Form Dialog(ProgramUnderTest program)
        {
            return program.OnUi(() => Application.OpenForms.OfType<updateBarForm>().FirstOrDefault(form => form.Visible));
        }

        [Fact]
        public void ClassicUpdateFlashesTheImage()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            using (Device device = new Device(program, "COM3"))
            {
                byte[] image = ProgramUnderTest.Frames(5);
                StartUpdate(program, device, "Classic_150V_Button", "Classic150.hex", image);
                // WaitUntil gives up silently after 20 seconds, so if the completion text never
                // appears, the asserts below are what fail.
                ProgramUnderTest.WaitUntil(() => Dialog(program) != null
                    && program.OnUi(() => Dialog(program).Controls["progressLabel"].Text) == "Update Completed!");
                Form dialog = Dialog(program);
                Assert.Equal("Update Completed!", program.OnUi(() => dialog.Controls["progressLabel"].Text));
                // Clicking the button after completion must hide the dialog and put the window
                // back to its idle status.
                program.OnUi(() => { ((Button)dialog.Controls["button1"]).PerformClick(); return 0; });
                Assert.False(program.OnUi(() => dialog.Visible));
                program.WaitForStatus("Select Device to Start Update");
                Assert.Equal(image, File.ReadAllBytes(program.ImageFile));
                Assert.Equal(1, device.Count("unlock: uPlDcLSaLLfl"));
            }
        }

        [Fact]
        public void MngpUpdateSendsTheUnlockStringTwice()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            using (Device device = new Device(program, "COM3"))
            {
                // Frames(3) gives frames of 42, 42 and 302 bytes, 386 bytes in all, and the device
                // must write them back byte for byte.
                byte[] image = ProgramUnderTest.Frames(3);
                StartUpdate(program, device, "MNGP_button", "MNGP.hex", image);
                program.WaitForStatus("Select Device to Start Update");
                Assert.Equal(2, device.Count("unlock: uPlDRemfLAsH"));
                Assert.Equal(image, File.ReadAllBytes(program.ImageFile));
            }
        }

        // Another port going away is not the Classic being switched off.
        [Fact]
        public void OnlyTheClassicGoingAwayStartsTheUpdate()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            using (Device device = new Device(program, "COM3"))
            {
                // COM4 carries a PnP id other than the Classic's, so deleting it while the window
                // waits for the Classic to go away must leave the prompt unchanged.
                program.Plug("COM4", @"ACPI\PNP0501\1");
                program.Firmware("Classic150.hex", ProgramUnderTest.Frames(2));
                device.Type("on");
                program.WaitForStatus(WindowTests.Found);
                program.Press("Classic_150V_Button");
                Directory.Delete(Path.Combine(program.Ports, "COM4"), true);
                // Three seconds gives the window time to notice COM4 is gone before the status is
                // checked.
                Thread.Sleep(3000);
                Assert.Equal("Turn off Classic.", program.Status);
                device.Type("off");
                program.WaitForStatus("Turn on Classic to start Update");
                device.Type("on");
                program.WaitForStatus("Select Device to Start Update");
            }
        }

        [Fact]
        public void RefusedOrUnansweredFramesAreSentAgain()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            using (Device device = new Device(program, "COM3", "-r 3 -s 1"))
            {
                byte[] image = ProgramUnderTest.Frames(3);
                StartUpdate(program, device, "Classic_150V_Button", "Classic150.hex", image);
                program.WaitForStatus("Select Device to Start Update");
                Assert.Equal(3, device.Count("frame: 42 bytes, answer 0x88"));
                Assert.Equal(1, device.Count("frame: 42 bytes, no answer"));
                Assert.Equal(image, File.ReadAllBytes(program.ImageFile));
                Assert.DoesNotContain("Update Failed", program.Output);
            }
        }

        // 15 refusals in a row end the update: no later frame is sent.
        [Fact]
        public void FifteenRefusalsEndTheUpdate()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            using (Device device = new Device(program, "COM3", "-r 15"))
            {
                StartUpdate(program, device, "Classic_150V_Button", "Classic150.hex", ProgramUnderTest.Frames(3));
                program.WaitForStatus(Failed);
                // Fifteen frame lines in all means nothing was sent after the fifteenth refusal,
                // and with no frame accepted no image file exists.
                Assert.Equal(15, device.Count("frame: "));
                Assert.False(File.Exists(program.ImageFile));
            }
        }

        // A file whose last frame is cut short fails the update.
        [Fact]
        public void ImageCutShortFailsTheUpdate()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            using (Device device = new Device(program, "COM3"))
            {
                byte[] image = ProgramUnderTest.Frames(2);
                // Frames(2) is 42 plus 302 bytes; dropping the last 10 bytes leaves a second frame
                // whose header still says 300 but that carries only 290, so only the first frame
                // reaches the device.
                StartUpdate(program, device, "Classic_150V_Button", "Classic150.hex", image.Take(image.Length - 10).ToArray());
                program.WaitForStatus(Failed);
                Assert.Equal(1, device.Count("frame: "));
            }
        }

        // The MNGP going away between its two unlock strings ends the update before any frame.
        [Fact]
        public void UnlockStringThatCannotBeWrittenFailsTheUpdate()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            using (Device device = new Device(program, "COM3"))
            {
                StartUpdate(program, device, "MNGP_button", "MNGP.hex", ProgramUnderTest.Frames(3));
                // Waits for the first of the MNGP's two unlock strings, then removes the port
                // before the second one is sent.
                ProgramUnderTest.WaitUntil(() => device.Count("unlock: ") == 1);
                device.Type("off");
                program.WaitForStatus(Failed);
                // The absence of a frame failure message shows the update ended during unlocking,
                // before any frame.
                Assert.DoesNotContain("Frame Failure!", program.Output);
            }
        }

        [Fact]
        public void DeviceSwitchedOffDuringTheUpdateFailsIt()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            using (Device device = new Device(program, "COM3"))
            {
                // 500 frames are 499 of 42 bytes plus one of 302, 21260 bytes, which is long
                // enough to switch the device off after five frames.
                byte[] image = ProgramUnderTest.Frames(500);
                StartUpdate(program, device, "Classic_150V_Button", "Classic150.hex", image);
                ProgramUnderTest.WaitUntil(() => device.Count("frame: ") >= 5);
                device.Type("off");
                program.WaitForStatus(Failed);
                // The device wrote only the frames it got before going off, so its file stays
                // shorter than the image.
                Assert.True(new FileInfo(program.ImageFile).Length < image.Length);
            }
        }
    }
}
