/*
 * Opens a window that lists the ini settings, the exchange-file traffic with the tills and the log
 * lines, then gets the handhelds running. The constructor prints the ini, subscribes to
 * OrdermanFilePCOM.OrdermanFileEvent and WriteLog.LogFileEvent, takes the lock file and clears the
 * old exchange files. It then creates the manager and the state and connects them. The Load event
 * starts the manager on the console streams and a 100 ms timer whose ticks call _state.Abfragen,
 * and FormClosed stops the timer and releases the lock file.
 */
using System;
using System.Windows.Forms;
using ORDERMAN.OmanDRV.Hermes;

namespace KassePelrivexOrdermanSol
{
    /// <summary>
    /// The PC window: lists the ini that was read, the exchange-file traffic with the tills
    /// (OrdermanFilePCOM.OrdermanFileEvent) and the log lines (WriteLog.LogFileEvent), starts the
    /// handheld driver's manager and polls the tills' instruction files.
    /// </summary>
    public class frmOM : Form
    {
        private ListBox _lstProtokoll;
        private HermesManager _manager;
        private OrdermanState _state;
        private Timer _timer;

        internal frmOM(clsReadIni ini)
        {
            Text = "Orderman";
            Width = 800;
            Height = 500;
            _lstProtokoll = new ListBox();
            _lstProtokoll.Dock = DockStyle.Fill;
            Controls.Add(_lstProtokoll);
            OrdermanFilePCOM.FrmOM = this;

            Zeile("INI " + clsVariablen.OrdermanIniFileName + ": PATH=" + clsVariablen.Path + " PAOM=" + clsVariablen.PathOM
                + " LOGFUNKTION=" + clsVariablen.LogFunktionON + " LOADLOGSFROMSOL=" + clsVariablen.LoadLogsFromSol);
            // WSArray can hold null slots, which are skipped here and in the cleanup loop below;
            // each other entry is also a key into HashWSOM.
            foreach (string ws in ini.WSArray)
            {
                if (ws != null)
                {
                    Zeile("INI WS" + ws + " = Orderman " + ini.HashWSOM[ws]);
                }
            }

            OrdermanFilePCOM.OrdermanFileEvent += new OrdermanFileHandler(OrdermanFilePCOM_OrdermanFileEvent);
            WriteLog.LogFileEvent += new OrdermanLogFileHandler(WriteLog_LogFileEvent);

            // The lock file taken here is released only in frmOM_FormClosed.
            clsHelpFunc.SperreFile();
            try
            {
                // If DeleteFiles fails, the error is logged and start-up continues.
                OrdermanFilePCOM.DeleteFiles();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("DeleteFiles", ex.Message, "frmOM"));
            }
            foreach (string ws in ini.WSArray)
            {
                if (ws != null)
                {
                    OrdermanFilePCOM.DeleteOMPCFile(ws);
                    if (!clsVariablen.DoNotCheckKasseStart)
                    {
                        clsCheckKasse.StartKasseIfNotRunning(ws);
                    }
                }
            }

            _manager = new HermesManager();
            _state = new OrdermanState(ini);
            // The state is connected before the timer can tick, because the timer is started only
            // in frmOM_Load.
            _state.Verbinden(_manager);
            _timer = new Timer();
            // A Windows Forms timer raises Tick on the UI thread, so Abfragen runs there.
            _timer.Interval = 100;
            _timer.Tick += new EventHandler(_timer_Tick);
            Load += new EventHandler(frmOM_Load);
            FormClosed += new FormClosedEventHandler(frmOM_FormClosed);
        }

        private void frmOM_Load(object sender, EventArgs e)
        {
            _manager.Start(Console.In, Console.Out);
            _timer.Start();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            _state.Abfragen();
        }

        private void frmOM_FormClosed(object sender, FormClosedEventArgs e)
        {
            _timer.Stop();
            clsHelpFunc.CloseSperreFile();
        }

        private void OrdermanFilePCOM_OrdermanFileEvent(object o, OrdermanFileArgs e)
        {
            // A Direction of "PC" prints "PC->OM"; any other value prints "OM->PC".
            Zeile((e.Direction == "PC" ? "PC->OM " : "OM->PC ") + "WS" + e.WS + ": " + e.Text);
        }

        private void WriteLog_LogFileEvent(object o, LogFileArgs e)
        {
            Zeile("LOG " + e.ToString());
        }

        /// <summary>
        /// Adds a line to the window; events arrive from the handhelds' threads too.
        /// </summary>
        private void Zeile(string text)
        {
            // The time is taken when the event fires, so a line passed on through BeginInvoke
            // keeps that time.
            string zeile = DateTime.Now.ToString("HH:mm:ss") + " " + text;
            // Before the window handle exists, BeginInvoke cannot be used, so the line is added
            // directly.
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(delegate { _lstProtokoll.Items.Add(zeile); }));
            }
            else
            {
                _lstProtokoll.Items.Add(zeile);
            }
        }
    }
}
