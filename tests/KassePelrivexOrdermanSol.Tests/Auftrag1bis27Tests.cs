using Xunit;

namespace KassePelrivexOrdermanSol.Tests
{
    public class Auftrag1bis27Tests : Kassenlauf
    {
        [Fact]
        public void JaNeinBoxAntwortetYundN()
        {
            Kasse("MBOX-YN-Q", "Wirklich stornieren?", "Frage");
            Assert.Contains("Wirklich stornieren?", Bildschirm());
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "Y" }, Antwort());

            Kasse("MBOX-YN-W", "Noch einmal?", "Achtung");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "N" }, Antwort());
        }
    }
}
