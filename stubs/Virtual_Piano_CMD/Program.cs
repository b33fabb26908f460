/*
 * Stand-in for the recording helper Virtual_Piano_CMD.exe, which in the real program talks to the
 * sound card and an MP3 encoder. Its devices and their lines are read from devices.txt beside
 * this exe, and a recording writes silent MP3 frames to music.mp3 in real time until it is killed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Virtual_Piano_CMD
{
    public static class Program
    {
        /// <summary>
        /// MPEG-1 Layer III bit rates in kbit/s and sample rates in Hz; a value's position in its
        /// array is the index that the frame header holds.
        /// </summary>
        private static readonly int[] BitRates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] SampleRates = { 44100, 48000, 32000 };

        /// <summary>
        /// Each argument is "-name=value" or "-name"; the runtime has already taken away the quotes
        /// and escapes that MainWindow puts around device and line names, so a name arrives whole.
        /// </summary>
        public static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                options[equals < 0 ? arg : arg.Substring(0, equals)] = equals < 0 ? "" : arg.Substring(equals + 1);
            }
            Dictionary<string, List<string>> devices = ReadDevices();
            string device;
            string line;
            List<string> lines;
            if (options.ContainsKey("-devices"))
            {
                foreach (string name in devices.Keys)
                {
                    Console.WriteLine(name);
                }
                return 0;
            }
            if (!options.TryGetValue("-device", out device))
            {
                Console.Error.WriteLine("Usage: -devices | -device=NAME [-line=LINE -v=N -br=KBITS -sr=HZ]");
                return 1;
            }
            bool known = devices.TryGetValue(device, out lines);
            if (!options.TryGetValue("-line", out line))
            {
                // An unknown device has no lines, so nothing is printed for it.
                if (known)
                {
                    foreach (string name in lines)
                    {
                        Console.WriteLine(name);
                    }
                }
                return 0;
            }
            if (!known || !lines.Contains(line))
            {
                Console.Error.WriteLine("Unknown device or line: \"{0}\" / \"{1}\"", device, line);
                return 1;
            }
            // -v is accepted, but silence has nothing to scale.
            return Record(int.Parse(options["-br"]), int.Parse(options["-sr"]));
        }

        /// <summary>
        /// A device name stands on an unindented line of devices.txt and each of its lines on an
        /// indented line below it; blank lines are skipped. Entries are only ever added, never removed,
        /// so the dictionary lists the devices in the file's order.
        /// </summary>
        private static Dictionary<string, List<string>> ReadDevices()
        {
            Dictionary<string, List<string>> devices = new Dictionary<string, List<string>>();
            List<string> lines = null;
            foreach (string text in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.txt")))
            {
                if (text.Trim().Length == 0)
                {
                    continue;
                }
                if (!char.IsWhiteSpace(text[0]))
                {
                    lines = new List<string>();
                    devices[text.TrimEnd()] = lines;
                }
                else if (lines != null)
                {
                    lines.Add(text.Trim());
                }
            }
            return devices;
        }

        /// <summary>
        /// Creates music.mp3 in the working directory and appends one silent mono frame for every
        /// 1152 samples of elapsed time, flushing each, so the file is playable whenever the process
        /// is killed. A silent frame is its four-byte header followed by zero bytes.
        /// </summary>
        private static int Record(int bitRate, int sampleRate)
        {
            int bitRateIndex = Array.IndexOf(BitRates, bitRate);
            int sampleRateIndex = Array.IndexOf(SampleRates, sampleRate);
            if (bitRateIndex < 1 || sampleRateIndex < 0)
            {
                Console.Error.WriteLine("Unsupported bit rate or sample rate: {0} kbit/s, {1} Hz", bitRate, sampleRate);
                return 1;
            }
            byte[] frame = new byte[144 * bitRate * 1000 / sampleRate];
            frame[0] = 0xFF;
            frame[1] = 0xFB;
            frame[2] = (byte)(bitRateIndex << 4 | sampleRateIndex << 2);
            frame[3] = 0xC0;
            Stopwatch clock = Stopwatch.StartNew();
            using (FileStream file = new FileStream("music.mp3", FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                for (long frames = 1; ; frames++)
                {
                    file.Write(frame, 0, frame.Length);
                    file.Flush();
                    // The next frame is due once frames * 1152 samples have played.
                    long due = frames * 1152 * 1000 / sampleRate;
                    Thread.Sleep((int)Math.Max(0, due - clock.ElapsedMilliseconds));
                }
            }
        }
    }
}
