using System.IO;
using Xunit;

namespace KassePelrivexOrdermanSol.Tests
{
    public class Auftrag29bis43Tests : Kassenlauf
    {
        private void Zeige()
        {
            System.Console.WriteLine(Bildschirm());
        }

        [Fact]
        public void ZimmerWahl()
        {
            File.WriteAllLines(Path.Combine(Ordner, "om", "kazi.txt"), new[] { "Zeller|3|x|x|0", "Adam|12.5|x|x|7", "Huber|20|x|x|4" }, Ansi);
            Kasse("SHOW-DBOXBUDISP", "0Z1");
            Zeige();
            Konsole("tap 1001 btnOK");
            Assert.True(KeineAntwort());
            Konsole("tap 1001 btnRefresh");
            Zeige();
            Konsole("row 1001 lstZimmer 0");
            Konsole("tap 1001 btnOK");
            Zeige();
            Assert.Equal(new[] { "  12.5|0007|" }, Antwort());
        }
    }
}
