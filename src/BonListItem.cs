/*
 * Holds one booking-list entry: an article index and name, three position strings and a Beilage
 * flag. The three constructors fill it differently. Only the four-argument one works out the
 * Beilage flag, the linked main position and the cancel position from a cTipos record; the others
 * leave some of these fields unset.
 */
using System;

namespace KassePelrivexOrdermanSol
{
    public class BonListItem
    {
        private int _index;
        private string _bezeichnung;
        private string _listPos;
        private string _stornoPos;
        private string _beilTischpos;
        /// <summary>
        /// Starts false. Only the four-argument constructor can set it true; the other constructors
        /// leave it false unless the setter is used.
        /// </summary>
        private bool _isBeilage = false;


        /// <summary>
        /// Gets/sets artikel database index
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Gets/sets artikel name
        /// </summary>
        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set { _bezeichnung = value; }
        }

        /// <summary>
        /// Gets/sets list position
        /// </summary>
        public string ListPos
        {
            get { return _listPos; }
            set { _listPos = value; }
        }

        /// <summary>
        /// Gets/sets storno position
        /// </summary>
        public string StornoPos
        {
            get { return _stornoPos; }
            set { _stornoPos = value; }
        }

        /// <summary>
        /// Gets/sets beilage tisch position
        /// </summary>
        public string BeilTischpos
        {
            get { return _beilTischpos; }
            set { _beilTischpos = value; }
        }

        ///<summary>
        /// Is true if tipos pos is beilage 
        /// </summary>
        public bool IsBeilage
        {
            get { return _isBeilage; }
            set { _isBeilage = value; }
        }

        public BonListItem(int index, string bezeichnung)
        {
            _index = index;
            _bezeichnung = bezeichnung;
            // Uses "00000" as the default list position, the same value the four-argument
            // constructor tests PosBeil against. StornoPos and BeilTischpos stay null here.
            _listPos = "00000";
        }

        public BonListItem(int index, string bezeichnung, string tipos, cTipos ctipos)
        {
            _index = index;
            _bezeichnung = bezeichnung;
            _listPos = tipos;
            _isBeilage = false;
            // A non-null record whose PosBeil is not "00000" marks the entry as Beilage and stores
            // the record's PosHaupt as its table position. For example, PosBeil "00012" gives
            // IsBeilage true. Otherwise BeilTischpos is set to empty, not left null.
            if (ctipos != null && ctipos.PosBeil != "00000")
            {
                _isBeilage = true;
                _beilTischpos = ctipos.PosHaupt;
            }
            else
                _beilTischpos = string.Empty;

            // With no record, the cancel position falls back to the given tipos string. With a
            // record, it uses PosHaupt, so the cancel position follows the record's main position.
            if (ctipos == null)
                _stornoPos = tipos;
            else
                _stornoPos = ctipos.PosHaupt;
        }

        public BonListItem(int index, string bezeichnung, cTipos tipos)
        {
            _index = index;
            _bezeichnung = bezeichnung;
            // ListPos comes from the record's PosHaupt. tipos must not be null, because PosHaupt
            // is read directly. StornoPos and BeilTischpos stay null and IsBeilage stays false.
            _listPos = tipos.PosHaupt;
        }
    }
}
