// Stand-in for the handheld driver ORDERMAN.OmanDRV, written from the program's callers (src/),
// not the real library.
//
// The list control: a group of items, each with the cells of its record definition and an
// optional child group that shows below it while the item is expanded.

using System;
using System.Collections;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes.Data;

namespace ORDERMAN.OmanDRV.Hermes.Forms
{
    public class List : Widget
    {
        private readonly ListGroup _group = new ListGroup();

        internal List(Form owner, string name)
            : base(owner, name)
        {
        }

        /// <summary>Raised when a cell of an item is tapped (console: `row SERIAL LIST INDEX [CELL]`).</summary>
        public event EventHandler<ListCellButtonClickEventArgs> CellButtonClick;

        public ListGroup Group
        {
            get { return _group; }
        }

        public int Left { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>Expands every item that has child items.</summary>
        public void Expand()
        {
            foreach (ListItem item in _group)
                item.IsExpanded = item.ChildGroup.Count > 0;
        }

        /// <summary>Collapses every item.</summary>
        public void Collapse()
        {
            foreach (ListItem item in _group)
                item.IsExpanded = false;
        }

        internal void RaiseCellButtonClick(ListCellButtonClickEventArgs e)
        {
            EventHandler<ListCellButtonClickEventArgs> handler = CellButtonClick;
            if (handler != null) handler(this, e);
        }

        /// <summary>The rows as shown: each item, then the child items of an expanded item.</summary>
        internal List<ListItem> VisibleRows(List<int> depths)
        {
            List<ListItem> rows = new List<ListItem>();
            AddRows(_group, 0, rows, depths);
            return rows;
        }

        private static void AddRows(ListGroup group, int depth, List<ListItem> rows, List<int> depths)
        {
            foreach (ListItem item in group)
            {
                rows.Add(item);
                if (depths != null) depths.Add(depth);
                if (item.IsExpanded)
                    AddRows(item.ChildGroup, depth + 1, rows, depths);
            }
        }

        internal override void Render(List<string> lines, string name)
        {
            List<int> depths = new List<int>();
            List<ListItem> rows = VisibleRows(depths);
            if (rows.Count == 0)
            {
                lines.Add("  " + name + ": (empty)" + Suffix());
                return;
            }
            for (int i = 0; i < rows.Count; i++)
            {
                ListItem item = rows[i];
                string template = string.IsNullOrEmpty(item.TemplateName) || item.TemplateName == "Default"
                    ? "" : " (" + item.TemplateName + ")";
                lines.Add(new string(' ', 2 + 2 * depths[i]) + name + "[" + i + "]: " + item.Cells.Render() + template);
            }
        }
    }

    /// <summary>The items of a list, or the child items of one item.</summary>
    public class ListGroup : IEnumerable<ListItem>
    {
        private readonly List<ListItem> _items = new List<ListItem>();

        internal ListGroup()
        {
        }

        /// <summary>Record definition of the group's items (from the layout's definition attribute).</summary>
        public RecordDefinition Definition { get; set; }

        public int Count
        {
            get { return _items.Count; }
        }

        public ListItem this[int index]
        {
            get { return _items[index]; }
        }

        public void Add(ListItem item)
        {
            if (item == null) throw new ArgumentNullException("item");
            _items.Add(item);
        }

        /// <summary>Adds the records of a record set as items.</summary>
        public void Append(RecordSet recordSet)
        {
            if (recordSet == null) throw new ArgumentNullException("recordSet");
            // The list gets rows of its own: what is changed on a row (cells, look) stays off the
            // record set the handheld keeps, so the next Append shows the records as downloaded.
            foreach (Record record in recordSet.Records)
                _items.Add(record.RowForList());
        }

        public void Clear()
        {
            _items.Clear();
        }

        public int IndexOf(ListItem item)
        {
            return _items.IndexOf(item);
        }

        public IEnumerator<ListItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>One row of a list: as many cells as its record definition has.</summary>
    public class ListItem
    {
        private readonly CellCollection _cells;
        private readonly ListGroup _childGroup = new ListGroup();

        public ListItem(RecordDefinition definition)
        {
            _cells = new CellCollection(definition);
        }

        public CellCollection Cells
        {
            get { return _cells; }
        }

        public object Tag { get; set; }

        /// <summary>Name of the look the handheld draws the row with (the console shows it).</summary>
        public string TemplateName { get; set; }

        public ListGroup ChildGroup
        {
            get { return _childGroup; }
        }

        public bool IsExpanded { get; internal set; }

        /// <summary>A copy of this item's cells, Tag and look, as a list row of its own.</summary>
        internal ListItem RowForList()
        {
            ListItem row = new ListItem(_cells.Definition);
            for (int i = 0; i < _cells.Count; i++)
                row.Cells[i].Value = _cells[i].Value;
            row.Tag = Tag;
            row.TemplateName = TemplateName;
            return row;
        }

        public void Collapse()
        {
            IsExpanded = false;
        }

        /// <summary>Scrolls the list so this item is the first one shown; the console shows all rows.</summary>
        public void FirstVisibleItem()
        {
        }
    }

    public class CellCollection
    {
        private readonly Cell[] _cells;
        private readonly RecordDefinition _definition;

        internal CellCollection(RecordDefinition definition)
        {
            _definition = definition;
            int count = definition == null ? 0 : definition.CellCount;
            _cells = new Cell[count];
            for (int i = 0; i < count; i++)
                _cells[i] = new Cell();
        }

        internal RecordDefinition Definition
        {
            get { return _definition; }
        }

        internal int Count
        {
            get { return _cells.Length; }
        }

        public Cell this[int index]
        {
            get
            {
                if (index < 0 || index >= _cells.Length)
                    throw new ArgumentOutOfRangeException("index", index,
                        "cell " + index + " does not exist: record definition "
                        + (_definition == null ? "(none)" : "'" + _definition.Name + "'") + " has " + _cells.Length + " cells");
                return _cells[index];
            }
        }

        internal string Render()
        {
            string[] texts = new string[_cells.Length];
            for (int i = 0; i < _cells.Length; i++)
                texts[i] = _cells[i].Value == null ? "" : Widget.Escape(_cells[i].Value.ToString());
            return string.Join(" | ", texts);
        }
    }

    public class Cell
    {
        internal Cell()
        {
        }

        /// <summary>A text or an image from Resources.Images.</summary>
        public object Value { get; set; }
    }

    public class ListCellButtonClickEventArgs : EventArgs
    {
        public ListCellButtonClickEventArgs(ListItem item, int cellIndex, System.Drawing.Point location)
        {
            Item = item;
            CellIndex = cellIndex;
            Location = location;
        }

        public ListItem Item { get; private set; }

        public int CellIndex { get; private set; }

        internal System.Drawing.Point Location { get; private set; }
    }
}
