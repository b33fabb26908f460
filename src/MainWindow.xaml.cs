/*
 * Turns a window of on-screen keys into a playable piano and drives an external console tool to
 * list audio inputs and record them to MP3. Mouse clicks and mapped computer keys both end in the
 * same Click handlers, which play a per-key WAV file, while MouseEnter handlers and PressKey write
 * the note label. At start-up the helper is run once for the device list and once per device for
 * its lines, and the results are cached in DeviceLines for the Lines drop-down. Recording starts a
 * long-running helper process, ticks a one-second clock into lblTime, and on Stop kills the
 * process and moves music.mp3 from the application directory to the chosen path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Virtual_Piano
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Helper process started by btnRecord_Click and killed by OnStopRecording; it is null
        /// until the first recording starts.
        /// </summary>
        private Process RecordingProc;
        /// <summary>
        /// ss, mm and hh hold the seconds, minutes and hours shown in lblTime; btnRecord_Click
        /// resets all three and recordingTimer_Tick advances them.
        /// </summary>
        private int mm = 0;
        private int ss = 0;
        private int hh = 0;
        /// <summary>
        /// Device name to its input lines, filled once by PopulateDevices and read by PopulateLines
        /// each time the Lines drop-down opens.
        /// </summary>
        private Dictionary<string, List<string>> DeviceLines = new Dictionary<string, List<string>>();
        /// <summary>
        /// One-second recording clock; it is configured in the constructor but runs only between
        /// Record and Stop.
        /// </summary>
        private DispatcherTimer recordingTimer = new DispatcherTimer();

        /// <summary>
        /// InitializeComponent must run before PopulateDevices, because PopulateDevices fills the
        /// Devices combo box. The helper runs synchronously here, so the window appears only after
        /// every device query has finished. normalStateTimer is a local variable, but it keeps
        /// ticking for the life of the window.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            PopulateDevices();
            DispatcherTimer normalStateTimer = new DispatcherTimer();
            recordingTimer.Tick += recordingTimer_Tick;
            recordingTimer.Interval = new TimeSpan(0, 0, 1);
            normalStateTimer.Tick += normalStateTimer_Tick;
            normalStateTimer.Interval = new TimeSpan(0, 0, 1);
            normalStateTimer.Start();
            // Stop starts disabled, so OnStopRecording cannot run before RecordingProc has been
            // created.
            btnStop.IsEnabled = false;
        }

        /// <summary>
        /// Fires every second, so a key shown as pressed by PressKey keeps that look for at most
        /// about one second.
        /// </summary>
        private void normalStateTimer_Tick(object sender, EventArgs e)
        {
            NormalState();
        }

        /// <summary>
        /// Returns all 36 white keys to the "Normal" visual state. Only white keys are listed,
        /// because only white keys are ever put into "Pressed" by the keyboard mapping.
        /// </summary>
        public void NormalState()
        {
            Button[] whiteKeys =
            {
                btnC1, btnD3, btnE5, btnF6, btnG8, btnA10, btnB12, btnC13, btnD15, btnE17, btnF18, btnG20,
                btnA22, btnB24, btnC25, btnD27, btnE29, btnF30, btnG32, btnA34, btnB36, btnC37, btnD39, btnE41,
                btnF42, btnG44, btnA46, btnB48, btnC49, btnD51, btnE53, btnF54, btnG56, btnA58, btnB60, btnC61
            };
            foreach (Button key in whiteKeys)
            {
                VisualStateManager.GoToState(key, "Normal", true);
            }
        }

        /// <summary>
        /// Creates a new MediaPlayer for every call, so quickly repeated notes overlap instead of
        /// cutting each other off. The file name is resolved relative to the Key_Sounds folder.
        /// </summary>
        private static void PlaySound(string fileName)
        {
            MediaPlayer player = new MediaPlayer();
            player.Open(new Uri("Key_Sounds/" + fileName, UriKind.Relative));
            player.Play();
        }

        /// <summary>
        /// Each key's sound file is named "&lt;key number&gt;_&lt;button suffix&gt;.wav". For
        /// example, key 2 (C#) plays "2_Cs2.wav". PressKey also reaches these handlers by raising
        /// ClickEvent.
        /// </summary>
        private void btnC1_Click(object sender, RoutedEventArgs e) { PlaySound("1_C1.wav"); }
        private void btnCs2_Click(object sender, RoutedEventArgs e) { PlaySound("2_Cs2.wav"); }
        private void btnD3_Click(object sender, RoutedEventArgs e) { PlaySound("3_D3.wav"); }
        private void btnDs4_Click(object sender, RoutedEventArgs e) { PlaySound("4_Ds4.wav"); }
        private void btnE5_Click(object sender, RoutedEventArgs e) { PlaySound("5_E5.wav"); }
        private void btnF6_Click(object sender, RoutedEventArgs e) { PlaySound("6_F6.wav"); }
        private void btnFs7_Click(object sender, RoutedEventArgs e) { PlaySound("7_Fs7.wav"); }
        private void btnG8_Click(object sender, RoutedEventArgs e) { PlaySound("8_G8.wav"); }
        private void btnGs9_Click(object sender, RoutedEventArgs e) { PlaySound("9_Gs9.wav"); }
        private void btnA10_Click(object sender, RoutedEventArgs e) { PlaySound("10_A10.wav"); }
        private void btnAs11_Click(object sender, RoutedEventArgs e) { PlaySound("11_As11.wav"); }
        private void btnB12_Click(object sender, RoutedEventArgs e) { PlaySound("12_B12.wav"); }
        private void btnC13_Click(object sender, RoutedEventArgs e) { PlaySound("13_C13.wav"); }
        private void btnCs14_Click(object sender, RoutedEventArgs e) { PlaySound("14_Cs14.wav"); }
        private void btnD15_Click(object sender, RoutedEventArgs e) { PlaySound("15_D15.wav"); }
        private void btnDs16_Click(object sender, RoutedEventArgs e) { PlaySound("16_Ds16.wav"); }
        private void btnE17_Click(object sender, RoutedEventArgs e) { PlaySound("17_E17.wav"); }
        private void btnF18_Click(object sender, RoutedEventArgs e) { PlaySound("18_F18.wav"); }
        private void btnFs19_Click(object sender, RoutedEventArgs e) { PlaySound("19_Fs19.wav"); }
        private void btnG20_Click(object sender, RoutedEventArgs e) { PlaySound("20_G20.wav"); }
        private void btnGs21_Click(object sender, RoutedEventArgs e) { PlaySound("21_Gs21.wav"); }
        private void btnA22_Click(object sender, RoutedEventArgs e) { PlaySound("22_A22.wav"); }
        private void btnAs23_Click(object sender, RoutedEventArgs e) { PlaySound("23_As23.wav"); }
        private void btnB24_Click(object sender, RoutedEventArgs e) { PlaySound("24_B24.wav"); }
        private void btnC25_Click(object sender, RoutedEventArgs e) { PlaySound("25_C25.wav"); }
        private void btnCs26_Click(object sender, RoutedEventArgs e) { PlaySound("26_Cs26.wav"); }
        private void btnD27_Click(object sender, RoutedEventArgs e) { PlaySound("27_D27.wav"); }
        private void btnDs28_Click(object sender, RoutedEventArgs e) { PlaySound("28_Ds28.wav"); }
        private void btnE29_Click(object sender, RoutedEventArgs e) { PlaySound("29_E29.wav"); }
        private void btnF30_Click(object sender, RoutedEventArgs e) { PlaySound("30_F30.wav"); }
        private void btnFs31_Click(object sender, RoutedEventArgs e) { PlaySound("31_Fs31.wav"); }
        private void btnG32_Click(object sender, RoutedEventArgs e) { PlaySound("32_G32.wav"); }
        private void btnGs33_Click(object sender, RoutedEventArgs e) { PlaySound("33_Gs33.wav"); }
        private void btnA34_Click(object sender, RoutedEventArgs e) { PlaySound("34_A34.wav"); }
        private void btnAs35_Click(object sender, RoutedEventArgs e) { PlaySound("35_As35.wav"); }
        private void btnB36_Click(object sender, RoutedEventArgs e) { PlaySound("36_B36.wav"); }
        private void btnC37_Click(object sender, RoutedEventArgs e) { PlaySound("37_C37.wav"); }
        private void btnCs38_Click(object sender, RoutedEventArgs e) { PlaySound("38_Cs38.wav"); }
        private void btnD39_Click(object sender, RoutedEventArgs e) { PlaySound("39_D39.wav"); }
        private void btnDs40_Click(object sender, RoutedEventArgs e) { PlaySound("40_Ds40.wav"); }
        private void btnE41_Click(object sender, RoutedEventArgs e) { PlaySound("41_E41.wav"); }
        private void btnF42_Click(object sender, RoutedEventArgs e) { PlaySound("42_F42.wav"); }
        private void btnFs43_Click(object sender, RoutedEventArgs e) { PlaySound("43_Fs43.wav"); }
        private void btnG44_Click(object sender, RoutedEventArgs e) { PlaySound("44_G44.wav"); }
        private void btnGs45_Click(object sender, RoutedEventArgs e) { PlaySound("45_Gs45.wav"); }
        private void btnA46_Click(object sender, RoutedEventArgs e) { PlaySound("46_A46.wav"); }
        private void btnAs47_Click(object sender, RoutedEventArgs e) { PlaySound("47_As47.wav"); }
        private void btnB48_Click(object sender, RoutedEventArgs e) { PlaySound("48_B48.wav"); }
        private void btnC49_Click(object sender, RoutedEventArgs e) { PlaySound("49_C49.wav"); }
        private void btnCs50_Click(object sender, RoutedEventArgs e) { PlaySound("50_Cs50.wav"); }
        private void btnD51_Click(object sender, RoutedEventArgs e) { PlaySound("51_D51.wav"); }
        private void btnDs52_Click(object sender, RoutedEventArgs e) { PlaySound("52_Ds52.wav"); }
        private void btnE53_Click(object sender, RoutedEventArgs e) { PlaySound("53_E53.wav"); }
        private void btnF54_Click(object sender, RoutedEventArgs e) { PlaySound("54_F54.wav"); }
        private void btnFs55_Click(object sender, RoutedEventArgs e) { PlaySound("55_Fs55.wav"); }
        private void btnG56_Click(object sender, RoutedEventArgs e) { PlaySound("56_G56.wav"); }
        private void btnGs57_Click(object sender, RoutedEventArgs e) { PlaySound("57_Gs57.wav"); }
        private void btnA58_Click(object sender, RoutedEventArgs e) { PlaySound("58_A58.wav"); }
        private void btnAs59_Click(object sender, RoutedEventArgs e) { PlaySound("59_As59.wav"); }
        private void btnB60_Click(object sender, RoutedEventArgs e) { PlaySound("60_B60.wav"); }
        private void btnC61_Click(object sender, RoutedEventArgs e) { PlaySound("61_C61.wav"); }

        /// <summary>
        /// Hover handlers only set the label and play nothing. The label format is "&lt;note&gt; -
        /// &lt;key number&gt;", the same text PressKey receives.
        /// </summary>
        private void btnC1_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C - 1"; }
        private void btnCs2_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C# - 2"; }
        private void btnD3_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "D - 3"; }
        private void btnDs4_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "D# - 4"; }
        private void btnE5_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "E - 5"; }
        private void btnF6_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "F - 6"; }
        private void btnFs7_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "F# - 7"; }
        private void btnG8_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "G - 8"; }
        private void btnGs9_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "G# - 9"; }
        private void btnA10_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "A - 10"; }
        private void btnAs11_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "A# - 11"; }
        private void btnB12_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "B - 12"; }
        private void btnC13_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C - 13"; }
        private void btnCs14_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C# - 14"; }
        private void btnD15_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "D - 15"; }
        private void btnDs16_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "D# - 16"; }
        private void btnE17_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "E - 17"; }
        private void btnF18_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "F - 18"; }
        private void btnFs19_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "F# - 19"; }
        private void btnG20_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "G - 20"; }
        private void btnGs21_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "G# - 21"; }
        private void btnA22_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "A - 22"; }
        private void btnAs23_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "A# - 23"; }
        private void btnB24_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "B - 24"; }
        private void btnC25_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C - 25"; }
        private void btnCs26_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C# - 26"; }
        private void btnD27_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "D - 27"; }
        private void btnDs28_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "D# - 28"; }
        private void btnE29_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "E - 29"; }
        private void btnF30_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "F - 30"; }
        private void btnFs31_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "F# - 31"; }
        private void btnG32_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "G - 32"; }
        private void btnGs33_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "G# - 33"; }
        private void btnA34_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "A - 34"; }
        private void btnAs35_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "A# - 35"; }
        private void btnB36_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "B - 36"; }
        /// <summary>
        /// The XAML wires btnC37's MouseEnter to this handler name, so a rename must change both
        /// places.
        /// </summary>
        private void C37_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C - 37"; }
        private void btnCs38_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C# - 38"; }
        private void btnD39_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "D - 39"; }
        private void btnDs40_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "D# - 40"; }
        private void btnE41_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "E - 41"; }
        private void btnF42_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "F - 42"; }
        private void btnFs43_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "F# - 43"; }
        private void btnG44_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "G - 44"; }
        private void btnGs45_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "G# - 45"; }
        private void btnA46_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "A - 46"; }
        private void btnAs47_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "A# - 47"; }
        private void btnB48_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "B - 48"; }
        private void btnC49_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C - 49"; }
        private void btnCs50_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C# - 50"; }
        private void btnD51_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "D - 51"; }
        private void btnDs52_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "D# - 52"; }
        private void btnE53_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "E - 53"; }
        private void btnF54_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "F - 54"; }
        private void btnFs55_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "F# - 55"; }
        private void btnG56_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "G - 56"; }
        private void btnGs57_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "G# - 57"; }
        private void btnA58_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "A - 58"; }
        private void btnAs59_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "A# - 59"; }
        private void btnB60_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "B - 60"; }
        private void btnC61_MouseEnter(object sender, MouseEventArgs e) { tbNote.Text = "C - 61"; }

        /// <summary>
        /// Maps the number row, then the Q–P, A–L and Z–M rows, in order onto the 36 white keys
        /// from lowest to highest. For example, D0 is the 10th white key, btnE17, and Q continues
        /// with btnF18. Black keys have no keyboard mapping, and any other key is ignored.
        /// </summary>
        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.D1: PressKey(btnC1, "C - 1"); break;
                case Key.D2: PressKey(btnD3, "D - 3"); break;
                case Key.D3: PressKey(btnE5, "E - 5"); break;
                case Key.D4: PressKey(btnF6, "F - 6"); break;
                case Key.D5: PressKey(btnG8, "G - 8"); break;
                case Key.D6: PressKey(btnA10, "A - 10"); break;
                case Key.D7: PressKey(btnB12, "B - 12"); break;
                case Key.D8: PressKey(btnC13, "C - 13"); break;
                case Key.D9: PressKey(btnD15, "D - 15"); break;
                case Key.D0: PressKey(btnE17, "E - 17"); break;
                case Key.Q: PressKey(btnF18, "F - 18"); break;
                case Key.W: PressKey(btnG20, "G - 20"); break;
                case Key.E: PressKey(btnA22, "A - 22"); break;
                case Key.R: PressKey(btnB24, "B - 24"); break;
                case Key.T: PressKey(btnC25, "C - 25"); break;
                case Key.Y: PressKey(btnD27, "D - 27"); break;
                case Key.U: PressKey(btnE29, "E - 29"); break;
                case Key.I: PressKey(btnF30, "F - 30"); break;
                case Key.O: PressKey(btnG32, "G - 32"); break;
                case Key.P: PressKey(btnA34, "A - 34"); break;
                case Key.A: PressKey(btnB36, "B - 36"); break;
                case Key.S: PressKey(btnC37, "C - 37"); break;
                case Key.D: PressKey(btnD39, "D - 39"); break;
                case Key.F: PressKey(btnE41, "E - 41"); break;
                case Key.G: PressKey(btnF42, "F - 42"); break;
                case Key.H: PressKey(btnG44, "G - 44"); break;
                case Key.J: PressKey(btnA46, "A - 46"); break;
                case Key.K: PressKey(btnB48, "B - 48"); break;
                case Key.L: PressKey(btnC49, "C - 49"); break;
                case Key.Z: PressKey(btnD51, "D - 51"); break;
                case Key.X: PressKey(btnE53, "E - 53"); break;
                case Key.C: PressKey(btnF54, "F - 54"); break;
                case Key.V: PressKey(btnG56, "G - 56"); break;
                case Key.B: PressKey(btnA58, "A - 58"); break;
                case Key.N: PressKey(btnB60, "B - 60"); break;
                case Key.M: PressKey(btnC61, "C - 61"); break;
            }
        }

        /// <summary>
        /// Order matters. NormalState first clears any key still shown as pressed, then this key is
        /// set to "Pressed", then raising ClickEvent runs the same Click handler a mouse click
        /// would and so plays the sound. The label is set here because a keyboard press never fires
        /// MouseEnter.
        /// </summary>
        private void PressKey(Button key, string note)
        {
            NormalState();
            VisualStateManager.GoToState(key, "Pressed", true);
            key.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            tbNote.Text = note;
        }

        private void btnPath_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // DateTime.Now.ToString() can contain '/' and ':', which Windows file names do not
            // allow, so both are replaced with '-'. For example, "3/4/2020 10:15:00 AM" becomes
            // "3-4-2020 10-15-00 AM".
            dialog.FileName = "Song Recorded at " + DateTime.Now.ToString().Replace('/', '-').Replace(':', '-');
            dialog.DefaultExt = ".mp3";
            dialog.Filter = "mp3 files|*.mp3";
            // ShowDialog returns a nullable bool, so the path is taken only when the user
            // confirms, not when the dialog is cancelled or closed.
            if (dialog.ShowDialog() == true)
            {
                tbPath.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Runs the helper with -devices and treats each output line as one device name. It then
        /// runs the helper again for each device to collect that device's lines. A device name
        /// repeated in the output would make Dictionary.Add throw ArgumentException during
        /// construction.
        /// </summary>
        private void PopulateDevices()
        {
            foreach (string device in Execute("-devices"))
            {
                Devices.Items.Add(device);
                DeviceLines.Add(device, new List<string>());
                foreach (string line in Execute(string.Format("-device=\"{0}\"", EscapeArgument(device))))
                {
                    DeviceLines[device].Add(line);
                }
            }
        }

        /// <summary>
        /// Rebuilds the Lines list from the cache on every call, so lines from a previously
        /// selected device do not remain. An unknown device name throws KeyNotFoundException, which
        /// Lines_DropDownOpened swallows.
        /// </summary>
        private void PopulateLines(string device)
        {
            Lines.Items.Clear();
            foreach (string line in DeviceLines[device])
            {
                Lines.Items.Add(line);
            }
        }

        /// <summary>
        /// Starts the helper with the given arguments and returns each line of its standard output.
        /// No output gives an empty list. Standard error is read in the background and discarded,
        /// and both are read to their end before waiting, so a helper that writes more than a pipe
        /// holds is never blocked. The pipes and the process are closed once it has exited.
        /// </summary>
        private List<string> Execute(string command)
        {
            Process process = new Process();
            InitiateMP3StreamProcess(process, command);
            Task<string> errors = process.StandardError.ReadToEndAsync();
            List<string> output = new List<string>();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                output.Add(line);
            }
            errors.Wait();
            process.WaitForExit();
            process.StandardInput.Close();
            process.StandardOutput.Close();
            process.StandardError.Close();
            process.Close();
            return output;
        }

        /// <summary>
        /// Applies the standard Windows command-line rules so that a value can sit inside double
        /// quotes. Backslashes are counted and held back, then written again once the next
        /// character is known.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            StringBuilder builder = new StringBuilder();
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes before a quote are doubled and one more is added to escape the quote
                // itself. For example, a\"b becomes a\\\"b. Backslashes before any other character
                // are kept as they are.
                builder.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(ch);
                backslashes = 0;
            }
            // Trailing backslashes are doubled because the caller adds a closing quote. For
            // example, C:\dir\ becomes C:\dir\\, so the added quote is not read as an escaped
            // quote.
            builder.Append('\\', backslashes * 2);
            return builder.ToString();
        }

        /// <summary>
        /// Configures and starts the helper in the application's base directory without a console
        /// window. UseShellExecute must be false for the three stream redirections to be allowed.
        /// The caller owns the started process.
        /// </summary>
        private void InitiateMP3StreamProcess(Process proc, string arguments)
        {
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            proc.StartInfo.FileName = "Virtual_Piano_CMD.exe";
            proc.StartInfo.Arguments = arguments;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardInput = true;
            proc.Start();
        }

        /// <summary>
        /// The clock is reset before validation, so even a rejected attempt sets lblTime back to
        /// zero.
        /// </summary>
        private void btnRecord_Click(object sender, RoutedEventArgs e)
        {
            lblTime.Text = "00 : 00 : 00";
            ss = 0;
            mm = 0;
            hh = 0;
            // Checking only the line is enough to ensure a device was chosen, because Lines is
            // filled only from the selected device.
            if (Lines.SelectedIndex == -1)
            {
                MessageBox.Show("Please select \"Device\" and then \"Line\" first!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (tbPath.Text == "")
            {
                MessageBox.Show("Please specify recorded file!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                // The -v, -br and -sr values are fixed here and are not taken from the UI. Device
                // and line names are escaped because they are placed inside quotes.
                string arguments = string.Format("-device=\"{0}\" -line=\"{1}\" -v=15 -br=256 -sr=32000",
                    EscapeArgument(Devices.SelectedItem.ToString()),
                    EscapeArgument(Lines.SelectedItem.ToString()));
                RecordingProc = new Process();
                InitiateMP3StreamProcess(RecordingProc, arguments);
                // Record and Stop swap their enabled states, so only one recording process can
                // exist at a time.
                btnRecord.IsEnabled = false;
                btnStop.IsEnabled = true;
                recordingTimer.Start();
            }
        }

        /// <summary>
        /// Stops the clock and restores the buttons before killing the helper. The button states
        /// are therefore reset even if Kill or the file move throws into the catch block below.
        /// </summary>
        private void OnStopRecording()
        {
            try
            {
                recordingTimer.Stop();
                btnRecord.IsEnabled = true;
                btnStop.IsEnabled = false;
                RecordingProc.Kill();
                RecordingProc.Close();
                // Blocks the UI thread for two seconds after the process ends, so the move happens
                // only once the killed helper has had time to release its output file.
                Thread.Sleep(2000);
                if (tbPath.Text != string.Empty)
                {
                    // Moves music.mp3 from the application directory to the chosen path. File.Move
                    // throws if the source is missing or the target already exists, and that
                    // message is shown by the catch block.
                    File.Move(string.Format("{0}\\music.mp3", AppDomain.CurrentDomain.BaseDirectory), tbPath.Text);
                    MessageBox.Show("Song recorded successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            OnStopRecording();
        }

        /// <summary>
        /// DispatcherTimer already ticks on the UI thread, so Invoke here runs the action directly.
        /// The label shows the count before it is incremented, so the first tick shows 00 : 00 :
        /// 00.
        /// </summary>
        private void recordingTimer_Tick(object sender, EventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                lblTime.Text = string.Format("{0:00} : {1:00} : {2:00}", hh, mm, ss);
                ss++;
                // Seconds roll over at 60. For example, after 60 ticks ss is 60, so mm becomes 1
                // and ss returns to 0. The next check then moves 60 minutes into hh.
                if (ss % 60 == 0)
                {
                    mm++;
                    ss = 0;
                }
                if (mm % 60 == 0 && mm != 0)
                {
                    hh++;
                    mm = 0;
                }
            }));
        }

        /// <summary>
        /// Fills the lines for the selected device each time the list opens. With no device
        /// selected, Devices.SelectedItem is null and ToString throws. The empty catch then leaves
        /// the list unchanged.
        /// </summary>
        private void Lines_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                PopulateLines(Devices.SelectedItem.ToString());
            }
            catch (Exception)
            {
            }
        }
    }
}
