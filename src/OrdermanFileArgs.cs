/*
 * Event data carrying a text, a direction and a workstation name, each readonly and fixed by the
 * constructor.
 */
using System;

namespace KassePelrivexOrdermanSol
{
    public class OrdermanFileArgs : EventArgs
    {
        public readonly string Text;
        public readonly string Direction;
        public readonly string WS;
        public OrdermanFileArgs(string s, string dir, string ws)
        {
            Text = s;
            Direction = dir;
            WS = ws;
        }
    }
}
