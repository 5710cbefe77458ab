using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ClassicChargeControllerProgrammer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClassicChargeControllerProgrammer.Tests
{
    // The main window run by Application.Run as Program.Main runs it, with its own working folder
    // (Work) and ports folder (Ports), and the program's console output in Output. Every window
    // runs on one UI thread, as in the program: Mono posts a worker's reports to the first one.
    // Folders are left in place: a port that vanished would reach a watcher the window left armed.
    sealed class ProgramUnderTest : IDisposable
    {
        private static readonly BlockingCollection<Action> windows = new BlockingCollection<Action>();
        private static readonly Thread ui = StartUi();

        public readonly string Work, Ports, ImageFile;
        public ClassicProgrammerForm Form;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private readonly ManualResetEvent closed = new ManualResetEvent(false);

        public ProgramUnderTest()
        {
            string run = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runs", Guid.NewGuid().ToString("N"));
            Work = Directory.CreateDirectory(Path.Combine(run, "work")).FullName;
            Ports = Directory.CreateDirectory(Path.Combine(run, "ports")).FullName;
            ImageFile = Path.Combine(run, "image.bin");
            Environment.SetEnvironmentVariable("SERIAL_PORTS_DIR", Ports);
            Directory.SetCurrentDirectory(Work);
            Console.SetOut(TextWriter.Synchronized(output));

            ManualResetEvent shown = new ManualResetEvent(false);
            windows.Add(() =>
            {
                Form = new ClassicProgrammerForm();
                Form.Shown += (sender, e) => shown.Set();
                Application.Run(Form);
                closed.Set();
            });
            Assert.True(shown.WaitOne(30000), "the main window did not open");
        }

        private static Thread StartUi()
        {
            Thread thread = new Thread(() => { foreach (Action window in windows.GetConsumingEnumerable()) window(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public T OnUi<T>(Func<T> call)
        {
            return (T)Form.Invoke(call);
        }

        public string Status
        {
            get { return OnUi(() => Form.Controls["updateStatusLabel"].Text); }
        }

        public void Press(string button)
        {
            OnUi(() => { ((Button)Form.Controls[button]).PerformClick(); return 0; });
        }

        // Frames of two big-endian length bytes and that many bytes, the last one long.
        public static byte[] Frames(int frames)
        {
            return Enumerable.Range(0, frames).SelectMany(frame =>
            {
                int length = frame == frames - 1 ? 300 : 40;
                return new[] { (byte)(length >> 8), (byte)length }.Concat(Enumerable.Range(frame, length).Select(b => (byte)b));
            }).ToArray();
        }

        public void Firmware(string name, byte[] image, int ageMinutes = 0)
        {
            string path = Path.Combine(Work, name);
            File.WriteAllText(path, BitConverter.ToString(image).Replace("-", ""));
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-ageMinutes));
        }

        // A port folder made by hand, as a port appears: whole, under its name.
        public void Plug(string port, string pnpId)
        {
            string hidden = Path.Combine(Ports, "." + port);
            Directory.CreateDirectory(hidden);
            File.WriteAllText(Path.Combine(hidden, "pnp_id"), pnpId);
            Directory.Move(hidden, Path.Combine(Ports, port));
        }

        public static void WaitUntil(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < 20)
                Thread.Sleep(100);
        }

        public void WaitForStatus(string status)
        {
            WaitUntil(() => Status == status);
            Assert.Equal(status, Status);
        }

        // The progress dialog closes first: the handler that opened it then reports once more
        // to the main window, which must still be there.
        public void Dispose()
        {
            OnUi(() =>
            {
                foreach (Form form in Application.OpenForms.OfType<updateBarForm>().ToList())
                    form.Close();
                return 0;
            });
            Thread.Sleep(1000);
            OnUi(() => { Form.Close(); return 0; });
            closed.WaitOne(10000);
            Console.SetOut(console);
        }
    }

    // The device stand-in (stubs/device.c), driven by its typed commands.
    sealed class Device : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public Device(ProgramUnderTest program, string port, string options = "")
        {
            process = new Process();
            process.StartInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "classic-device"),
                port + " -o " + program.ImageFile + " " + options)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            process.StartInfo.EnvironmentVariables["SERIAL_PORTS_DIR"] = program.Ports;
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public int Count(string line)
        {
            return Output.Split('\n').Count(l => l.StartsWith(line));
        }

        // Types on or off and waits until the device has done it.
        public void Type(string command)
        {
            int done = Count(command);
            process.StandardInput.WriteLine(command);
            ProgramUnderTest.WaitUntil(() => Count(command) > done);
        }

        public void Dispose()
        {
            process.StandardInput.WriteLine("quit");
            process.WaitForExit(5000);
        }
    }
}
