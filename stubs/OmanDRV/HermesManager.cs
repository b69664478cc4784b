// Stand-in for the handheld driver ORDERMAN.OmanDRV, written from the program's callers (src/),
// not the real library.
//
// HermesManager: the handhelds of this run, their power events, and the device console that
// stands in for their screens and touch (one line in, blocks of lines out).

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace ORDERMAN.OmanDRV.Hermes
{
    /// <summary>
    /// Knows the handhelds and raises their power events on each handheld's own thread.
    /// Device console lines (Start or Execute):
    ///   on SERIAL [bt] | off SERIAL | tap SERIAL CONTROL|REASON | row SERIAL LIST INDEX [CELL]
    ///   text SERIAL TEXTBOX VALUE | nfc SERIAL UIDHEX | oc SERIAL HEX | msr SERIAL TRACK
    ///   msg SERIAL TEXT | ack SERIAL | show SERIAL | sign SERIAL x1,y1 x2,y2 ...
    /// Output: a block "[SERIAL] formname" with a line per visible control whenever a handheld's
    /// top form (or message box) is shown, hidden, destroyed or changed; other events one line each.
    /// </summary>
    public class HermesManager : HermesObject
    {
        internal readonly object OutputLock = new object();
        private readonly object _devicesLock = new object();
        private readonly object _executeLock = new object();
        private readonly Dictionary<int, Handheld> _devices = new Dictionary<int, Handheld>();
        private TextWriter _output = Console.Out;

        public HermesManager()
        {
        }

        /// <summary>The first `on SERIAL` of a serial in this run.</summary>
        public event EventHandler<PowerOnEventArgs> PowerOn;

        /// <summary>`on SERIAL` of a handheld that was switched off before (the same device object).</summary>
        public event EventHandler<PowerOnEventArgs> PowerInit;

        /// <summary>`off SERIAL`.</summary>
        public event EventHandler<PowerOnEventArgs> PowerOff;

        /// <summary>Sends all output to <paramref name="output"/> and, when <paramref name="input"/>
        /// is given, runs its lines on a background thread, one after the other, as Execute does.</summary>
        public void Start(TextReader input, TextWriter output)
        {
            if (output != null)
            {
                lock (OutputLock) _output = output;
            }
            if (input == null) return;
            Thread reader = new Thread(delegate ()
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    Execute(line);
            });
            reader.IsBackground = true;
            reader.Name = "device console";
            reader.Start();
        }

        /// <summary>Runs one device console line and returns once the handheld's thread is idle.</summary>
        public void Execute(string line)
        {
            if (line == null) return;
            // Called from a handheld's own thread (a handler), the line is only queued.
            if (Handheld.Current != null)
            {
                Run(line);
                return;
            }
            lock (_executeLock)
            {
                Handheld handheld = Run(line);
                if (handheld != null) handheld.WaitIdle();
            }
        }

        public class PowerOnEventArgs : EventArgs
        {
            internal PowerOnEventArgs(IHermesDevice device, ConnectionType connectionType)
            {
                Device = device;
                ConnectionType = connectionType;
            }

            public IHermesDevice Device { get; private set; }

            public ConnectionType ConnectionType { get; private set; }
        }

        // ---- console -----------------------------------------------------------------------

        /// <summary>Parses the line and queues its work; returns the handheld to wait for.</summary>
        private Handheld Run(string line)
        {
            string text = line.TrimEnd('\r', '\n');
            string rest;
            List<string> head = Head(text, 1, out rest);
            if (head.Count == 0) return null;
            string command = head[0].ToLowerInvariant();
            switch (command)
            {
                case "on": return On(text);
                case "off": return Off(text);
                case "tap": return Tap(text);
                case "row": return Row(text);
                case "text": return TextLine(text);
                case "nfc": return Nfc(text);
                case "oc": return OrderCard(text);
                case "msr": return Msr(text);
                case "msg": return Msg(text);
                case "ack": return Ack(text);
                case "show": return Show(text);
                case "sign": return Sign(text);
                default:
                    Say("unknown console line: " + text);
                    return null;
            }
        }

        private Handheld On(string text)
        {
            string rest;
            List<string> args = Head(text, 4, out rest);
            if ((args.Count != 2 && args.Count != 3) || (args.Count == 3 && !args[2].Equals("bt", StringComparison.OrdinalIgnoreCase)))
                return Usage("on SERIAL [bt]");
            int serial;
            if (!TryParseSerial(args[1], out serial)) return null;
            ConnectionType connection = args.Count == 3 ? ConnectionType.Bluetooth : ConnectionType.Com;
            Handheld handheld;
            bool first = false;
            lock (_devicesLock)
            {
                if (!_devices.TryGetValue(serial, out handheld))
                {
                    handheld = new Handheld(this, serial);
                    _devices.Add(serial, handheld);
                    first = true;
                }
            }
            if (!first && handheld.IsOn)
            {
                handheld.Say("handheld is already on");
                return null;
            }
            handheld.Enqueue(delegate
            {
                handheld.PowerUp(connection);
                EventHandler<PowerOnEventArgs> handler = first ? PowerOn : PowerInit;
                if (handler != null) handler(this, new PowerOnEventArgs(handheld, connection));
            });
            return handheld;
        }

        private Handheld Off(string text)
        {
            string rest;
            List<string> args = Head(text, 3, out rest);
            if (args.Count != 2) return Usage("off SERIAL");
            Handheld handheld = Find(args[1], false);
            if (handheld == null) return null;
            if (!handheld.IsOn)
            {
                handheld.Say("handheld is already off");
                return null;
            }
            handheld.Enqueue(delegate
            {
                handheld.PowerDown();
                EventHandler<PowerOnEventArgs> handler = PowerOff;
                if (handler != null) handler(this, new PowerOnEventArgs(handheld, handheld.Connection));
            });
            return handheld;
        }

        private Handheld Tap(string text)
        {
            string rest;
            List<string> args = Head(text, 4, out rest);
            if (args.Count != 3) return Usage("tap SERIAL CONTROL");
            Handheld handheld = Find(args[1], true);
            if (handheld == null) return null;
            string name = args[2];
            handheld.Enqueue(delegate
            {
                OpenMessageBox box = handheld.TopMessageBox;
                if (box != null)
                {
                    MessageBoxCloseReason reason;
                    if (!TryParseReason(name, out reason))
                    {
                        handheld.Say("tap refused: a message box is open; close it with a reason ("
                            + string.Join(", ", Enum.GetNames(typeof(MessageBoxCloseReason))) + ")");
                        return;
                    }
                    handheld.CloseMessageBox(box, reason);
                    return;
                }
                Form form = handheld.TopForm;
                MessageBoxCloseReason ignored;
                if ((form == null || form.FindControl(name) == null) && TryParseReason(name, out ignored))
                {
                    handheld.Say("tap refused: no message box is open");
                    return;
                }
                if (form == null)
                {
                    handheld.Say("tap refused: no form is shown");
                    return;
                }
                form.ConsoleTap(name);
            });
            return handheld;
        }

        private Handheld Row(string text)
        {
            string rest;
            List<string> args = Head(text, 6, out rest);
            if (args.Count != 4 && args.Count != 5) return Usage("row SERIAL LIST INDEX [CELL]");
            int index, cell = 0;
            if (!int.TryParse(args[3], NumberStyles.None, CultureInfo.InvariantCulture, out index)
                || (args.Count == 5 && !int.TryParse(args[4], NumberStyles.None, CultureInfo.InvariantCulture, out cell)))
                return Usage("row SERIAL LIST INDEX [CELL] (INDEX and CELL are numbers)");
            Handheld handheld = Find(args[1], true);
            if (handheld == null) return null;
            string name = args[2];
            handheld.Enqueue(delegate
            {
                Form form = TopFormForInput(handheld, "row");
                if (form != null) form.ConsoleRow(name, index, cell);
            });
            return handheld;
        }

        private Handheld TextLine(string text)
        {
            string value;
            List<string> args = Head(text, 3, out value);
            if (args.Count != 3) return Usage("text SERIAL TEXTBOX VALUE");
            Handheld handheld = Find(args[1], true);
            if (handheld == null) return null;
            string name = args[2];
            handheld.Enqueue(delegate
            {
                Form form = TopFormForInput(handheld, "text");
                if (form != null) form.ConsoleText(name, value);
            });
            return handheld;
        }

        private Handheld Sign(string text)
        {
            string rest;
            List<string> args = Head(text, 2, out rest);
            if (args.Count != 2) return Usage("sign SERIAL x1,y1 x2,y2 ...");
            List<Point> stroke = new List<Point>();
            foreach (string pair in rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] xy = pair.Split(',');
                int x, y;
                if (xy.Length != 2
                    || !int.TryParse(xy[0], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out x)
                    || !int.TryParse(xy[1], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out y))
                    return Usage("sign SERIAL x1,y1 x2,y2 ... (not a point: " + pair + ")");
                stroke.Add(new Point(x, y));
            }
            if (stroke.Count == 0) return Usage("sign SERIAL x1,y1 x2,y2 ...");
            Handheld handheld = Find(args[1], true);
            if (handheld == null) return null;
            handheld.Enqueue(delegate
            {
                Form form = TopFormForInput(handheld, "sign");
                if (form != null) form.ConsoleSign(stroke);
            });
            return handheld;
        }

        private Handheld Nfc(string text)
        {
            string rest;
            List<string> args = Head(text, 4, out rest);
            if (args.Count != 3) return Usage("nfc SERIAL UIDHEX");
            byte[] uid = ParseHex(args[2]);
            if (uid == null) return Usage("nfc SERIAL UIDHEX (hex digits, two per byte)");
            Handheld handheld = Find(args[1], true);
            if (handheld == null) return null;
            handheld.Enqueue(delegate
            {
                if (!handheld.DeviceServicesImpl.Reader.Complete(uid))
                    handheld.Say("nfc: no NFC read is pending");
            });
            return handheld;
        }

        private Handheld OrderCard(string text)
        {
            string rest;
            List<string> args = Head(text, 4, out rest);
            if (args.Count != 3) return Usage("oc SERIAL HEX");
            byte[] id = ParseHex(args[2]);
            if (id == null) return Usage("oc SERIAL HEX (hex digits, two per byte)");
            Handheld handheld = Find(args[1], true);
            if (handheld == null) return null;
            handheld.Enqueue(delegate
            {
                if (!handheld.OrderCardImpl.Complete(id))
                    handheld.Say("oc: no order-card read is pending");
            });
            return handheld;
        }

        private Handheld Msr(string text)
        {
            string track;
            List<string> args = Head(text, 2, out track);
            if (args.Count != 2 || track.Length == 0) return Usage("msr SERIAL TRACK");
            Handheld handheld = Find(args[1], true);
            if (handheld == null) return null;
            byte[] data = Encoding.ASCII.GetBytes(track);
            handheld.Enqueue(delegate
            {
                if (!handheld.CryptographyImpl.Complete(data))
                    handheld.Say("msr: no card read is pending");
            });
            return handheld;
        }

        private Handheld Msg(string text)
        {
            string message;
            List<string> args = Head(text, 2, out message);
            if (args.Count != 2) return Usage("msg SERIAL TEXT");
            Handheld handheld = Find(args[1], true);
            if (handheld == null) return null;
            handheld.Enqueue(delegate { handheld.MessagingImpl.Receive(); });
            return handheld;
        }

        private Handheld Ack(string text)
        {
            string rest;
            List<string> args = Head(text, 3, out rest);
            if (args.Count != 2) return Usage("ack SERIAL");
            Handheld handheld = Find(args[1], true);
            if (handheld == null) return null;
            handheld.Enqueue(delegate
            {
                if (!handheld.MessagingImpl.Acknowledge())
                    handheld.Say("ack: no message waits for an acknowledgement");
            });
            return handheld;
        }

        private Handheld Show(string text)
        {
            string rest;
            List<string> args = Head(text, 3, out rest);
            if (args.Count != 2) return Usage("show SERIAL");
            Handheld handheld = Find(args[1], false);
            if (handheld == null) return null;
            handheld.Enqueue(delegate { handheld.PrintTop(true); });
            return handheld;
        }

        /// <summary>The top form, or null after a refusal line (message box open, no form).</summary>
        private static Form TopFormForInput(Handheld handheld, string command)
        {
            if (handheld.TopMessageBox != null)
            {
                handheld.Say(command + " refused: a message box is open (tap SERIAL REASON closes it)");
                return null;
            }
            Form form = handheld.TopForm;
            if (form == null) handheld.Say(command + " refused: no form is shown");
            return form;
        }

        private Handheld Find(string serialText, bool mustBeOn)
        {
            int serial;
            if (!TryParseSerial(serialText, out serial)) return null;
            Handheld handheld;
            lock (_devicesLock) _devices.TryGetValue(serial, out handheld);
            if (handheld == null)
            {
                Say("no handheld " + serial + " (switch it on with: on " + serial + ")");
                return null;
            }
            if (mustBeOn && !handheld.IsOn)
            {
                handheld.Say("handheld is off");
                return null;
            }
            return handheld;
        }

        private bool TryParseSerial(string text, out int serial)
        {
            if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out serial)) return true;
            Say("not a serial number: " + text);
            return false;
        }

        private static bool TryParseReason(string name, out MessageBoxCloseReason reason)
        {
            foreach (MessageBoxCloseReason value in Enum.GetValues(typeof(MessageBoxCloseReason)))
            {
                if (string.Equals(value.ToString(), name, StringComparison.OrdinalIgnoreCase))
                {
                    reason = value;
                    return true;
                }
            }
            reason = default(MessageBoxCloseReason);
            return false;
        }

        /// <summary>Hex digits, two per byte; ':', '-' and spaces between bytes are allowed.</summary>
        private static byte[] ParseHex(string text)
        {
            string digits = text.Replace(":", "").Replace("-", "");
            if (digits.Length == 0 || digits.Length % 2 != 0) return null;
            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(digits.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            }
            return bytes;
        }

        /// <summary>The first <paramref name="count"/> words of the line; <paramref name="rest"/> is
        /// what follows the last of them and one separating space.</summary>
        private static List<string> Head(string text, int count, out string rest)
        {
            List<string> words = new List<string>();
            int i = 0;
            while (words.Count < count)
            {
                while (i < text.Length && (text[i] == ' ' || text[i] == '\t')) i++;
                if (i >= text.Length) break;
                int start = i;
                while (i < text.Length && text[i] != ' ' && text[i] != '\t') i++;
                words.Add(text.Substring(start, i - start));
            }
            rest = i < text.Length ? text.Substring(i + 1) : "";
            return words;
        }

        private Handheld Usage(string usage)
        {
            Say("usage: " + usage);
            return null;
        }

        // ---- output ------------------------------------------------------------------------

        /// <summary>A console line that belongs to no handheld.</summary>
        private void Say(string text)
        {
            lock (OutputLock) WriteLines(null, new List<string> { text });
        }

        /// <summary>Writes lines as one block (caller holds OutputLock) and adds them to the
        /// handheld's transcript.</summary>
        internal void WriteLines(Handheld handheld, List<string> lines)
        {
            foreach (string line in lines)
            {
                _output.WriteLine(line);
                if (handheld != null) handheld.AddToTranscript(line);
            }
            _output.Flush();
        }
    }
}
