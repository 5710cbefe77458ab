/*
 * Uploads a firmware image to a serially attached device chosen with one of five buttons. A WMI
 * arrival watcher looks for a serial port whose PnP ID contains a fixed marker and stores its COM
 * name in the shared SerialThreadUpgrade array. A button click then loads the newest matching hex
 * file and a device string into the same array and starts a removal watcher. When the marked
 * device is unplugged, a BackgroundWorker runs updateFirmware, which waits for the port, sends the
 * string, then streams length-prefixed frames with acknowledgement and retry. Progress returns
 * through ProgressChanged to a modal updateBarForm, and one label shows the status.
 */
using System;
using System.Management;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;

namespace ClassicChargeControllerProgrammer
{
    public class ClassicProgrammerForm : Form
    {
        // Delegates to handle threaded calls of updateing form controls
        private delegate void updateDel();
        private delegate void updateClassicStatusLabel();
        private delegate void updateProgressBar();

        // Variables to be accessed in the event functions
        private ManagementEventWatcher create_watcher, delete_watcher;
        /// <summary>
        /// Created once and reused for every update; ProgressChanged shows it modally on the first
        /// nonzero progress report.
        /// </summary>
        private updateBarForm updateProgressForm;
        /// <summary>
        /// Slot 0 holds the COM name from detectClassicOnCom, slot 1 the device string set by a
        /// button, and slot 2 the decoded image bytes. The worker receives this same array instance
        /// as its argument, not a copy.
        /// </summary>
        object[] SerialThreadUpgrade;
        string fileName;
        private BackgroundWorker backgroundWorker1;

        // private variables
        private bool consoleVisible = false;
        /// <summary>
        /// Only detectClassicOnCom sets this, and nothing here clears it, so port detection and the
        /// arrival watcher stop after the first find.
        /// </summary>
        private bool classicFound = false;
        /// <summary>
        /// Stops ProgressChanged from opening the dialog a second time during one update;
        /// RunWorkerCompleted resets it for the next update.
        /// </summary>
        private bool progressDialogShown = false;

        private System.Windows.Forms.Label deviceSelectLabel;
        private System.Windows.Forms.Button Classic_250VKS_Button;
        private System.Windows.Forms.Button MNGP_button;
        private System.Windows.Forms.Button Classic_150V_Button;
        private System.Windows.Forms.Button Classic_200V_Button;
        private System.Windows.Forms.Button Classic_250V_Button;
        private System.Windows.Forms.Label updateStatusLabel;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PageSetupDialog pageSetupDialog1;
        private Label label1;

        // Constants for ShowWindow()
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        public ClassicProgrammerForm()
        {
            // Must run first, because it creates backgroundWorker1 and updateStatusLabel, which
            // the following lines use.
            InitializeComponent();
            HideConsoleWindow();
            updateProgressForm = new updateBarForm();
            updateProgressForm.Visible = false;
            // Three slots: port name, device string and image bytes.
            SerialThreadUpgrade = new object[3];
            // DoWork and RunWorkerCompleted are wired in InitializeComponent; only ProgressChanged
            // is attached here.
            backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);

            // Watches for Device changes
            WqlEventQuery create_query = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent " + "WITHIN 2 " + "WHERE TargetInstance ISA 'Win32_PnPEntity'");
            // WITHIN 2 makes WMI poll for new or removed PnP entities every 2 seconds, so an event
            // can lag the hardware change by up to that long.
            WqlEventQuery delete_query = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent " + "WITHIN 2 " + "WHERE TargetInstance ISA 'Win32_PnPEntity'");
            create_watcher = new ManagementEventWatcher(create_query);
            create_watcher.EventArrived += new EventArrivedEventHandler(CreateDeviceChangeEventReceived);
            // Only the arrival watcher runs from the start; the removal watcher waits until
            // checkAndRun arms it after a device is chosen.
            create_watcher.Start();

            delete_watcher = new ManagementEventWatcher(delete_query);
            delete_watcher.EventArrived += new EventArrivedEventHandler(DeleteDeviceChangeEventReceived);

            // set initial updateStatusLabelXValue to value for "Please (re)connect Classic to detect COM Port." message
            updateStatusLabelText(30, "Please (re)connect Classic to detect COM Port.");
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static void ShowConsoleWindow()
        {
            var handle = GetConsoleWindow();

            // A zero handle means the process has no console yet, so one is created; later calls
            // show the window that HideConsoleWindow hid.
            if (handle == IntPtr.Zero)
            {
                AllocConsole();
            }
            else
            {
                ShowWindow(handle, SW_SHOW);
            }
        }

        public static void HideConsoleWindow()
        {
            var handle = GetConsoleWindow();

            // Called at startup, this hides any console the process already has.
            ShowWindow(handle, SW_HIDE);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+Alt+C toggles the console that shows the Console.WriteLine trace; the key is
            // still passed on to the base handler.
            if (keyData == (Keys.C | Keys.Control | Keys.Alt))
            {
                if (!consoleVisible)
                {
                    ShowConsoleWindow();
                    consoleVisible = true;
                }
                else
                {
                    HideConsoleWindow();
                    consoleVisible = false;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Searches the working directory and all subdirectories for names that match the wildcard,
        /// then drops paths that contain notString. On any error it shows the message and returns a
        /// single-element array holding " ", which findNewestFile treats as no file.
        /// </summary>
        private string[] findFile(string searchString,string notString)
        {
            string[] fileList;

            try
            {
                // The wildcard is matched against file names only, but the exclusion checks the
                // full path, so a directory name that contains notString drops every file under
                // it.
                fileList = returnCleanFileList(Directory.GetFiles(Directory.GetCurrentDirectory(), searchString, SearchOption.AllDirectories),notString);
            }
            catch (Exception dirError)
            {
                MessageBox.Show(dirError.Message);
                return new string[] { " " };
            }
            return fileList;
        }

        /// <summary>
        /// Case-sensitive substring test on each full path. For example, with notString "KS", a
        /// path ending in 250.sz is kept and one ending in 250KS.sz is dropped.
        /// </summary>
        private string[] returnCleanFileList(string[] files,string notString)
        {
            List<string> filesList = new List<string>();
            int c;

            for(c=0;c<files.Length;c++)
            {
                if(!files[c].Contains(notString))
                {
                    filesList.Add(files[c]);
                }
            }
            return filesList.ToArray();
        }

        /// <summary>
        /// Returns the path with the latest last-write time, or " " when the list is empty or a
        /// file's time cannot be read.
        /// </summary>
        private string findNewestFile(string[] files)
        {
            int count;
            int newestFileNum = 0;
            DateTime fileDateTicks = DateTime.MinValue;
            
            // Check if no files were sent
            if(files.Length == 0 || files[0].Equals(" "))
            {
                return " ";
            }

            try
            {
                // Look for newest file
                for(count=0; count<files.Length;count++)
                { 
                    // The first file sets the starting time. The compare is strict, so on a tie
                    // the earlier index wins; for times 10:00, 12:00 and 12:00 it picks index 1.
                    if(count==0)
                    {
                        fileDateTicks = File.GetLastWriteTime(files[count]);
                        continue;
                    }
                    else
                    {
                        DateTime newDateTicks = File.GetLastWriteTime(files[count]);
                        if(fileDateTicks.Ticks < newDateTicks.Ticks)
                        {
                            fileDateTicks = newDateTicks;
                            newestFileNum = count;
                        }
                    }
                }
                Console.WriteLine("Selected file: " + Path.GetFileName(files[newestFileNum]));
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message);
                return " ";
            }
            return files[newestFileNum];
        }

        // Function to detect Classic COM Port
        void detectClassicOnCom()
        {
            // Lists all serial ports through WMI and, for each one whose PNPDeviceID holds the
            // marker, copies the COMn name from DeviceID into slot 0. It runs on the UI thread
            // through Invoke because it ends by setting the label.
            string pnpID;
            string portName = "";

            if (!classicFound)
            {
                try
                {
                    // Any WMI or conversion exception is swallowed, which leaves classicFound
                    // false and shows the reconnect prompt.
                    ManagementObjectSearcher portSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_SerialPort");
                    foreach (ManagementObject obj in portSearcher.Get())
                    {
                        pnpID = Convert.ToString(obj["PNPDeviceID"]);
                        portName = Convert.ToString(obj["DeviceID"]);
                        Console.WriteLine("PNPDeviceID: " + pnpID);
                        Console.WriteLine("COM Port: " + portName);

                        if (pnpID.Contains("DEADC0DE"))
                        {

                            // The word boundaries stop partial matches; a DeviceID of COM7 yields
                            // COM7.
                            Match match = Regex.Match(portName, @"\bCOM\d+\b");

                            // If com port found
                            if (match.Success)
                            {
                                SerialThreadUpgrade[0] = match.Value;
                                classicFound = true;
                                // No more arrival events are needed once the port is found. The
                                // foreach keeps running, so a later matching port would overwrite
                                // slot 0.
                                create_watcher.Stop();
                            }
                        }
                    }
                }
                catch (Exception) { }
            }

            // Update textbox
            if (!classicFound)
            {
                // The first argument becomes the label's Left in pixels, chosen for each message.
                updateStatusLabelText(30, "Please (re)connect Classic to detect COM Port.");
            }
            else
            {
                updateStatusLabelText(25, "Found Classic on " + SerialThreadUpgrade[0] + ". Please select device.");
            }
        }

        // Event Handler for Plug & Play looking for Classic
        void CreateDeviceChangeEventReceived(object Sender, EventArrivedEventArgs e)
        {
            // WMI raises this on a background thread. Invoke runs detection on the UI thread and
            // blocks this thread until it finishes.
            if (!classicFound)
            {
                Invoke(new updateDel(() => detectClassicOnCom()));
            }
        }

        // Event Handler for Plug & Play Delete Device
        void DeleteDeviceChangeEventReceived(object Sender, EventArrivedEventArgs e)
        {
            // Reacts only after a port was found and checkAndRun started this watcher.
            if (classicFound)
            {
                // Only the Classic going away starts the update, and only once
                if (backgroundWorker1.IsBusy || !Convert.ToString(((ManagementBaseObject)e.NewEvent["TargetInstance"])["PNPDeviceID"]).Contains("DEADC0DE"))
                    return;

                // Update label
                Invoke(new updateClassicStatusLabel(() => updateStatusLabelText(90, "Turn on Classic to start Update")));

                //Start Background Function on the UI thread, so its progress reports arrive there in order
                Invoke(new updateDel(() => backgroundWorker1.RunWorkerAsync(SerialThreadUpgrade)));

                // Stopped so that later removals do not start the worker again; the next device
                // button click restarts it through checkAndRun.
                delete_watcher.Stop();
            }
            else
            {
                updateStatusLabelText(30, "Please (re)connect Classic to detect COM Port.");
            }
           
        }

        // Function for converting a .sz file from BASE16 to a byte array
        static byte[] ConvertHexStringToByteArray(string hexString)
        {
            // Two hex characters make one byte, so 0AFF gives 0x0A, 0xFF. Integer division ignores
            // an odd trailing character, and a non-hex pair makes byte.Parse throw
            // FormatException.
            byte[] data = new byte[hexString.Length / 2];

            for (int i = 0; i < data.Length; i++)
            {
                // NumberStyles.HexNumber accepts upper- and lower-case digits.
                data[i] = byte.Parse(hexString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return data;
        }

        // Function to update Classic Firmware
        void updateFirmware(object[] serialThreadUpgrade, BackgroundWorker worker, DoWorkEventArgs e)
        {
            // create class object
            ClassicSerialUpgrade ClassicUpgrade = new ClassicSerialUpgrade();
            // The array slots are filled by detectClassicOnCom and a button handler before the
            // worker starts.
            ClassicUpgrade.Port = (string)serialThreadUpgrade[0];
            byte[] upgradeImage = serialThreadUpgrade[2] as byte[];
            byte receivedByte = 0x00;
            // Counts failed replies since the last good one; each failure resends the same frame,
            // so the count applies to the current frame.
            byte counter = 0x00;
            int i;
            int framesize = 0;
            int progressValue = 0;
            // Any failure sets this flag, which ends the frame loop at its next check and selects
            // the failure branch.
            bool updateFailed = false;

            // try to open port
            try
            {
                // if open
                if (ClassicUpgrade.portOpened())
                {
                    // check if MNGP is to be updated
                    if (serialThreadUpgrade[1].Equals("uPlDRemfLAsH"))
                    {
                        // write unlock string
                        Console.WriteLine("Updating MNGP... Writing string: " + serialThreadUpgrade[1] + "\n");
                        // This device gets the same string twice, once here and once as the common
                        // start string below, 500 ms apart.
                        if (ClassicUpgrade.write_update_device_string((string)serialThreadUpgrade[1]) != 1)
                            updateFailed = true;
                        // pause between string sends
                        Thread.Sleep(500);
                    }

                    // Start Update
                    if (ClassicUpgrade.write_update_device_string((string)serialThreadUpgrade[1]) != 1)
                        updateFailed = true;
                    Console.WriteLine("Writing update string: " + serialThreadUpgrade[1] + "\n");
                    // Pause after the start string before the first frame is sent.
                    Thread.Sleep(500);

                    // loop until entire array is sent (ends at or slightly above the array size due to the variability of frame size)
                    for (i = 0; i < upgradeImage.Length && !updateFailed; i += framesize)
                    {
                        // get packet size from first two bytes of the frame plus the 2 size bytes
                        framesize = ((upgradeImage[i] << 8) | upgradeImage[i + 1]) + 2;
                        // The first two bytes of each frame give its length without themselves.
                        // For bytes 0x01 0x04 at i, framesize is 0x0104 + 2 = 262, so the frame
                        // spans i to i+261 and the next starts at i+262.
                        Console.WriteLine("index: " + i + "/" + upgradeImage.Length + " Framesize: " + framesize);

                        // wait before sending each packet
                        Thread.Sleep(2);

                        // try to write frame
                        if (ClassicUpgrade.write_frame_to_device(upgradeImage, i, framesize) == 1)
                        {
                            // Truncated percentage of bytes sent up to the end of this frame. With
                            // i = 500, framesize = 50 and a length of 1000 this gives 55; the last
                            // frame gives 100, which the dialog turns into its completed state.
                            progressValue = (int)(((float)(framesize + i) / upgradeImage.Length) * 100);
                            // The worker was started on the UI thread, so
                            // backgroundWorker1_ProgressChanged runs there.
                            backgroundWorker1.ReportProgress(progressValue);
                            Console.WriteLine("\n" + progressValue + "%\n");
                            // The reply decides what happens next: 0x11 moves on, while 0x00 and
                            // every other value count as a failure.
                            receivedByte = ClassicUpgrade.receive_byte();

                            // Check received code, 0x11 = success, 0x88 = fail
                            switch (receivedByte)
                            {
                                // Packet passed CRC, move on to next step
                                case (0x11):
                                    // A good reply clears the retry count, so the next frame
                                    // starts with a fresh budget.
                                    counter = 0;
                                    Console.WriteLine("RECEIVED OK!");
                                    break;
                                // Missed response/timeout, retried as a failed packet
                                case (0x00):
                                    Console.WriteLine("RECEIVE FAILED");
                                    goto default;
                                // Packet failed CRC
                                default:
                                    // Example: failures 1 to 14 each resend the frame, and the
                                    // 15th sets updateFailed.
                                    counter++;
                                    // Attempt to re-write the packet 15 times
                                    if (counter < 15)
                                    {
                                        Console.WriteLine("CRC error. Attempting Retry..");
                                        // Stepping i back cancels the loop's i += framesize, so
                                        // continue resends the frame at the same index after
                                        // reading its length again.
                                        i -= framesize;
                                        continue;
                                    }
                                    else
                                    {
                                        Console.WriteLine("Maximum re-write attempts reached");
                                        updateFailed = true;
                                    }
                                    // After the 15th failure updateFailed is set, which ends the loop.
                                    break;
                            }//end switch
                        }
                        // Timeout
                        else
                        {
                            // A failed write ends the loop at once, with no retry.
                            updateFailed = true;
                            break;
                        }
                    } // end for loop

                    // close port if update is complete
                    if (!updateFailed)
                    {
                        Console.WriteLine("Update Successful!");
                        ClassicUpgrade.closeCom();
                    }
                    else
                    {
                        Console.WriteLine("Update Failed. Please try again.");
                        // The label stays red until the next device is selected.
                        Invoke(new updateClassicStatusLabel(() => updateStatusLabel.ForeColor = Color.Red));
                        Invoke(new updateClassicStatusLabel(() => updateStatusLabelText(80, "Update Failed. Please try again.")));
                        ClassicUpgrade.closeCom();
                    }
                }
            }
            catch (Exception)
            {
                // The port was opened: close it, show the failure and hand the error to the completion handler
                ClassicUpgrade.closeCom();
                Invoke(new updateClassicStatusLabel(() => updateStatusLabel.ForeColor = Color.Red));
                Invoke(new updateClassicStatusLabel(() => updateStatusLabelText(80, "Update Failed. Please try again.")));
                // Rethrowing lets BackgroundWorker pass the exception to RunWorkerCompleted as
                // e.Error.
                throw;
            }
        }

        // DO NOT DELETE, Needed for BackGroundWorker Doing Work
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // e.Argument is the SerialThreadUpgrade array given to RunWorkerAsync.
            updateFirmware((object[])e.Argument, worker, e);
        }

        // DO NOT DELETE, Event Handler when Background Worker Completes
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Allows ProgressChanged to open the dialog again on the next update.
            progressDialogShown = false;
            //Update label, unless a failure is shown in red
            if (updateStatusLabel.ForeColor != Color.Red)
                Invoke(new updateClassicStatusLabel(() => updateStatusLabelText(90, "Select Device to Start Update")));

            // The only use of the error is to write its message to the console.
            if (e.Error != null)
            {
                Console.WriteLine(e.Error.Message);
            }
        }

        // function of update the status label
        private void updateStatusLabelText(int X, string message)
        {
            // With AutoSize on, the label grows to the right from this Left for each new text.
            updateStatusLabel.Left = X;
            updateStatusLabel.Text = message;
        }

        public void sendProgressBarUpdate(int barValue)
        {
            // The dialog's property setter updates its bar and percentage text.
            updateProgressForm.progressBarUpdate = barValue;
        }

        // Function to check if Classic has been found before Background Worker starts, and send message if not found
        private void checkAndRun()
        {
            // Without a found port this only repeats the reconnect prompt. Otherwise it arms the
            // removal watcher so unplugging the device starts the update, and it clears any
            // earlier red failure colour.
            if (!classicFound)
            {
                updateStatusLabelText(30, "Please (re)connect Classic to detect COM Port.");
            }
            else
            {
                delete_watcher.Start();
                updateStatusLabel.ForeColor = Color.Green;
                updateStatusLabelText(155, "Turn off Classic.");
            }
        }

        // Event handler for Background Worker reporting progress
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A first report of 0 shows the waiting text. This can happen when a small first frame
            // in a large image truncates to 0%.
            if (!progressDialogShown)
            {   
                // Display waiting for connect message when turning off Classic
                if (e.ProgressPercentage == 0)
                {
                    Invoke(new updateClassicStatusLabel(() => updateStatusLabelText(130, "Waiting to Connect...")));
                }
                // Display Connected and start Progress Bar
                else
                {
                    progressDialogShown = true;
                    Invoke(new updateClassicStatusLabel(() => updateStatusLabelText(130, "Connected. Updating...")));
                    // ShowDialog is modal and returns only when the dialog closes. Later reports
                    // still arrive through its message loop, and progressDialogShown keeps them
                    // from opening it again.
                    Invoke(new updateClassicStatusLabel(() => updateProgressForm.ShowDialog(this)));
                }
            }
            // Update Progress Bar
            this.Invoke(new updateProgressBar(() => sendProgressBarUpdate(e.ProgressPercentage)));
        }

        // Event HandlerS for Buttons
        private void MNGP_Button_Click(object sender, System.EventArgs e)
        {
            //find and hold the date time from the newest file in the folder
            fileName = findNewestFile(findFile("*MNGP*","Random String"));
            // A result of " " means no file was found or an error was already shown, so nothing is
            // loaded and no update is armed.
            if (fileName.Equals(" "))
                return;

            // Read file and convert result from ASCII HEXCHARS to Byte Array
            SerialThreadUpgrade[2] = ConvertHexStringToByteArray(File.ReadAllText(fileName, Encoding.ASCII));

            // insert MNGP code
            SerialThreadUpgrade[1] = "uPlDRemfLAsH";

            // Start Serial Thread
            checkAndRun();
        }

        /// <summary>
        /// The "KS" exclusion keeps the 250V KS images out of this search; the 250V KS button finds
        /// them with its own pattern.
        /// </summary>
        private void Classic_250V_Button_Click(object sender, System.EventArgs e)
        {
            //find and hold the date time from the newest file in the folder
            fileName = findNewestFile(findFile("*250*","KS"));
            // Same " " check as in the MNGP handler.
            if (fileName.Equals(" "))
                return;

            // Read file and convert result from ASCII HEXCHARS to Byte Array
            SerialThreadUpgrade[2] = ConvertHexStringToByteArray(File.ReadAllText(fileName, Encoding.ASCII));

            // insert Classic code
            SerialThreadUpgrade[1] = "uPlDcLSaLLfl";

            // Start Serial Thread
            checkAndRun();
        }

        /// <summary>
        /// Paths that contain the exclusion text are dropped; with "Random String" only such paths
        /// are removed.
        /// </summary>
        private void Classic_200V_Button_Click(object sender, System.EventArgs e)
        {
            //find and hold the date time from the newest file in the folder
            fileName = findNewestFile(findFile("*200*","Random String"));
            if (fileName.Equals(" "))
                return;

            // Read file and convert result from ASCII HEXCHARS to Byte Array
            SerialThreadUpgrade[2] = ConvertHexStringToByteArray(File.ReadAllText(fileName, Encoding.ASCII));

            // insert Classic code
            SerialThreadUpgrade[1] = "uPlDcLSaLLfl";

            // Start Serial Thread
            checkAndRun();
        }

        /// <summary>
        /// Same flow as the other handlers: find the newest image, decode it, set the device
        /// string, then arm the update.
        /// </summary>
        private void Classic_150V_Button_Click(object sender, System.EventArgs e)
        {
            //find and hold the date time from the newest file in the folder
            fileName = findNewestFile(findFile("*150*","Random String"));
            if (fileName.Equals(" "))
                return;

            // Read file and convert result from ASCII HEXCHARS to Byte Array
            SerialThreadUpgrade[2] = ConvertHexStringToByteArray(File.ReadAllText(fileName, Encoding.ASCII));

            // insert Classic code
            SerialThreadUpgrade[1] = "uPlDcLSaLLfl";

            // Start Serial Thread
            checkAndRun();
        }

        /// <summary>
        /// The pattern needs both 250 and KS in the file name, in that order.
        /// </summary>
        private void Classic_250VKS_Button_Click(object sender, System.EventArgs e)
        {
            //find and hold the date time from the newest file in the folder
            fileName = findNewestFile(findFile("*250*KS*","Random String"));
            if (fileName.Equals(" "))
                return;

            // Read file and convert result from ASCII HEXCHARS to Byte Array
            SerialThreadUpgrade[2] = ConvertHexStringToByteArray(File.ReadAllText(fileName, Encoding.ASCII));

            // insert Classic code
            SerialThreadUpgrade[1] = "uPlDcLSaLLfl";

            // Start Serial Thread
            checkAndRun();
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClassicProgrammerForm));
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.deviceSelectLabel = new System.Windows.Forms.Label();
            this.Classic_250VKS_Button = new System.Windows.Forms.Button();
            this.MNGP_button = new System.Windows.Forms.Button();
            this.Classic_150V_Button = new System.Windows.Forms.Button();
            this.Classic_200V_Button = new System.Windows.Forms.Button();
            this.Classic_250V_Button = new System.Windows.Forms.Button();
            this.updateStatusLabel = new System.Windows.Forms.Label();
            this.pageSetupDialog1 = new System.Windows.Forms.PageSetupDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // deviceSelectLabel
            // 
            this.deviceSelectLabel.Location = new System.Drawing.Point(0, 0);
            this.deviceSelectLabel.Name = "deviceSelectLabel";
            this.deviceSelectLabel.Size = new System.Drawing.Size(100, 23);
            this.deviceSelectLabel.TabIndex = 14;
            // 
            // Classic_250VKS_Button
            // 
            this.Classic_250VKS_Button.FlatAppearance.BorderColor = System.Drawing.Color.Navy;
            this.Classic_250VKS_Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.Classic_250VKS_Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Classic_250VKS_Button.Location = new System.Drawing.Point(83, 95);
            this.Classic_250VKS_Button.Name = "Classic_250VKS_Button";
            this.Classic_250VKS_Button.Size = new System.Drawing.Size(135, 51);
            this.Classic_250VKS_Button.TabIndex = 0;
            this.Classic_250VKS_Button.TabStop = false;
            this.Classic_250VKS_Button.Text = "Classic 250V KS";
            this.Classic_250VKS_Button.UseVisualStyleBackColor = true;
            this.Classic_250VKS_Button.Click += new System.EventHandler(this.Classic_250VKS_Button_Click);
            // 
            // MNGP_button
            // 
            this.MNGP_button.FlatAppearance.BorderColor = System.Drawing.Color.Navy;
            this.MNGP_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.MNGP_button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MNGP_button.Location = new System.Drawing.Point(224, 95);
            this.MNGP_button.Name = "MNGP_button";
            this.MNGP_button.Size = new System.Drawing.Size(135, 51);
            this.MNGP_button.TabIndex = 0;
            this.MNGP_button.TabStop = false;
            this.MNGP_button.Text = "MNGP Remote";
            this.MNGP_button.UseVisualStyleBackColor = true;
            this.MNGP_button.Click += new System.EventHandler(this.MNGP_Button_Click);
            // 
            // Classic_150V_Button
            // 
            this.Classic_150V_Button.FlatAppearance.BorderColor = System.Drawing.Color.Navy;
            this.Classic_150V_Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.Classic_150V_Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Classic_150V_Button.Location = new System.Drawing.Point(15, 38);
            this.Classic_150V_Button.Name = "Classic_150V_Button";
            this.Classic_150V_Button.Size = new System.Drawing.Size(135, 51);
            this.Classic_150V_Button.TabIndex = 0;
            this.Classic_150V_Button.TabStop = false;
            this.Classic_150V_Button.Text = "Classic 150V";
            this.Classic_150V_Button.UseVisualStyleBackColor = true;
            this.Classic_150V_Button.Click += new System.EventHandler(this.Classic_150V_Button_Click);
            // 
            // Classic_200V_Button
            // 
            this.Classic_200V_Button.FlatAppearance.BorderColor = System.Drawing.Color.Navy;
            this.Classic_200V_Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.Classic_200V_Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Classic_200V_Button.Location = new System.Drawing.Point(156, 38);
            this.Classic_200V_Button.Name = "Classic_200V_Button";
            this.Classic_200V_Button.Size = new System.Drawing.Size(128, 51);
            this.Classic_200V_Button.TabIndex = 0;
            this.Classic_200V_Button.TabStop = false;
            this.Classic_200V_Button.Text = "Classic 200V";
            this.Classic_200V_Button.UseVisualStyleBackColor = true;
            this.Classic_200V_Button.Click += new System.EventHandler(this.Classic_200V_Button_Click);
            // 
            // Classic_250V_Button
            // 
            this.Classic_250V_Button.FlatAppearance.BorderColor = System.Drawing.Color.Navy;
            this.Classic_250V_Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.Classic_250V_Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Classic_250V_Button.Location = new System.Drawing.Point(290, 38);
            this.Classic_250V_Button.Name = "Classic_250V_Button";
            this.Classic_250V_Button.Size = new System.Drawing.Size(129, 51);
            this.Classic_250V_Button.TabIndex = 0;
            this.Classic_250V_Button.TabStop = false;
            this.Classic_250V_Button.Text = "Classic 250V";
            this.Classic_250V_Button.UseVisualStyleBackColor = true;
            this.Classic_250V_Button.Click += new System.EventHandler(this.Classic_250V_Button_Click);
            // 
            // updateStatusLabel
            // 
            this.updateStatusLabel.AutoSize = true;
            this.updateStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.updateStatusLabel.ForeColor = System.Drawing.Color.Green;
            this.updateStatusLabel.Location = new System.Drawing.Point(44, 185);
            this.updateStatusLabel.Name = "updateStatusLabel";
            this.updateStatusLabel.Size = new System.Drawing.Size(0, 20);
            this.updateStatusLabel.TabIndex = 13;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(116, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(213, 20);
            this.label1.TabIndex = 15;
            this.label1.Text = "Select a device to update";
            // 
            // ClassicProgrammerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(437, 242);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.MNGP_button);
            this.Controls.Add(this.Classic_250V_Button);
            this.Controls.Add(this.Classic_250VKS_Button);
            this.Controls.Add(this.updateStatusLabel);
            this.Controls.Add(this.Classic_200V_Button);
            this.Controls.Add(this.Classic_150V_Button);
            this.Controls.Add(this.deviceSelectLabel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.HelpButton = false;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClassicProgrammerForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Classic Charge Controller Programmer BETA";
            this.TransparencyKey = System.Drawing.Color.Transparent;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
