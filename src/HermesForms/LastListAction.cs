/*
 * Holds a kind string together with either a sparte string or an index; the index constructor sets
 * sparte to empty, the other leaves index at zero.
 */
using System;

namespace KassePelrivexOrdermanSol.HermesForms
{
    public class LastListAction
    {
        public String art;
        public String sparte;
        public int index;

        public LastListAction(String art, String sp)
        {
            this.art = art;
            this.sparte = sp;
        }

        public LastListAction(String art, int index)
        {
            this.art = art;
            this.sparte = String.Empty;
            this.index = index;
        }

    }
}
