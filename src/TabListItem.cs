/*
 * Turns one delimited text entry into a tab descriptor: the shared helper `clsHelpFunc.SplittData`
 * splits the input, and the first piece becomes `Bezeichnung`. The number of remaining pieces
 * picks `Art`: none gives `Alle`, one gives `Sparte`, and several give `Sparten`. When `Art` is
 * `Sparte` or `Sparten`, the values are also copied into `HashSparte` and `ListSparteOrig`. Null
 * or empty input gives an invisible `KeineDaten` item. The two constructors differ only in how
 * `Index` is set.
 */
namespace KassePelrivexOrdermanSol
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class TabListItem
    {
        private string _sparte;
        private string _index;
        /// <summary>
        /// Each key is also its own value, so the table serves only for duplicate checks. It stays
        /// null for `Alle` and `KeineDaten` items, or when filling it threw.
        /// </summary>
        private Hashtable hashSparte;
        /// <summary>
        /// Holds the same values as `hashSparte`, but kept in first-seen order, which a `Hashtable`
        /// does not preserve.
        /// </summary>
        private List<string> listSparteOrig;
        private bool _isVisible;
        private string _bezeichnung;
        private TabListArt _art;

        public string Sparte
        {
            get
            {
                return this._sparte;
            }

            set
            {
                this._sparte = value;
            }
        }

        public string Index
        {
            get
            {
                return this._index;
            }

            set
            {
                this._index = value;
            }
        }

        public Hashtable HashSparte
        {
            get
            {
                return this.hashSparte;
            }

            set
            {
                this.hashSparte = value;
            }
        }

        public List<string> ListSparteOrig
        {
            get
            {
                return this.listSparteOrig;
            }

            set
            {
                this.listSparteOrig = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                return this._isVisible;
            }

            set
            {
                this._isVisible = value;
            }
        }

        public string Bezeichnung
        {
            get
            {
                return this._bezeichnung;
            }

            set
            {
                this._bezeichnung = value;
            }
        }

        public TabListArt Art
        {
            get
            {
                return this._art;
            }

            set
            {
                this._art = value;
            }
        }

        /// <summary>
        /// Starts at 1 because element 0 is the label. For example, items {"X","a","b","a"} give
        /// the list ["a","b"]; the second "a" is skipped because the table already contains it.
        /// </summary>
        private void AddSpartenToTable(string[] data)
        {
            try
            {
                this.hashSparte = new Hashtable();
                this.listSparteOrig = new List<string>();

                for (int i = 1; i < data.GetLength(0); i++)
                {
                    if (!this.hashSparte.Contains(data[i]))
                    {
                        this.hashSparte.Add(data[i], data[i]);
                        this.listSparteOrig.Add(data[i]);
                    }
                }
            }
            catch
            {
                // Only the table is cleared here; `listSparteOrig` keeps whatever was added before
                // the exception. A null element makes the `Hashtable` calls throw and ends up in
                // this branch.
                this.hashSparte = null;
            }
        }

        /// <summary>
        /// Both collections are recreated, so they end up holding exactly this one value. The
        /// `Contains` test can never find a match in the freshly created empty table.
        /// </summary>
        private void AddSpartenToTable(string data)
        {
            try
            {
                this.hashSparte = new Hashtable();
                this.listSparteOrig = new List<string>();

                if (!this.hashSparte.Contains(data))
                {
                    this.hashSparte.Add(data, data);
                    this.listSparteOrig.Add(data);
                }
            }
            catch
            {
                this.hashSparte = null;
            }
        }

        /// <summary>
        /// `Index` stays an empty string with this constructor.
        /// </summary>
        public TabListItem(string data)
        {
            this._sparte = string.Empty;
            this._isVisible = true;
            this._art = TabListArt.KeineDaten;
            this._index = string.Empty;

            // In this case `Bezeichnung` is never assigned and stays null.
            if (string.IsNullOrEmpty(data))
            {
                this._art = TabListArt.KeineDaten;
                this._isVisible = false;
            }
            else
            {
                string[] items = clsHelpFunc.SplittData(data);
                this._bezeichnung = items[0];

                int length = items.GetLength(0);
                // The piece count decides the kind; only the `Sparte` branch fills the `Sparte`
                // property.
                if (length == 1)
                {
                    this._art = TabListArt.Alle;
                }
                else if (length == 2)
                {
                    this._art = TabListArt.Sparte;
                    this._sparte = items[1];
                    this.AddSpartenToTable(this._sparte);
                }
                else if (length > 2)
                {
                    // For `Sparten`, the `Sparte` property stays empty, and callers must read the
                    // values from `HashSparte` or `ListSparteOrig`.
                    this._art = TabListArt.Sparten;
                    this.AddSpartenToTable(items);
                }
                else if (length == 0)
                {
                    this._art = TabListArt.KeineDaten;
                    this._isVisible = false;
                }
            }
        }

        /// <summary>
        /// Unlike the one-argument constructor, `_index` is not initialised up front, so it stays
        /// null when `data` is null or empty.
        /// </summary>
        public TabListItem(string data, string index)
        {
            this._sparte = string.Empty;
            this._isVisible = true;
            this._art = TabListArt.KeineDaten;

            if (string.IsNullOrEmpty(data))
            {
                this._art = TabListArt.KeineDaten;
                this._isVisible = false;
            }
            else
            {
                string[] items = clsHelpFunc.SplittData(data);
                this._bezeichnung = items[0];
                // `Index` is the given prefix followed by the label: prefix "T1" with label "Bar"
                // gives "T1Bar".
                this._index = index + this._bezeichnung;

                int length = items.GetLength(0);
                if (length == 1)
                {
                    this._art = TabListArt.Alle;
                }
                else if (length == 2)
                {
                    this._art = TabListArt.Sparte;
                    this._sparte = items[1];
                    this.AddSpartenToTable(this._sparte);
                }
                else if (length > 2)
                {
                    this._art = TabListArt.Sparten;
                    this.AddSpartenToTable(items);
                }
                else if (length == 0)
                {
                    this._art = TabListArt.KeineDaten;
                    this._isVisible = false;
                }
            }
        }
    }
}
