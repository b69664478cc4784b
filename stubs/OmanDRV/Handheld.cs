// Stand-in for the handheld driver ORDERMAN.OmanDRV, written from the program's callers (src/),
// not the real library.
//
// One handheld: its own thread with a work queue, its stack of shown forms and open message
// boxes, its services, and its part of the device console's output.

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace ORDERMAN.OmanDRV.Hermes
{
    internal sealed class Handheld : ISol
    {
        [ThreadStatic]
        private static Handheld _current;

        private readonly HermesManager _manager;
        private readonly int _serial;
        private readonly Thread _thread;
        private readonly object _queueLock = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private bool _running;

        private readonly object _stateLock = new object();
        private readonly List<Form> _forms = new List<Form>();
        private readonly List<OpenMessageBox> _boxes = new List<OpenMessageBox>();
        private readonly List<string> _transcript = new List<string>();
        private string _lastBlock;
        private bool _isOn;

        internal readonly ORDERMAN.OmanDRV.Hermes.Resources.DeviceResources ResourcesImpl;
        private readonly ORDERMAN.OmanDRV.Hermes.Data.DeviceData _data = new ORDERMAN.OmanDRV.Hermes.Data.DeviceData();
        private readonly ORDERMAN.OmanDRV.Hermes.Bluetooth.BluetoothManager _bluetooth;
        internal readonly ORDERMAN.OmanDRV.Hermes.FileIO.HandheldFileIO FileIOImpl;
        internal readonly ORDERMAN.OmanDRV.Hermes.Messaging.HandheldMessaging MessagingImpl;
        internal readonly ORDERMAN.OmanDRV.Hermes.Cryptography.HandheldCryptography CryptographyImpl;
        internal readonly ORDERMAN.OmanDRV.Hermes.DeviceService.DeviceServices DeviceServicesImpl = new ORDERMAN.OmanDRV.Hermes.DeviceService.DeviceServices();
        internal readonly ORDERMAN.OmanDRV.Hermes.Ordercard.OrderCardReader OrderCardImpl = new ORDERMAN.OmanDRV.Hermes.Ordercard.OrderCardReader();

        internal Handheld(HermesManager manager, int serial)
        {
            _manager = manager;
            _serial = serial;
            ResourcesImpl = new ORDERMAN.OmanDRV.Hermes.Resources.DeviceResources(this);
            _bluetooth = new ORDERMAN.OmanDRV.Hermes.Bluetooth.BluetoothManager(this);
            FileIOImpl = new ORDERMAN.OmanDRV.Hermes.FileIO.HandheldFileIO(this);
            MessagingImpl = new ORDERMAN.OmanDRV.Hermes.Messaging.HandheldMessaging(this);
            CryptographyImpl = new ORDERMAN.OmanDRV.Hermes.Cryptography.HandheldCryptography(this);
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Name = "handheld " + serial;
            _thread.Start();
        }

        internal static Handheld From(IHermesDevice device)
        {
            if (device == null) throw new ArgumentNullException("device");
            Handheld handheld = device as Handheld;
            if (handheld == null) throw new ArgumentException("not a handheld of the stand-in's HermesManager", "device");
            return handheld;
        }

        /// <summary>The handheld whose thread is running the caller, or null.</summary>
        internal static Handheld Current
        {
            get { return _current; }
        }

        // ---- IDevice / IHermesDevice / ISol ----------------------------------------------

        public int SerialNumber
        {
            get { return _serial; }
        }

        /// <summary>Nothing waits to be sent: Data.Download stores record sets at once.</summary>
        public void Transmit()
        {
        }

        public ORDERMAN.OmanDRV.Hermes.Resources.DeviceResources Resources
        {
            get { return ResourcesImpl; }
        }

        public ORDERMAN.OmanDRV.Hermes.Data.DeviceData Data
        {
            get { return _data; }
        }

        public void BeginInvoke(Delegate method, object[] args)
        {
            if (method == null) throw new ArgumentNullException("method");
            Enqueue(delegate { method.DynamicInvoke(args); });
        }

        public bool IsMSRReaderAvailable
        {
            get { return true; }
        }

        public bool IsNFCReaderAvailable
        {
            get { return true; }
        }

        public ORDERMAN.OmanDRV.Hermes.Bluetooth.BluetoothManager Bluetooth
        {
            get { return _bluetooth; }
        }

        public ORDERMAN.OmanDRV.Hermes.FileIO.IFileIO FileIO
        {
            get { return FileIOImpl; }
        }

        public ORDERMAN.OmanDRV.Hermes.Messaging.IMessaging Messaging
        {
            get { return MessagingImpl; }
        }

        public ORDERMAN.OmanDRV.Hermes.Cryptography.ICryptography Cryptography
        {
            get { return CryptographyImpl; }
        }

        public ORDERMAN.OmanDRV.Hermes.DeviceService.DeviceServices DeviceService
        {
            get { return DeviceServicesImpl; }
        }

        public ORDERMAN.OmanDRV.Hermes.Ordercard.OrderCardReader OrderCard
        {
            get { return OrderCardImpl; }
        }

        public object Tag { get; set; }

        // ---- thread ------------------------------------------------------------------------

        /// <summary>Queues work on the handheld's thread.</summary>
        internal void Enqueue(Action work)
        {
            lock (_queueLock)
            {
                _queue.Enqueue(work);
                Monitor.PulseAll(_queueLock);
            }
        }

        /// <summary>Returns once the handheld's queue is empty and nothing runs on its thread.</summary>
        internal void WaitIdle()
        {
            if (OnOwnThread) return;
            lock (_queueLock)
            {
                while (_running || _queue.Count > 0)
                    Monitor.Wait(_queueLock);
            }
        }

        internal bool OnOwnThread
        {
            get { return Thread.CurrentThread == _thread; }
        }

        private void Run()
        {
            _current = this;
            while (true)
            {
                Action work;
                lock (_queueLock)
                {
                    while (_queue.Count == 0)
                    {
                        _running = false;
                        Monitor.PulseAll(_queueLock);
                        Monitor.Wait(_queueLock);
                    }
                    work = _queue.Dequeue();
                    _running = true;
                }
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    Say("exception in queued work: " + inner.GetType().Name + ": " + inner.Message);
                }
                try
                {
                    PrintTop(false);
                }
                catch (Exception ex)
                {
                    Say("cannot show the top form: " + ex.GetType().Name + ": " + ex.Message);
                }
            }
        }

        // ---- power -------------------------------------------------------------------------

        internal bool IsOn
        {
            get { lock (_stateLock) return _isOn; }
        }

        /// <summary>How the handheld was connected at its last `on`.</summary>
        internal HermesObject.ConnectionType Connection { get; private set; }

        internal void PowerUp(HermesObject.ConnectionType connection)
        {
            lock (_stateLock)
            {
                _isOn = true;
                Connection = connection;
            }
        }

        /// <summary>Switches off: the screen, open message boxes and pending reads are gone.</summary>
        internal void PowerDown()
        {
            lock (_stateLock)
            {
                _isOn = false;
                _forms.Clear();
                _boxes.Clear();
            }
            DeviceServicesImpl.Reader.CancelReadUID();
            OrderCardImpl.CancelPending();
            CryptographyImpl.CancelPending();
        }

        // ---- screen ------------------------------------------------------------------------

        internal void PushForm(Form form)
        {
            lock (_stateLock)
            {
                _forms.Remove(form);
                _forms.Add(form);
            }
        }

        internal bool RemoveForm(Form form)
        {
            lock (_stateLock) return _forms.Remove(form);
        }

        internal bool IsShown(Form form)
        {
            lock (_stateLock) return _forms.Contains(form);
        }

        internal Form TopForm
        {
            get { lock (_stateLock) return _forms.Count > 0 ? _forms[_forms.Count - 1] : null; }
        }

        internal OpenMessageBox TopMessageBox
        {
            get { lock (_stateLock) return _boxes.Count > 0 ? _boxes[_boxes.Count - 1] : null; }
        }

        internal void ShowMessageBox(OpenMessageBox box)
        {
            lock (_stateLock) _boxes.Add(box);
            Changed();
        }

        internal void CloseMessageBox(OpenMessageBox box, MessageBoxCloseReason reason)
        {
            lock (_stateLock) _boxes.Remove(box);
            if (box.Callback != null) box.Callback(reason, box.State);
        }

        /// <summary>The screen changed. On the handheld's thread the top is printed when the work
        /// item ends; from another thread it is printed now.</summary>
        internal void Changed()
        {
            if (!OnOwnThread) PrintTop(false);
        }

        internal string Head
        {
            get { return "[" + _serial + "] "; }
        }

        private List<string> RenderTop()
        {
            List<string> lines = new List<string>();
            lock (_stateLock)
            {
                if (!_isOn)
                {
                    lines.Add(Head + "(off)");
                }
                else if (_boxes.Count > 0)
                {
                    OpenMessageBox box = _boxes[_boxes.Count - 1];
                    lines.Add(Head + "MessageBox");
                    lines.Add("  text: " + Widget.Escape(box.Text));
                    lines.Add("  buttons: " + box.Buttons);
                }
                else if (_forms.Count == 0)
                {
                    lines.Add(Head + "(no form)");
                }
                else
                {
                    Form top = _forms[_forms.Count - 1];
                    Form below = _forms.Count > 1 ? _forms[_forms.Count - 2] : null;
                    top.Render(lines, Head, below);
                }
            }
            return lines;
        }

        /// <summary>Prints the top of the screen, unless it is the block printed last (force: always).</summary>
        internal void PrintTop(bool force)
        {
            List<string> lines = RenderTop();
            string block = string.Join("\n", lines.ToArray());
            lock (_manager.OutputLock)
            {
                if (!force && block == _lastBlock) return;
                _lastBlock = block;
                _manager.WriteLines(this, lines);
            }
        }

        // ---- output ------------------------------------------------------------------------

        /// <summary>One output line for this handheld.</summary>
        internal void Say(string text)
        {
            Write(new List<string> { Head + Widget.Escape(text) });
        }

        internal void Progress(int percent)
        {
            Say("progress " + percent + "%");
        }

        /// <summary>Prints lines as one block.</summary>
        internal void Write(List<string> lines)
        {
            lock (_manager.OutputLock) _manager.WriteLines(this, lines);
        }

        /// <summary>Called by the manager under its output lock.</summary>
        internal void AddToTranscript(string line)
        {
            _transcript.Add(line);
        }

        internal string[] Transcript()
        {
            lock (_manager.OutputLock) return _transcript.ToArray();
        }
    }
}
