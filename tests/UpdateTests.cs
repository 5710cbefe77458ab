using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ClassicChargeControllerProgrammer.Tests
{
    // Whole updates, with the device stand-in as the Classic or MNGP on COM3.
    public class UpdateTests
    {
        // Plugs the device in, chooses the device and power-cycles it, which starts the update.
        static void StartUpdate(ProgramUnderTest program, Device device, string button, string file, byte[] image)
        {
            program.Firmware(file, image);
            device.Type("on");
            program.WaitForStatus(WindowTests.Found);
            program.Press(button);
            Assert.Equal("Turn off Classic.", program.Status);
            device.Type("off");
            program.WaitForStatus("Turn on Classic to start Update");
            device.Type("on");
        }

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
                ProgramUnderTest.WaitUntil(() => Dialog(program) != null
                    && program.OnUi(() => Dialog(program).Controls["progressLabel"].Text) == "Update Completed!");
                Form dialog = Dialog(program);
                Assert.Equal("Update Completed!", program.OnUi(() => dialog.Controls["progressLabel"].Text));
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
                byte[] image = ProgramUnderTest.Frames(3);
                StartUpdate(program, device, "MNGP_button", "MNGP.hex", image);
                program.WaitForStatus("Select Device to Start Update");
                Assert.Equal(2, device.Count("unlock: uPlDRemfLAsH"));
                Assert.Equal(image, File.ReadAllBytes(program.ImageFile));
            }
        }

        [Fact]
        public void RefusedFramesAreSentAgain()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            using (Device device = new Device(program, "COM3", "-r 3"))
            {
                byte[] image = ProgramUnderTest.Frames(3);
                StartUpdate(program, device, "Classic_150V_Button", "Classic150.hex", image);
                program.WaitForStatus("Select Device to Start Update");
                Assert.Equal(3, device.Count("frame: 42 bytes, answer 0x88"));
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
                program.WaitForStatus("Select Device to Start Update");
                Assert.Equal(15, device.Count("frame: "));
                Assert.False(File.Exists(program.ImageFile));
                Assert.Contains("Update Failed. Please try again.", program.Output);
            }
        }

        [Fact]
        public void DeviceSwitchedOffDuringTheUpdateFailsIt()
        {
            using (ProgramUnderTest program = new ProgramUnderTest())
            using (Device device = new Device(program, "COM3"))
            {
                byte[] image = ProgramUnderTest.Frames(500);
                StartUpdate(program, device, "Classic_150V_Button", "Classic150.hex", image);
                ProgramUnderTest.WaitUntil(() => device.Count("frame: ") >= 5);
                device.Type("off");
                program.WaitForStatus("Select Device to Start Update");
                Assert.Contains("Update Failed. Please try again.", program.Output);
                Assert.True(new FileInfo(program.ImageFile).Length < image.Length);
            }
        }
    }
}
