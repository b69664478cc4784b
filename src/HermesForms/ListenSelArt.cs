/*
 * Declares an internal four-member enum, ListenSelArt, whose values take the default numbering 0
 * to 3 in declaration order.
 */
namespace KassePelrivexOrdermanSol.HermesForms {
    using ORDERMAN.OmanDRV.Hermes;
    using ORDERMAN.OmanDRV.Hermes.FileIO;
    using ORDERMAN.OmanDRV.Hermes.Forms;
    using ORDERMAN.OmanDRV.Hermes.Resources;
    using ORDERMAN.OmanDRV.Special.Interop;


    enum ListenSelArt {
        Untergruppe,
        Sparte,
        Tab,
        Beilage,
    }
}
