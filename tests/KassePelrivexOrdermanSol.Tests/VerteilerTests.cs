/*
 * Tests the dispatcher with the program's log: an unknown instruction only leaves a log line, and
 * a handheld that is off or not mapped to any workstation gets no answer file. Each test hooks the
 * static WriteLog.LogFileEvent and unhooks it in finally, so later tests do not keep writing into
 * this instance's list.
 */
using System.Collections.Generic;
using Xunit;

namespace KassePelrivexOrdermanSol.Tests
{
    public class VerteilerTests : Kassenlauf
    {
        private List<string> _log = new List<string>();

        /// <summary>
        /// The list is locked because the log event may be raised on another thread than the one
        /// running the asserts.
        /// </summary>
        private void Mitschreiben(object o, LogFileArgs e)
        {
            lock (_log) _log.Add(e.ToString());
        }

        [Fact]
        public void AnweisungOhneZeileWirdProtokolliertUndDieNaechsteGeht()
        {
            WriteLog.LogFileEvent += Mitschreiben;
            try
            {
                // No handler exists for this instruction, so no answer file comes. The following
                // TESTORDERMANEXE still gets "OK".
                Kasse("SHOW-DBOXUNBEKANNT", "1");
                Assert.True(KeineAntwort());
                Assert.Contains(_log, z => z.Contains("SHOW-DBOXUNBEKANNT"));

                Kasse("TESTORDERMANEXE");
                Assert.Equal(new[] { "OK" }, Antwort());
            }
            finally
            {
                WriteLog.LogFileEvent -= Mitschreiben;
            }
        }

        [Fact]
        public void AusgeschaltetesUndNichtZugeordnetesGeraetBekommtNichts()
        {
            WriteLog.LogFileEvent += Mitschreiben;
            try
            {
                Konsole("off 1001");
                Konsole("on 2002");
                // The ini maps only 1001, so 2002 is logged as not assigned to any workstation.
                Assert.Contains(_log, z => z.Contains("2002") && z.Contains("keinem Arbeitsplatz"));
                Kasse("TESTORDERMANEXE");
                Assert.True(KeineAntwort());
            }
            finally
            {
                WriteLog.LogFileEvent -= Mitschreiben;
                // Restores the device state that Kassenlauf set up, and that its Dispose turns off
                // again.
                Konsole("off 2002");
                Konsole("on 1001");
            }
        }
    }
}
