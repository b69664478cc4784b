// Stand-in for the handheld driver ORDERMAN.OmanDRV, written from the program's callers (src/),
// not the real library.
//
// Forms on the handheld: Form (controls from the layout file named by GetResourceFormName(),
// bound to the derived form's fields), PopupForm, the driver's MessageBox, and the nested
// DeviceService base types that frmOC reaches as DeviceService.X.

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using ORDERMAN.OmanDRV.Hermes.Data;

namespace ORDERMAN.OmanDRV.Hermes.Forms
{
    /// <summary>
    /// A screen of the handheld. The constructor reads &lt;Resources.Init path&gt;/&lt;GetResourceFormName()&gt;.xml,
    /// creates its controls and puts each into the derived form's private field of the same name.
    /// Lifecycle: OnLoad and OnLoaded once, at the first Show(); OnShown and Shown on every Show();
    /// Hide() keeps the form (Hidden); Destroy() ends it (OnDestroying, Destroying).
    /// </summary>
    public class Form : HermesObject
    {
        /// <summary>Width of the handheld's screen in pixels.</summary>
        private const int ScreenWidth = 272;

        internal readonly Handheld Handheld;
        internal readonly List<Widget> Controls = new List<Widget>();
        private readonly string _formName;
        private bool _loaded;
        private bool _destroyed;
        private bool _enabled = true;
        private bool _visible = true;

        public Form(IHermesDevice device)
        {
            Handheld = Handheld.From(device);
            Device = device;
            string resourceName = GetResourceFormName();
            _formName = string.IsNullOrEmpty(resourceName) ? GetType().Name : resourceName;
            if (!string.IsNullOrEmpty(resourceName))
                LoadLayout(resourceName);
        }

        public event EventHandler Shown;
        public event EventHandler Hidden;
        public event EventHandler PostbackComplete;
        public event EventHandler Destroying;

        public IHermesDevice Device { get; private set; }

        /// <summary>A disabled form takes no taps, rows or typing from the device console.</summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public int Width
        {
            get { return ScreenWidth; }
        }

        internal string FormName
        {
            get { return _formName; }
        }

        /// <summary>Name of the layout file; null or empty means the form has no layout.</summary>
        protected virtual string GetResourceFormName()
        {
            return null;
        }

        protected virtual void OnLoad() { }

        protected virtual void OnLoaded() { }

        protected virtual void OnShown() { }

        protected virtual void OnDestroying() { }

        /// <summary>Puts the form on top of the handheld's screen.</summary>
        public void Show()
        {
            if (_destroyed)
            {
                Handheld.Say(_formName + ": Show() after Destroy() ignored");
                return;
            }
            Handheld.PushForm(this);
            if (!_loaded)
            {
                _loaded = true;
                OnLoad();
                OnLoaded();
            }
            // OnLoad may have hidden or destroyed the form already.
            if (Handheld.IsShown(this))
            {
                OnShown();
                EventHandler shown = Shown;
                if (shown != null) shown(this, EventArgs.Empty);
            }
            Handheld.Changed();
        }

        /// <summary>Takes the form off the screen; it is kept and can be shown again.</summary>
        public void Hide()
        {
            if (Handheld.RemoveForm(this))
            {
                EventHandler hidden = Hidden;
                if (hidden != null) hidden(this, EventArgs.Empty);
            }
            Handheld.Changed();
        }

        /// <summary>Ends the form.</summary>
        public void Destroy()
        {
            if (_destroyed) return;
            _destroyed = true;
            OnDestroying();
            EventHandler destroying = Destroying;
            if (destroying != null) destroying(this, EventArgs.Empty);
            Handheld.RemoveForm(this);
            Handheld.Changed();
        }

        /// <summary>Sends the typed texts to the PC; PostbackComplete follows on the handheld's thread.</summary>
        public void DoPostback()
        {
            Handheld.Enqueue(RaisePostbackComplete);
        }

        internal void RaisePostbackComplete()
        {
            EventHandler postback = PostbackComplete;
            if (postback != null) postback(this, EventArgs.Empty);
        }

        internal void Register(Widget widget)
        {
            Controls.Add(widget);
        }

        // ---- layout ----------------------------------------------------------------------

        private void LoadLayout(string resourceName)
        {
            string folder = Handheld.ResourcesImpl.Folder;
            string path = (folder ?? "") + "/" + resourceName + ".xml";
            if (folder == null || !File.Exists(path))
            {
                Handheld.Say("layout missing: " + path + (folder == null ? " (Resources.Init was not called)" : ""));
                return;
            }
            XDocument doc;
            try
            {
                doc = XDocument.Load(path);
            }
            catch (Exception ex)
            {
                Handheld.Say("layout " + path + " unreadable: " + ex.Message);
                return;
            }
            foreach (XElement element in doc.Root.Descendants())
            {
                string name = (string)element.Attribute("name");
                Widget widget = CreateWidget(element.Name.LocalName, name);
                if (widget == null)
                {
                    Handheld.Say("layout " + resourceName + ": unknown control type " + element.Name.LocalName);
                    continue;
                }
                ApplyAttributes(widget, element, resourceName);
                Bind(widget, resourceName);
            }
        }

        private Widget CreateWidget(string type, string name)
        {
            switch (type)
            {
                case "Label": return new Label(this, name);
                case "Button": return new Button(this, name);
                case "ToggleButton": return new ToggleButton(this, name);
                case "Textbox": return new Textbox(this, name);
                case "List": return new List(this, name);
                case "Panel": return new Panel(this, name);
                case "Keyboard": return new Keyboard(this, name);
                case "TabWidget": return new TabWidget(this, name);
                case "ProgressBar": return new ProgressBar(this, name);
                case "SignatureBox": return new SignatureBox(this, name);
                default: return null;
            }
        }

        private void ApplyAttributes(Widget widget, XElement element, string resourceName)
        {
            string text = (string)element.Attribute("text");
            if (text != null && widget is TextWidgetBase)
                ((TextWidgetBase)widget).Text = text;
            if (string.Equals((string)element.Attribute("visible"), "false", StringComparison.OrdinalIgnoreCase))
                widget.Visible = false;
            if (string.Equals((string)element.Attribute("enabled"), "false", StringComparison.OrdinalIgnoreCase))
                widget.IsEnabled = false;
            string tag = (string)element.Attribute("tag");
            if (tag != null)
                widget.TagValue = tag;
            // postback="true": the button sends the typed texts to the form (PostbackComplete).
            if (string.Equals((string)element.Attribute("postback"), "true", StringComparison.OrdinalIgnoreCase) && widget is Button)
                ((Button)widget).Postback = true;

            string definition = (string)element.Attribute("definition");
            if (definition != null && widget is List)
            {
                RecordDefinition found = Handheld.ResourcesImpl.FindDefinition(definition);
                if (found == null)
                    Handheld.Say("layout " + resourceName + ": record definition " + definition + " not found");
                ((List)widget).Group.Definition = found;
            }
            string layers = (string)element.Attribute("layers");
            if (layers != null && widget is Keyboard)
                ((Keyboard)widget).Layers.AddNames(layers.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            string pages = (string)element.Attribute("pages");
            if (pages != null && widget is TabWidget)
            {
                int count;
                if (int.TryParse(pages, out count))
                    ((TabWidget)widget).Pages.AddPages(count);
                else
                    Handheld.Say("layout " + resourceName + ": pages=\"" + pages + "\" is not a number");
            }
        }

        /// <summary>Puts the control into the derived form's instance field of the same name.</summary>
        private void Bind(Widget widget, string resourceName)
        {
            if (string.IsNullOrEmpty(widget.Name)) return;
            for (Type type = GetType(); type != null && type.Assembly != typeof(Form).Assembly; type = type.BaseType)
            {
                FieldInfo field = type.GetField(widget.Name,
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field == null) continue;
                if (field.FieldType.IsAssignableFrom(widget.GetType()))
                    field.SetValue(this, widget);
                else
                    Handheld.Say("layout " + resourceName + ": field " + widget.Name + " is a " + field.FieldType.Name
                        + ", the layout makes a " + widget.GetType().Name);
                return;
            }
        }

        // ---- device console ----------------------------------------------------------------

        /// <summary>Name of a control as the console shows it: its layout name, else the name of the
        /// form field holding it, else type name and number.</summary>
        internal string DisplayName(Widget widget)
        {
            if (!string.IsNullOrEmpty(widget.Name)) return widget.Name;
            if (widget.FieldName == null)
            {
                for (Type type = GetType(); type != null && widget.FieldName == null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (!field.FieldType.IsAssignableFrom(widget.GetType())) continue;
                        if (ReferenceEquals(field.GetValue(this), widget))
                        {
                            widget.FieldName = field.Name;
                            break;
                        }
                    }
                }
            }
            if (widget.FieldName != null) return widget.FieldName;
            int number = 0;
            foreach (Widget other in Controls)
            {
                if (other.GetType() == widget.GetType() && string.IsNullOrEmpty(other.Name)) number++;
                if (ReferenceEquals(other, widget)) break;
            }
            return widget.GetType().Name + number;
        }

        internal Widget FindControl(string name)
        {
            foreach (Widget widget in Controls)
                if (DisplayName(widget) == name) return widget;
            return null;
        }

        internal void Render(List<string> lines, string head, Form below)
        {
            string header = head + _formName;
            if (this is PopupForm && below != null) header += " (popup over " + below.FormName + ")";
            if (!_enabled) header += " (disabled)";
            if (!_visible)
            {
                lines.Add(header + " (not visible)");
                return;
            }
            lines.Add(header);
            foreach (Widget widget in Controls)
                if (widget.Visible)
                    widget.Render(lines, DisplayName(widget));
        }

        /// <summary>Refusal text when the console may not touch this control, else null.</summary>
        internal string Refusal(Widget widget, string name)
        {
            if (!_enabled) return "form " + _formName + " is disabled";
            if (!widget.Visible) return name + " is hidden";
            if (!widget.IsEnabled) return name + " is disabled";
            return null;
        }

        internal void ConsoleTap(string name)
        {
            Widget widget = FindControl(name);
            if (!(widget is Button) && !(widget is ToggleButton))
            {
                Handheld.Say("tap refused: " + _formName + " has no button " + name);
                return;
            }
            string refusal = Refusal(widget, name);
            if (refusal != null)
            {
                Handheld.Say("tap refused: " + refusal);
                return;
            }
            if (widget is ToggleButton)
            {
                ToggleButton toggle = (ToggleButton)widget;
                toggle.Checked = !toggle.Checked;
                toggle.RaiseClick();
            }
            else
            {
                ((Button)widget).RaiseClick();
                if (((Button)widget).Postback)
                    RaisePostbackComplete();
            }
        }

        internal void ConsoleRow(string name, int index, int cell)
        {
            List list = FindControl(name) as List;
            if (list == null)
            {
                Handheld.Say("row refused: " + _formName + " has no list " + name);
                return;
            }
            string refusal = Refusal(list, name);
            if (refusal != null)
            {
                Handheld.Say("row refused: " + refusal);
                return;
            }
            List<ListItem> rows = list.VisibleRows(null);
            if (index < 0 || index >= rows.Count)
            {
                Handheld.Say("row refused: " + name + " has " + rows.Count + " rows");
                return;
            }
            list.RaiseCellButtonClick(new ListCellButtonClickEventArgs(rows[index], cell, System.Drawing.Point.Empty));
        }

        internal void ConsoleText(string name, string value)
        {
            Textbox box = FindControl(name) as Textbox;
            if (box == null)
            {
                Handheld.Say("text refused: " + _formName + " has no textbox " + name);
                return;
            }
            string refusal = Refusal(box, name);
            if (refusal != null)
            {
                Handheld.Say("text refused: " + refusal);
                return;
            }
            if (box.MaxLength > 0 && value.Length > box.MaxLength)
                value = value.Substring(0, box.MaxLength);
            box.Text = value;
        }

        internal void ConsoleSign(List<System.Drawing.Point> stroke)
        {
            SignatureBox signature = null;
            foreach (Widget widget in Controls)
            {
                signature = widget as SignatureBox;
                if (signature != null) break;
            }
            if (signature == null)
            {
                Handheld.Say("sign refused: " + _formName + " has no signature box");
                return;
            }
            string refusal = Refusal(signature, DisplayName(signature));
            if (refusal != null)
            {
                Handheld.Say("sign refused: " + refusal);
                return;
            }
            signature.AddStroke(stroke);
        }
    }

    /// <summary>A form that lies on top of the one below without hiding it.</summary>
    public class PopupForm : Form
    {
        public PopupForm(IHermesDevice device)
            : base(device)
        {
        }
    }

    public enum TextboxMode
    {
        Password = 1
    }

    public enum HorizontalAlignment
    {
        Left,
        Right
    }

    public enum MessageBoxButtons
    {
        OK,
        OKCancelWide
    }

    public enum MessageBoxCloseReason
    {
        Ok,
        Cancel,
        Yes,
        No,
        Left,
        Button1Selected
    }

    public delegate void MessageBoxCallback(MessageBoxCloseReason reason, object state);

    /// <summary>The driver's message box: shown on top of the handheld's forms until the console
    /// closes it (tap SERIAL REASON); Show returns at once.</summary>
    public static class MessageBox
    {
        public static void Show(IHermesDevice device, string text)
        {
            Show(device, text, MessageBoxButtons.OK, null, null);
        }

        public static void Show(IHermesDevice device, string text, MessageBoxButtons buttons, object state, MessageBoxCallback callback)
        {
            Handheld.From(device).ShowMessageBox(new OpenMessageBox(text, buttons, state, callback));
        }
    }

    internal sealed class OpenMessageBox
    {
        internal readonly string Text;
        internal readonly MessageBoxButtons Buttons;
        internal readonly object State;
        internal readonly MessageBoxCallback Callback;

        internal OpenMessageBox(string text, MessageBoxButtons buttons, object state, MessageBoxCallback callback)
        {
            Text = text ?? "";
            Buttons = buttons;
            State = state;
            Callback = callback;
        }
    }

    /// <summary>
    /// Base types of the NFC types in namespace ORDERMAN.OmanDRV.Hermes.DeviceService. frmOC names
    /// them DeviceService.X while importing only Hermes, Hermes.Forms and Hermes.Ordercard, so a
    /// type DeviceService must be reachable there; the canonical types derive from these.
    /// </summary>
    public static class DeviceService
    {
        public interface INFC
        {
            event ORDERMAN.OmanDRV.Hermes.DeviceService.NFCReadUIDFinishedEventHandler ReadUIDFinished;

            /// <summary>Starts a read; the console line `nfc SERIAL UID` completes it.</summary>
            void ReadUID(byte timeoutSeconds);

            /// <summary>Drops the pending read; no event follows.</summary>
            void CancelReadUID();
        }

        public class NFCReadUIDFinishedEventArgs : EventArgs
        {
            internal NFCReadUIDFinishedEventArgs(ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult result,
                ORDERMAN.OmanDRV.Hermes.DeviceService.NFCTag[] tags)
            {
                Result = result;
                Tags = tags;
            }

            public ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult Result { get; private set; }

            public ORDERMAN.OmanDRV.Hermes.DeviceService.NFCTag[] Tags { get; private set; }
        }

        public class NFCTag
        {
            internal NFCTag(byte[] uid)
            {
                UID = uid;
            }

            public byte[] UID { get; private set; }
        }

        /// <summary>The result names frmOC uses, as constants of the one ReadNFCResult enum.</summary>
        public static class ReadNFCResult
        {
            public const ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult Success = ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult.Success;
            public const ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult Cancel = ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult.Cancelled;
            public const ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult IOError = ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult.IoError;
            public const ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult NfcTestActive = ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult.Testmode;
            public const ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult Timeout = ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult.Timeout;
        }
    }
}
