// Stand-in for the handheld driver ORDERMAN.OmanDRV, written from the program's callers (src/),
// not the real library.
//
// The handheld's services: file transfer, Bluetooth belt printer, messaging, cryptography and
// magnetic-stripe reader, NFC reader and order-card reader. Asynchronous operations finish on
// the handheld's own thread; reads wait for the device console (nfc, oc, msr lines).

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ORDERMAN.OmanDRV.Hermes.FileIO
{
    /// <summary>
    /// Simulates the handheld's services on top of Handheld. File transfer, printing, service
    /// lookup and secret renewal hand their work to Handheld.Enqueue and fire their callbacks or
    /// events from inside that queued work. Copied images land in beltprinter/&lt;serial&gt;/ under
    /// the current directory, logs are zipped from the console transcript, and printed jobs or
    /// stored macros appear as console blocks. Stripe, NFC and order-card reads ignore their
    /// timeout and only set a pending flag. The internal Complete methods clear that flag, raise
    /// one success result and return false when nothing was pending.
    /// </summary>
    public delegate void CopyFileCallback(object arg);

    public delegate void ProgressCallback(object arg, int percent);

    public delegate void ChecksumCallback(int checksum);

    public interface IFileIO
    {
        /// <summary>Copies an image file to the belt printer; the stand-in puts it into
        /// beltprinter/&lt;serial&gt;/ under the current directory.</summary>
        void CopyFileToDeviceAsBeltprinterImage(string file, int slot, CopyFileCallback done, object doneArg,
            ProgressCallback progress, object progressArg);

        /// <summary>Writes the handheld's logs as a zip file; the stand-in's log is the handheld's
        /// console transcript.</summary>
        void DownloadLogs(string zipPath, CopyFileCallback done, object doneArg, ProgressCallback progress, object progressArg);
    }

    internal sealed class HandheldFileIO : IFileIO
    {
        private readonly Handheld _handheld;

        internal HandheldFileIO(Handheld handheld)
        {
            _handheld = handheld;
        }

        public void CopyFileToDeviceAsBeltprinterImage(string file, int slot, CopyFileCallback done, object doneArg,
            ProgressCallback progress, object progressArg)
        {
            string source = (file ?? "").Replace('\\', '/');
            if (!File.Exists(source)) throw new FileNotFoundException("image file not found: " + source, source);
            string folder = Path.Combine(Environment.CurrentDirectory, "beltprinter", _handheld.SerialNumber.ToString());
            string target = Path.Combine(folder, Path.GetFileName(source));
            _handheld.Enqueue(delegate
            {
                Directory.CreateDirectory(folder);
                byte[] buffer = new byte[16384];
                using (FileStream input = File.OpenRead(source))
                using (FileStream output = File.Create(target))
                {
                    long total = input.Length;
                    long copied = 0;
                    int read;
                    int reported = -1;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        copied += read;
                        int percent = (int)(copied * 100 / total);
                        if (percent != reported && percent < 100)
                        {
                            reported = percent;
                            _handheld.Progress(percent);
                            if (progress != null) progress(progressArg, percent);
                        }
                    }
                }
                _handheld.Progress(100);
                if (progress != null) progress(progressArg, 100);
                _handheld.Say("belt printer image slot " + slot + ": " + target);
                if (done != null) done(doneArg);
            });
        }

        public void DownloadLogs(string zipPath, CopyFileCallback done, object doneArg, ProgressCallback progress, object progressArg)
        {
            if (zipPath == null) throw new ArgumentNullException("zipPath");
            string path = zipPath.Replace('\\', '/');
            _handheld.Enqueue(delegate
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                string[] transcript = _handheld.Transcript();
                using (FileStream stream = File.Create(path))
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    ZipArchiveEntry entry = zip.CreateEntry("console-" + _handheld.SerialNumber + ".txt");
                    using (StreamWriter writer = new StreamWriter(entry.Open(), new UTF8Encoding(false)))
                    {
                        foreach (string line in transcript)
                            writer.WriteLine(line);
                    }
                }
                _handheld.Progress(100);
                if (progress != null) progress(progressArg, 100);
                if (done != null) done(doneArg);
            });
        }
    }
}

namespace ORDERMAN.OmanDRV.Hermes.Bluetooth
{
    public interface IBTService
    {
    }

    public interface IBeltPrinter : IBTService
    {
        IBeltPrinterJob CreateBeltPrinterJob();

        IBeltPrinterMacro CreateBeltPrinterMacro();
    }

    public interface IBeltPrinterJob
    {
        BeltPrinterCommands Commands { get; }

        /// <summary>Raised after PrintOutJob; the sender is the job.</summary>
        event EventHandler<BeltprinterEventArgs> Completed;

        void Close();
    }

    public interface IBeltPrinterMacro
    {
        BeltPrinterCommands Commands { get; }

        /// <summary>Stores the macro in the printer's slot.</summary>
        void Write(int slot);
    }

    public class BeltprinterEventArgs : EventArgs
    {
        internal BeltprinterEventArgs(BeltPrinterJobResultCode errorCode)
        {
            ErrorCode = errorCode;
        }

        public BeltPrinterJobResultCode ErrorCode { get; private set; }
    }

    public enum BeltPrinterCodepage
    {
        Codepage1250
    }

    public enum BeltPrinterJobResultCode
    {
        Success,
        GeneralError,
        BatteryLow,
        McuFault,
        MemoryFault,
        NoAnswer,
        PrinterPaperOut,
        PrinterPaperOpen,
        PrinterNotFound,
        PrinterPaperHeadFault,
        PrinterTempAbnormal,
        UserCancelled
    }

    /// <summary>The commands of a job or macro; only the text lines are shown on the console.</summary>
    public class BeltPrinterCommands
    {
        private readonly List<string> _lines = new List<string>();
        private readonly Action _printOut;

        internal BeltPrinterCommands(Action printOut)
        {
            _printOut = printOut;
        }

        public void SetCodepage(BeltPrinterCodepage codepage)
        {
        }

        /// <summary>Loads the image stored in the slot into the job.</summary>
        public void DownloadBitmapImage(int slot)
        {
        }

        public void PrintStoredImage(short x, short y, int slot)
        {
        }

        public void PaperFeed(int amount)
        {
        }

        public void PrintText(string text)
        {
            lock (_lines) _lines.Add((text ?? "").TrimEnd('\r', '\n'));
        }

        /// <summary>Sends the job to the printer.</summary>
        public void PrintOutJob()
        {
            if (_printOut == null) throw new InvalidOperationException("a macro is stored with Write, not printed");
            _printOut();
        }

        internal string[] Lines()
        {
            lock (_lines) return _lines.ToArray();
        }
    }

    /// <summary>The handheld's Bluetooth: GetBTServices looks for services (the stand-in's belt
    /// printer) and calls back on the handheld's thread.</summary>
    public class BluetoothManager
    {
        private readonly Handheld _handheld;
        private readonly List<IBTService> _services = new List<IBTService>();

        internal BluetoothManager(Handheld handheld)
        {
            _handheld = handheld;
        }

        public IEnumerable<IBTService> BTServices
        {
            get { lock (_services) return _services.ToArray(); }
        }

        public void GetBTServices(Action callback)
        {
            _handheld.Enqueue(delegate
            {
                lock (_services)
                {
                    _services.Clear();
                    _services.Add(new BeltPrinter(_handheld));
                }
                if (callback != null) callback();
            });
        }
    }

    internal sealed class BeltPrinter : IBeltPrinter
    {
        private readonly Handheld _handheld;

        internal BeltPrinter(Handheld handheld)
        {
            _handheld = handheld;
        }

        public IBeltPrinterJob CreateBeltPrinterJob()
        {
            return new BeltPrinterJob(_handheld);
        }

        public IBeltPrinterMacro CreateBeltPrinterMacro()
        {
            return new BeltPrinterMacro(_handheld);
        }
    }

    internal sealed class BeltPrinterJob : IBeltPrinterJob
    {
        private readonly Handheld _handheld;
        private readonly BeltPrinterCommands _commands;
        private bool _closed;

        internal BeltPrinterJob(Handheld handheld)
        {
            _handheld = handheld;
            _commands = new BeltPrinterCommands(PrintOut);
        }

        public BeltPrinterCommands Commands
        {
            get { return _commands; }
        }

        public event EventHandler<BeltprinterEventArgs> Completed;

        public void Close()
        {
            _closed = true;
        }

        private void PrintOut()
        {
            _handheld.Enqueue(delegate
            {
                if (_closed)
                {
                    _handheld.Say("belt printer: job was closed, nothing printed");
                    return;
                }
                List<string> block = new List<string>();
                block.Add(_handheld.Head + "belt printer job");
                foreach (string line in _commands.Lines())
                    block.Add("  " + line);
                _handheld.Write(block);
                EventHandler<BeltprinterEventArgs> completed = Completed;
                if (completed != null) completed(this, new BeltprinterEventArgs(BeltPrinterJobResultCode.Success));
            });
        }
    }

    internal sealed class BeltPrinterMacro : IBeltPrinterMacro
    {
        private readonly Handheld _handheld;
        private readonly BeltPrinterCommands _commands = new BeltPrinterCommands(null);

        internal BeltPrinterMacro(Handheld handheld)
        {
            _handheld = handheld;
        }

        public BeltPrinterCommands Commands
        {
            get { return _commands; }
        }

        public void Write(int slot)
        {
            List<string> block = new List<string>();
            block.Add(_handheld.Head + "belt printer macro stored in slot " + slot);
            foreach (string line in _commands.Lines())
                block.Add("  " + line);
            _handheld.Write(block);
        }
    }
}

namespace ORDERMAN.OmanDRV.Hermes.Messaging
{
    public interface IMessaging
    {
        /// <summary>A message from the handheld (console: `msg SERIAL TEXT`).</summary>
        event EventHandler<ReceivedMessageEventArgs> ReceivedMessage;

        /// <summary>The last message sent was acknowledged on the handheld (console: `ack SERIAL`).</summary>
        event EventHandler<MessageAcknowledgedEventArgs> MessageAcknowledged;

        void EnableMessaging();

        void SendMessage(Message message);
    }

    public class Message
    {
        public Message(string title, string text)
        {
            Title = title ?? "";
            Text = text ?? "";
        }

        internal string Title { get; private set; }

        internal string Text { get; private set; }
    }

    public class ReceivedMessageEventArgs : EventArgs
    {
        internal ReceivedMessageEventArgs()
        {
        }
    }

    public class MessageAcknowledgedEventArgs : EventArgs
    {
        internal MessageAcknowledgedEventArgs()
        {
        }
    }

    internal sealed class HandheldMessaging : IMessaging
    {
        private readonly Handheld _handheld;
        private Message _unacknowledged;

        internal HandheldMessaging(Handheld handheld)
        {
            _handheld = handheld;
        }

        public event EventHandler<ReceivedMessageEventArgs> ReceivedMessage;

        public event EventHandler<MessageAcknowledgedEventArgs> MessageAcknowledged;

        public void EnableMessaging()
        {
        }

        /// <summary>Shows the message on the console.</summary>
        public void SendMessage(Message message)
        {
            if (message == null) throw new ArgumentNullException("message");
            List<string> block = new List<string>();
            block.Add(_handheld.Head + "message: " + ORDERMAN.OmanDRV.Hermes.Forms.Widget.Escape(message.Title));
            foreach (string line in message.Text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
                block.Add("  " + line);
            _handheld.Write(block);
            lock (this) _unacknowledged = message;
        }

        internal void Receive()
        {
            EventHandler<ReceivedMessageEventArgs> received = ReceivedMessage;
            if (received != null) received(this, new ReceivedMessageEventArgs());
        }

        /// <summary>False when no sent message waits for an acknowledgement.</summary>
        internal bool Acknowledge()
        {
            lock (this)
            {
                if (_unacknowledged == null) return false;
                _unacknowledged = null;
            }
            EventHandler<MessageAcknowledgedEventArgs> acknowledged = MessageAcknowledged;
            if (acknowledged != null) acknowledged(this, new MessageAcknowledgedEventArgs());
            return true;
        }
    }
}

namespace ORDERMAN.OmanDRV.Hermes.Cryptography
{
    public delegate void MasterSecretRenewalFinishedEventHandler(object sender, MasterSecretRenewalFinishedEventArgs e);

    public delegate void ReadMSRFinishedEventHandler(object sender, ReadMSRFinishedEventArgs e);

    public interface ICryptography
    {
        event MasterSecretRenewalFinishedEventHandler MasterSecretRenewalFinished;

        IMSR MSR { get; }

        /// <summary>Gives the handheld a new master secret; the result follows as an event.</summary>
        void InitiateMasterSecretRenewal(SecureByteArray masterSecret);
    }

    /// <summary>The magnetic-stripe reader.</summary>
    public interface IMSR
    {
        event ReadMSRFinishedEventHandler ReadMSRFinished;

        /// <summary>Starts a card read; the console line `msr SERIAL TRACK` completes it.</summary>
        void ReadMSR(int timeoutSeconds, SecureByteArray key);
    }

    public class SecureByteArray
    {
        private readonly byte[] _bytes;

        public SecureByteArray(byte[] bytes)
        {
            _bytes = bytes == null ? new byte[0] : (byte[])bytes.Clone();
        }

        /// <summary>The meaning of the flag cannot be read off the program's calls; it is kept
        /// and otherwise ignored.</summary>
        public SecureByteArray(byte[] bytes, bool flag)
            : this(bytes)
        {
        }

        public int Length
        {
            get { return _bytes.Length; }
        }

        public byte this[int index]
        {
            get { return _bytes[index]; }
        }

        public byte GetByte(int index)
        {
            return _bytes[index];
        }
    }

    public class MasterSecretRenewalFinishedEventArgs : EventArgs
    {
        internal MasterSecretRenewalFinishedEventArgs(MasterSecretRenewalResult result, SecureByteArray data)
        {
            Result = result;
            Data = data;
        }

        public MasterSecretRenewalResult Result { get; private set; }

        public SecureByteArray Data { get; private set; }
    }

    public enum MasterSecretRenewalResult
    {
        Successful,
        Canceled,
        IoError
    }

    public class ReadMSRFinishedEventArgs : EventArgs
    {
        internal ReadMSRFinishedEventArgs(ReadMSRResult result, byte[] data)
        {
            Result = result;
            Data = data;
        }

        public ReadMSRResult Result { get; private set; }

        public byte[] Data { get; private set; }
    }

    public enum ReadMSRResult
    {
        Successful,
        Canceled,
        AuthenticationFailed,
        IoError,
        MSRTestScreen,
        Timeout
    }

    internal sealed class HandheldCryptography : ICryptography, IMSR
    {
        private readonly Handheld _handheld;
        private bool _readPending;

        internal HandheldCryptography(Handheld handheld)
        {
            _handheld = handheld;
        }

        public event MasterSecretRenewalFinishedEventHandler MasterSecretRenewalFinished;

        public event ReadMSRFinishedEventHandler ReadMSRFinished;

        public IMSR MSR
        {
            get { return this; }
        }

        /// <summary>The stand-in handheld takes the new secret and reports it back as stored.</summary>
        public void InitiateMasterSecretRenewal(SecureByteArray masterSecret)
        {
            if (masterSecret == null) throw new ArgumentNullException("masterSecret");
            _handheld.Enqueue(delegate
            {
                _handheld.Say("master secret renewed (" + masterSecret.Length + " bytes)");
                MasterSecretRenewalFinishedEventHandler finished = MasterSecretRenewalFinished;
                if (finished != null)
                    finished(this, new MasterSecretRenewalFinishedEventArgs(MasterSecretRenewalResult.Successful, masterSecret));
            });
        }

        public void ReadMSR(int timeoutSeconds, SecureByteArray key)
        {
            lock (this) _readPending = true;
        }

        internal void CancelPending()
        {
            lock (this) _readPending = false;
        }

        /// <summary>Completes the pending read with the track's bytes; false when none is pending.</summary>
        internal bool Complete(byte[] track)
        {
            lock (this)
            {
                if (!_readPending) return false;
                _readPending = false;
            }
            ReadMSRFinishedEventHandler finished = ReadMSRFinished;
            if (finished != null) finished(this, new ReadMSRFinishedEventArgs(ReadMSRResult.Successful, track));
            return true;
        }
    }
}

namespace ORDERMAN.OmanDRV.Hermes.DeviceService
{
    public delegate void NFCReadUIDFinishedEventHandler(object sender, NFCReadUIDFinishedEventArgs e);

    /// <summary>Result of an NFC read. The program's forms were written against several driver
    /// versions and use different names; names with the same meaning have the same value.</summary>
    public enum ReadNFCResult
    {
        Success = 0,
        Ok = Success,
        Cancelled = 1,
        IoError = 2,
        ErrorIOException = IoError,
        Testmode = 3,
        ErrorSetupActive = Testmode,
        PPS = Testmode,
        Timeout = 4,
        Failed = Timeout
    }

    public interface INFC : ORDERMAN.OmanDRV.Hermes.Forms.DeviceService.INFC
    {
    }

    public class NFCReadUIDFinishedEventArgs : ORDERMAN.OmanDRV.Hermes.Forms.DeviceService.NFCReadUIDFinishedEventArgs
    {
        internal NFCReadUIDFinishedEventArgs(ReadNFCResult result, NFCTag[] tags)
            : base(result, tags)
        {
        }
    }

    public class NFCTag : ORDERMAN.OmanDRV.Hermes.Forms.DeviceService.NFCTag
    {
        internal NFCTag(byte[] uid)
            : base(uid)
        {
        }
    }

    /// <summary>The handheld's device services.</summary>
    public class DeviceServices
    {
        private readonly HandheldNFC _nfc;

        internal DeviceServices()
        {
            _nfc = new HandheldNFC();
        }

        public INFC NFC
        {
            get { return _nfc; }
        }

        internal HandheldNFC Reader
        {
            get { return _nfc; }
        }
    }

    internal sealed class HandheldNFC : INFC
    {
        private bool _readPending;

        public event NFCReadUIDFinishedEventHandler ReadUIDFinished;

        public void ReadUID(byte timeoutSeconds)
        {
            lock (this) _readPending = true;
        }

        public void CancelReadUID()
        {
            lock (this) _readPending = false;
        }

        /// <summary>Completes the pending read with one tag; false when none is pending.</summary>
        internal bool Complete(byte[] uid)
        {
            lock (this)
            {
                if (!_readPending) return false;
                _readPending = false;
            }
            NFCReadUIDFinishedEventHandler finished = ReadUIDFinished;
            if (finished != null)
                finished(this, new NFCReadUIDFinishedEventArgs(ReadNFCResult.Success, new[] { new NFCTag(uid) }));
            return true;
        }
    }
}

namespace ORDERMAN.OmanDRV.Hermes.Ordercard
{
    public class ResultEventArgs : EventArgs
    {
        internal ResultEventArgs(bool timeoutOccurred, byte[] transponderId, ReadOrdercardResult result)
        {
            TimeoutOccurred = timeoutOccurred;
            TransponderId = transponderId;
            Result = result;
        }

        public bool TimeoutOccurred { get; private set; }

        public byte[] TransponderId { get; private set; }

        public ReadOrdercardResult Result { get; private set; }

        public enum ReadOrdercardResult
        {
            DataOk
        }
    }

    /// <summary>The order-card reader: Enable starts a read, the console line `oc SERIAL HEX` completes it.</summary>
    public class OrderCardReader
    {
        private bool _readPending;

        internal OrderCardReader()
        {
        }

        public event EventHandler<ResultEventArgs> ResultReceived;

        public void Enable(byte seconds)
        {
            lock (this) _readPending = true;
        }

        internal void CancelPending()
        {
            lock (this) _readPending = false;
        }

        internal bool Complete(byte[] transponderId)
        {
            lock (this)
            {
                if (!_readPending) return false;
                _readPending = false;
            }
            EventHandler<ResultEventArgs> received = ResultReceived;
            if (received != null) received(this, new ResultEventArgs(false, transponderId, ResultEventArgs.ReadOrdercardResult.DataOk));
            return true;
        }
    }
}
