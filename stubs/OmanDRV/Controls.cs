// Stand-in for the handheld driver ORDERMAN.OmanDRV, written from the program's callers (src/),
// not the real library.
//
// The controls of a handheld form. Controls named in a layout file are made by Form's
// constructor; `new Label(form)` and `new ProgressBar(form)` add a control in code.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace ORDERMAN.OmanDRV.Hermes.Forms
{
    /// <summary>Base of every control: it belongs to one form and may be hidden.</summary>
    public abstract class Widget
    {
        internal readonly Form Owner;
        internal readonly string Name;
        internal string FieldName;
        internal bool IsEnabled = true;
        internal object TagValue;
        private bool _visible = true;

        internal Widget(Form owner, string name)
        {
            if (owner == null) throw new ArgumentNullException("owner");
            Owner = owner;
            Name = name;
            owner.Register(this);
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        /// <summary>Adds the control's console lines (nothing for controls without text).</summary>
        internal virtual void Render(List<string> lines, string name)
        {
        }

        internal string Suffix()
        {
            return IsEnabled ? "" : " (disabled)";
        }

        internal static string Escape(string text)
        {
            if (text == null) return "";
            return text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\\n");
        }
    }

    /// <summary>A control with a text (Label, Button, ToggleButton, Textbox).</summary>
    public abstract class TextWidgetBase : Widget
    {
        private string _text = "";

        internal TextWidgetBase(Form owner, string name)
            : base(owner, name)
        {
        }

        public string Text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }

        internal override void Render(List<string> lines, string name)
        {
            lines.Add("  " + name + ": " + Escape(Text) + Suffix());
        }
    }

    public class Label : TextWidgetBase
    {
        public Label(Form parent)
            : base(parent, null)
        {
        }

        internal Label(Form owner, string name)
            : base(owner, name)
        {
        }

        public int Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class Button : TextWidgetBase
    {
        internal Button(Form owner, string name)
            : base(owner, name)
        {
        }

        public event EventHandler Click;

        internal bool Postback;

        public object Tag
        {
            get { return TagValue; }
            set { TagValue = value; }
        }

        public bool Enabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

        /// <summary>An image from Resources.Images.</summary>
        public ORDERMAN.OmanDRV.Hermes.Resources.ResourceImage Icon { get; set; }

        internal void RaiseClick()
        {
            EventHandler click = Click;
            if (click != null) click(this, EventArgs.Empty);
        }
    }

    public class ToggleButton : TextWidgetBase
    {
        internal ToggleButton(Form owner, string name)
            : base(owner, name)
        {
        }

        public event EventHandler Click;

        public bool Checked { get; set; }

        internal void RaiseClick()
        {
            EventHandler click = Click;
            if (click != null) click(this, EventArgs.Empty);
        }

        internal override void Render(List<string> lines, string name)
        {
            lines.Add("  " + name + ": " + (Checked ? "[x] " : "[ ] ") + Escape(Text) + Suffix());
        }
    }

    /// <summary>A text entry field; the console line `text SERIAL NAME VALUE` types into it.</summary>
    public class Textbox : TextWidgetBase
    {
        private TextboxMode _mode;

        internal Textbox(Form owner, string name)
            : base(owner, name)
        {
        }

        public bool Enabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

        /// <summary>Longest text the handheld lets the user type; 0 means no limit.</summary>
        public int MaxLength { get; set; }

        public TextboxMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public HorizontalAlignment TextAlignment { get; set; }

        /// <summary>The stand-in has no input focus: the console line names the textbox.</summary>
        public void SetFocus()
        {
        }

        internal override void Render(List<string> lines, string name)
        {
            string shown = _mode == TextboxMode.Password ? new string('*', Text.Length) : Escape(Text);
            lines.Add("  " + name + ": " + shown + Suffix());
        }
    }

    public class ProgressBar : Widget
    {
        public ProgressBar(Form parent)
            : base(parent, null)
        {
        }

        internal ProgressBar(Form owner, string name)
            : base(owner, name)
        {
        }

        private int _value;

        /// <summary>0 to 100; each new value is printed as a progress line of the handheld.</summary>
        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                Owner.Handheld.Progress(value);
            }
        }

        public int Top { get; set; }

        public int Width { get; set; }
    }

    public class Panel : Widget
    {
        internal Panel(Form owner, string name)
            : base(owner, name)
        {
        }

        public int Top { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }
    }

    /// <summary>The on-screen keyboard; its layers come from the layout (layers="a,b,c").</summary>
    public class Keyboard : Widget
    {
        private readonly KeyboardLayerCollection _layers;

        internal Keyboard(Form owner, string name)
            : base(owner, name)
        {
            _layers = new KeyboardLayerCollection(this);
        }

        public KeyboardLayerCollection Layers
        {
            get { return _layers; }
        }

        internal KeyboardLayer SelectedLayer;
    }

    public class KeyboardLayerCollection : IEnumerable<KeyboardLayer>
    {
        private readonly Keyboard _keyboard;
        private readonly List<KeyboardLayer> _layers = new List<KeyboardLayer>();

        internal KeyboardLayerCollection(Keyboard keyboard)
        {
            _keyboard = keyboard;
        }

        internal void AddNames(IEnumerable<string> names)
        {
            foreach (string name in names)
                _layers.Add(new KeyboardLayer(_keyboard, name.Trim()));
        }

        public IEnumerator<KeyboardLayer> GetEnumerator()
        {
            return _layers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class KeyboardLayer
    {
        private readonly Keyboard _keyboard;

        internal KeyboardLayer(Keyboard keyboard, string name)
        {
            _keyboard = keyboard;
            Name = name;
            Enabled = true;
        }

        public string Name { get; private set; }

        public bool Enabled { get; set; }

        /// <summary>Makes this the keyboard's shown layer.</summary>
        public void Select()
        {
            _keyboard.SelectedLayer = this;
        }
    }

    /// <summary>A control with tab pages; the number of pages comes from the layout (pages="n").</summary>
    public class TabWidget : Widget
    {
        private readonly TabPageCollection _pages = new TabPageCollection();

        internal TabWidget(Form owner, string name)
            : base(owner, name)
        {
        }

        public TabPageCollection Pages
        {
            get { return _pages; }
        }

        public int SelectedIndex { get; set; }

        public int Height { get; set; }
    }

    public class TabPageCollection : IEnumerable<TabPage>
    {
        private readonly List<TabPage> _pages = new List<TabPage>();

        internal TabPageCollection()
        {
        }

        internal void AddPages(int count)
        {
            for (int i = 0; i < count; i++)
                _pages.Add(new TabPage());
        }

        public TabPage this[int index]
        {
            get { return _pages[index]; }
        }

        public IEnumerator<TabPage> GetEnumerator()
        {
            return _pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class TabPage
    {
        internal TabPage()
        {
            Text = "";
        }

        public string Text { get; set; }

        public int TabWidth { get; set; }
    }

    /// <summary>
    /// A field the guest signs in. The console line `sign SERIAL x1,y1 x2,y2 ...` adds one stroke
    /// to the first signature box of the handheld's top form.
    /// </summary>
    public class SignatureBox : Widget
    {
        private const int ImageWidth = 272;
        private const int ImageHeight = 120;
        private readonly List<Point[]> _strokes = new List<Point[]>();

        internal SignatureBox(Form owner, string name)
            : base(owner, name)
        {
        }

        public bool IsEmpty
        {
            get { lock (_strokes) return _strokes.Count == 0; }
        }

        public void Clear()
        {
            lock (_strokes) _strokes.Clear();
        }

        /// <summary>The strokes as black lines on a white 272x120 bitmap.</summary>
        public Bitmap GetImage()
        {
            Bitmap bitmap = new Bitmap(ImageWidth, ImageHeight);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Pen pen = new Pen(Color.Black, 2))
            {
                graphics.Clear(Color.White);
                lock (_strokes)
                {
                    foreach (Point[] stroke in _strokes)
                    {
                        if (stroke.Length == 1)
                            graphics.FillRectangle(Brushes.Black, stroke[0].X, stroke[0].Y, 2, 2);
                        else
                            graphics.DrawLines(pen, stroke);
                    }
                }
            }
            return bitmap;
        }

        internal void AddStroke(List<Point> points)
        {
            lock (_strokes) _strokes.Add(points.ToArray());
        }

        internal override void Render(List<string> lines, string name)
        {
            int count;
            lock (_strokes) count = _strokes.Count;
            lines.Add("  " + name + ": " + (count == 0 ? "(signature empty)" : "(signature, " + count + (count == 1 ? " stroke)" : " strokes)")) + Suffix());
        }
    }
}
