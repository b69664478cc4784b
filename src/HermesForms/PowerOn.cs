/*
 * A Hermes form that downloads the device's resources once loaded, showing progress in a header
 * label and a progress bar, then requests the resource checksum and saves it to a per-device text
 * file. OnLoad must create the label and bar before OnLoaded starts the download, because
 * UpdateProgress and the log callbacks write to them. The checksum request sits in a finally
 * block, so it runs whether or not the download throws. The constructor fixes a path for
 * downloading logs, and that download reports its progress and completion through the same header
 * label.
 */
using System;
using System.Windows.Forms;
using ORDERMAN.OmanDRV.Hermes;

namespace KassePelrivexOrdermanSol.HermesForms
{
    class PowerOn: ORDERMAN.OmanDRV.Hermes.Forms.Form
    {

        private ORDERMAN.OmanDRV.Hermes.IHermesDevice _device;

        private ORDERMAN.OmanDRV.Hermes.Forms.ProgressBar _pBar;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label _lblHeader;
        private string filename = "logfile.zip";
        private bool _downloadlogs = false;
        private bool logsnotcompleted = false;

        public PowerOn(ORDERMAN.OmanDRV.Hermes.IHermesDevice device,bool downloadlogs):base(device)
        {
            _device = device;
            _downloadlogs = downloadlogs;
            // Replaces the default name with a path built from the serial number and the
            // construction time; the time format uses hyphens rather than colons, which Windows
            // file names cannot contain.
            filename = "c:\\mfserver\\devicelogs_"+_device.SerialNumber.ToString()+"_"+DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")+".zip";
        }

		protected override void OnLoad()
		{
			_lblHeader = new ORDERMAN.OmanDRV.Hermes.Forms.Label(this);
            _lblHeader.Width = 272;
			
            _pBar = new ORDERMAN.OmanDRV.Hermes.Forms.ProgressBar(this);
            _pBar.Top = 400;
            _pBar.Width = 272;
		}
        private void RequestNewChecksums()
        {
            _device.Resources.GetChecksum(new ORDERMAN.OmanDRV.Hermes.FileIO.ChecksumCallback(ResChecksumReceived));
        }

        /// <summary>
        /// Overwrites the file with the checksum as decimal text and a newline. A failed write is
        /// logged.
        /// </summary>
        private void SaveChkSum(string filename, int reschk)
        {
            try
            {
                
                System.IO.StreamWriter sw = new System.IO.StreamWriter(filename, false);
                sw.WriteLine(reschk.ToString());
                sw.Close();
            }
            catch (System.Exception excep)
            {
                WriteLog.WriteLogFile(new LogFileArgs("SaveChkSum", excep.Message, "PowerOn"));
            }
        }

        private void UpdateProgress(int percent)
        {
            // For 42 the label reads Sync 42 in progress and the bar moves to 42; at 100 or more
            // both keep their last values, but Transmit still runs on every call.
            if (percent < 100)
            {
                _lblHeader.Text = "Sync " + percent.ToString() + " in progress";
                _pBar.Value = percent;
            }
            
            _device.Transmit();
        }

        private void ResChecksumReceived(int checksum)
        {
            string absfilename = clsVariablen.GetPathMfserver + _device.SerialNumber.ToString() + "RES.txt";
            //Daten sollen im Programmordner stehen
            absfilename = System.Environment.CurrentDirectory + "\\Resources\\Sol\\" + _device.SerialNumber.ToString() + "RES.txt";
            // The file goes under Resources\Sol below the process's current directory at this
            // moment, so its location can vary; serial 1234 yields 1234RES.txt.
            SaveChkSum(absfilename, checksum);
        }

        /// <summary>
        /// The cast throws InvalidCastException for a device that does not implement ISol; both
        /// callback state arguments are passed as null.
        /// </summary>
        private void DownloadLogsFromConnectedDevice(ORDERMAN.OmanDRV.Hermes.IHermesDevice device)
        {
            ((ORDERMAN.OmanDRV.Hermes.ISol)device).FileIO.DownloadLogs(filename, 
                new ORDERMAN.OmanDRV.Hermes.FileIO.CopyFileCallback(CompleteCallback), null, 
                new ORDERMAN.OmanDRV.Hermes.FileIO.ProgressCallback(ProgressCallback), null);
        }

        private void ProgressCallback(object arg,int percent)
        {
            _lblHeader.Text = percent.ToString() + " % downloading Logfiles";   
        }

        private void CompleteCallback(object arg)
        {
            logsnotcompleted = false;
            _lblHeader.Text = "Successfully downloaded logs";
        }

		
        protected override void OnLoaded()
		{
            try
            {
                // A download failure is only logged, so the form stays open and the checksum step
                // in finally still follows.
                _device.Resources.Download(new ORDERMAN.OmanDRV.Hermes.Resources.ProgressDelegate(UpdateProgress));
            }
            catch (System.Exception excep)
            {
                WriteLog.WriteLogFile(new LogFileArgs("PowerOn", excep.Message, "DeviceApp"));
            }
            finally
            {
                _device.Resources.GetChecksum(new ORDERMAN.OmanDRV.Hermes.FileIO.ChecksumCallback(ResChecksumReceived));
            }
		}
    }
}
