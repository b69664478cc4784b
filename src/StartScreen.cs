/*
 * Shows a progress screen on a handheld device while downloading its logs to a zip file
 * asynchronously. ProcessPowerOn builds the screen and starts the download. The progress callback
 * updates a label, and the completion callback closes the form and clears the flag that
 * LogsNotCompleted reports.
 */
using System;

using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Messaging;
using ORDERMAN.OmanDRV.Devices;

namespace KassePelrivexOrdermanSol
{
    class StartScreen
    {
        IHermesDevice _device = null;
        Form _form = null;
        Label _label = null;
        public Label _labelProgress = null;
        private bool logsnotcompleted = false;

        private string logsfile = @"c:\temp\logfiles.zip";

        public StartScreen(IHermesDevice device)
        {
            _device = device;
        }

        #region Methods

        public void ProcessPowerOn(HermesManager.PowerOnEventArgs e)
        {
            // Names the file after the device serial number and the current time. For example,
            // serial 42 gives "devicelogs_42_" followed by yyyyMMdd_HHmmss and ".zip", so two
            // power-ons only share a name within the same second.
            logsfile = @"c:\mfserver\devicelogs_" + e.Device.SerialNumber.ToString() + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip";
            
            _form = new Form(_device);
            _label = new Label(_form);
            _label.Text = "Downloading logs ...";
            _label.Top = 50;
            _label.Width = _form.Width;
            _label.Height = 30;
            _labelProgress = new Label(_form);
            _labelProgress.Text = "";
            _labelProgress.Top = 100;
            _labelProgress.Width = 220;
            _labelProgress.Height = 30;
            _form.Visible = true;

            _form.Show();

            DownloadLogsFromConnectedDevice(_device);
        }

        private void DownloadLogsFromConnectedDevice(IHermesDevice device)
        {
            // The flag is set before starting the download, so a completion that fires early still
            // leaves it false. The device must implement ISol, or the cast throws.
            logsnotcompleted = true;

            // Run SOL method in async mode

            ((ISol)device).FileIO.DownloadLogs(logsfile, CompleteCallback, null, ProgressCallback, null);
        }

        /// <summary>
        /// Relies on ProcessPowerOn having created the labels. The percent is shown as given; for
        /// example, 37 gives "37 % downloding logs".
        /// </summary>
        private void ProgressCallback(object arg, int percent)
        {
            // Update progress

            _labelProgress.Text = percent.ToString() + " % downloding logs";
        }

        private void CompleteCallback(object arg)
        {
            // Update label

            _label.Text = "Successfully downloaded logs";
            _labelProgress.Visible = false;
            // The flag is cleared last, so a caller polling LogsNotCompleted sees completion only
            // after the form is destroyed.
            _form.Destroy();

            logsnotcompleted = false;
        }

        public bool LogsNotCompleted()
        {
            return logsnotcompleted;
        }

        #endregion
    }
}
