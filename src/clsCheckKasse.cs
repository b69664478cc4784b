/*
 * Starts the register program for a workstation, but only when that workstation's marker file can
 * be opened for reading and writing. It launches the program from c:\wkckasse when that folder
 * exists and from the configured register path otherwise. During the start the working directory
 * is switched to the register path.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace KassePelrivexOrdermanSol
{
    class clsCheckKasse
    {
        public static void StartKasseIfNotRunning(String ws)
        {
            string savepath = string.Empty;
            string filenameBew = string.Empty;
            filenameBew = clsVariablen.GetPathOfWS(ws) + "prstart.bew";
            string path = clsVariablen.GetPathOfKasse(false) + "kassa.exe";

            try
            {
                // File.Open with FileMode.Open throws an IOException when the file is missing
                // (FileNotFoundException derives from it) and when another process holds it
                // without sharing; the empty catch below then skips the start silently.
                FileStream f = File.Open(filenameBew, FileMode.Open, FileAccess.ReadWrite);
                f.Close();
                // With the folder present, it is also passed as a second argument, so ws "3" gives
                // the arguments "3 c:\wkckasse".
                if (Directory.Exists("c:\\wkckasse"))
                {
                    savepath = System.Environment.CurrentDirectory;
                    // Process.Start runs with the register folder as the current directory, and
                    // the saved directory is put back straight after.
                    Environment.CurrentDirectory = clsVariablen.GetPathOfKasse(true);
                    path = "c:\\wkckasse\\kassa.exe";
                    Process.Start(path, ws + " c:\\wkckasse");
                    Environment.CurrentDirectory = savepath;
                }
                else
                {
                    savepath = System.Environment.CurrentDirectory;
                    Environment.CurrentDirectory = clsVariablen.GetPathOfKasse(true);
                    Process.Start(path, ws);
                    Environment.CurrentDirectory = savepath;
                }
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(),
                       new LogFileArgs(ex, "StartKasseIfNotRunning", ex.Message, "clsCheckKasse"));
            }
            finally
            {
                // A failed start leaves the saved directory restored too.
                if (savepath.Length > 0) Environment.CurrentDirectory = savepath;
            }
        }     
        
    }  
}
