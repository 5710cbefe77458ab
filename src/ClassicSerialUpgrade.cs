/*
 * Wraps a native serial library for a single upgrade session. The caller sets the port name, opens
 * the port (retrying until it succeeds), sends the device string, writes each frame and reads a
 * one-byte reply after it, then closes. Each wrapper turns a false native result or an exception
 * thrown inside its try into -1 or false. The frame copy and closeCom sit outside any try, so
 * their exceptions reach the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace ClassicChargeControllerProgrammer
{
    // Class to interface with Serial dll and process/write/read date for code upgrade function
    public class ClassicSerialUpgrade
    {
        private string portName;
        /// <summary>
        /// Keeps the last reply, so when a read throws, receive_byte returns the previous value; a
        /// new instance starts at 0x00.
        /// </summary>
        private byte receivedByte = 0x00;

        // Import functions from Serial Windows Library
        [DllImport("Serial_W32_Lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__open")]
        public static extern bool __open(string comPort);

        [DllImport("Serial_W32_Lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__writeUpdateString")]
        public static extern bool __writeUpdateString(string updateString);

        [DllImport("Serial_W32_Lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__write")]
        public static extern bool __write(byte[] buffer, UInt32 size);

        /// <summary>
        /// The native char result is narrowed to a byte in receive_byte.
        /// </summary>
        [DllImport("Serial_W32_Lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__read")]
        public static extern char __read();

        [DllImport("Serial_W32_Lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__close")]
        public static extern bool __close();

        // Catch for bad write
        public int write_frame_to_device(byte[] buffer, int index, int size)
        {
            // Array.Copy throws if index + size runs past the end of buffer, and this happens
            // before the try.
            byte[] parsedBuffer = new byte[size];

            // Create sub array
            Array.Copy(buffer, index, parsedBuffer, 0, size);

            try
            {
                if (__write(parsedBuffer, (uint)size))
                {
                    Console.WriteLine("Frame Success!");
                    return 1;
                }
                else
                {
                    Console.WriteLine("Frame Failure!");
                    return -1;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        // write function for unlock code
        public int write_update_device_string(string write_string)
        {
            try
            {
                // A false result and a thrown exception both give -1; only a true result gives 1.
                if (!__writeUpdateString(write_string))
                {
                    return -1;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Write error: " + e.ToString());
                return -1;
            }
            return 1;
        }

        public string Port
        {
            set
            {
                portName = value;
            }
            get
            {
                return portName;
            }
        }
        // Waits until port is opened
        public bool portOpened()
        {
            // Returns only once openCom succeeds, retrying without pause and logging Waiting... on
            // each attempt.
            while (!openCom()) 
            { }
            return true;
        }

        // open port
        public bool openCom()
        {
            try
            {
                if (__open(Port))
                {
                    Console.WriteLine("Opening port: " + Port);
                    return true;
                }
                else
                {
                    Console.WriteLine("Waiting...");
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Open Error: " + e.ToString());
                return false;
            }
        }

        // close port
        public bool closeCom()
        {
            // Returns the native result unchanged.
            if (__close())
            {
                return true;
            }
            return false;
        }

        // read from port
        public byte receive_byte()
        {
            try
            {
                receivedByte = (byte)__read();
                // Both paths return the byte just read; the two differ only when __read throws.
                if (receivedByte != 0x00)
                {
                    return receivedByte;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Receive Error: " + e.ToString());
            }
            return receivedByte;
        }
    }
}
