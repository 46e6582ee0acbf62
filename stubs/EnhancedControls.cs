// Replacement for the compiler's runtime library (namespace Dbasic.EnhancedControls): the
// controls, forms, menus, timers and table that b4p.cs builds its screens from, and the event
// dispatch that runs a sub "<control's name>_<event>" from b4p.htSubs. Written from its callers in
// b4p.cs; only the members they use.
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Dbasic.EnhancedControls {
    public interface IEnhancedControl {
        void AddRunTimeEvent(string eventName, string subName);
    }
    public class CCompareNumbers {
    }
    public class CEnhancedObject {
        public Hashtable htShemotAzamim = new Hashtable();
        private Hashtable htRunTimeSubs = new Hashtable();
        private b4p b4p;
        public CEnhancedObject(b4p b4p) {
            this.b4p = b4p;
        }
        /// <summary>
        /// Runs subName instead of "<name>_<event>" when that event is raised. The controls raise
        /// their own events; any other object's event is hooked here to MetapelEruim.
        /// </summary>
        public void AddRunTimeEvent(object control, string name, string eventName, string subName) {
            htRunTimeSubs[(name + "_" + eventName).ToLower(b4p.cul)] = subName.ToLower(b4p.cul);
            if (!(control is IEnhancedControl)) {
                control.GetType().GetEvent(eventName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance).AddEventHandler(control, new EventHandler(MetapelEruim));
            }
        }
        public object GetControlStringOrRef(string module, string name) {
            return b4p.htControls[("__" + module + "_" + name).ToLower(b4p.cul)];
        }
        /// <summary>
        /// The shared handler for the events of the library objects: it runs the sub named after
        /// the sender's registered name and the event of the sender that holds this handler.
        /// </summary>
        public void MetapelEruim(object sender, EventArgs e) {
            foreach (EventInfo info in sender.GetType().GetEvents()) {
                FieldInfo field = sender.GetType().GetField(info.Name, BindingFlags.NonPublic | BindingFlags.Instance);
                Delegate handlers = field == null ? null : (Delegate)field.GetValue(sender);
                if (handlers != null && Array.Exists(handlers.GetInvocationList(), handler => handler.Target == this)) {
                    Raise((string)htShemotAzamim[sender], info.Name);
                    return;
                }
            }
        }
        /// <summary>
        /// Runs the sub of a control's event, where the program has one, with the event's values.
        /// </summary>
        public void Raise(string name, string eventName, params string[] values) {
            string sub = (name + "_" + eventName).ToLower(b4p.cul);
            if (htRunTimeSubs.Contains(sub)) {
                sub = (string)htRunTimeSubs[sub];
            }
            if (b4p.htSubs.Contains(sub)) {
                ((Delegate)b4p.htSubs[sub]).DynamicInvoke(values);
            }
        }
    }
    /// <summary>
    /// A screen of the program. It fills the screen as on the device and paints its background
    /// from `graphics`. show() brings it up over the form that is shown now; close() hides it and
    /// that form is back. Closing the main form ends the program.
    /// </summary>
    public class CEnhancedForm : Form, IEnhancedControl {
        public string name;
        public Graphics graphics;
        private b4p b4p;
        private CEnhancedForm beneath;
        public CEnhancedForm(b4p b4p) {
            this.b4p = b4p;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.Bounds;
            BackgroundImage = new Bitmap(Width, Height);
            graphics = Graphics.FromImage(BackgroundImage);
        }
        public void AddEvents() {
        }
        public void AddRunTimeEvent(string eventName, string subName) {
            b4p.CEnhancedObject.AddRunTimeEvent(this, name, eventName, subName);
        }
        public void show() {
            if (b4p.mainForm == null) {
                b4p.mainForm = this;
            } else if (!Visible) {
                beneath = b4p.shownForm;
                Show();
            }
            b4p.shownForm = this;
            BringToFront();
            b4p.CEnhancedObject.Raise(name, "show");
        }
        public void close() {
            Hide();
            b4p.shownForm = beneath;
            b4p.CEnhancedObject.Raise(name, "close");
        }
        protected override void OnFormClosing(FormClosingEventArgs e) {
            base.OnFormClosing(e);
            // The close box of a later form closes it as close() does.
            if (this != b4p.mainForm && !b4p.quitFlag) {
                e.Cancel = true;
                close();
            }
        }
        protected override void OnFormClosed(FormClosedEventArgs e) {
            base.OnFormClosed(e);
            if (this == b4p.mainForm) {
                b4p.CEnhancedObject.Raise(name, "close");
                b4p.CloseProgram();
            }
        }
    }
    public class CEnhancedLabel : Label {
        public string name;
        public CEnhancedLabel(b4p b4p) {
        }
    }
    public class CEnhancedPanel : Panel {
        public string name;
        public CEnhancedPanel(b4p b4p) {
        }
        public void AddEvents() {
        }
    }
    public class CEnhancedTextBox : TextBox {
        public string name;
        public CEnhancedTextBox(b4p b4p) {
        }
        public bool multiline {
            get { return Multiline; }
            set { Multiline = value; }
        }
        public void AddEvents() {
        }
    }
    /// <summary>
    /// A drop-down list: setting Text to one of its items selects that item.
    /// </summary>
    public class CEnhancedCombo : ComboBox {
        public string name;
        public CEnhancedCombo(b4p b4p) {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }
        public void AddEvents() {
        }
    }
    public class CEnhancedButton : Button, IEnhancedControl {
        public string name;
        private b4p b4p;
        public CEnhancedButton(b4p b4p) {
            this.b4p = b4p;
        }
        public void AddEvents() {
            Click += delegate { b4p.CEnhancedObject.Raise(name, "click"); };
        }
        public void AddRunTimeEvent(string eventName, string subName) {
            b4p.CEnhancedObject.AddRunTimeEvent(this, name, eventName, subName);
        }
    }
    public class CEnhancedImage : PictureBox {
        public string name;
        public CEnhancedImage(b4p b4p) {
        }
        public string MyImageMode {
            set { SizeMode = value == "cStretchImage" ? PictureBoxSizeMode.StretchImage : PictureBoxSizeMode.Normal; }
        }
        public Bitmap MyBitmap {
            set { Image = value; }
        }
        public void AddEvents() {
        }
    }
    /// <summary>
    /// A button that shows a bitmap, with the transparent colour of the program left out where
    /// Transparent is set, and its text over it.
    /// </summary>
    public class CEnhancedImageButton : Button, IEnhancedControl {
        public string name;
        public bool Transparent;
        private b4p b4p;
        public CEnhancedImageButton(b4p b4p) {
            this.b4p = b4p;
        }
        public string imageMode {
            set { BackgroundImageLayout = value == "cStretchImage" ? ImageLayout.Stretch : ImageLayout.None; }
        }
        public Bitmap MyBitmap {
            set {
                if (Transparent) {
                    value.MakeTransparent(b4p.transColor);
                }
                BackgroundImage = value;
            }
        }
        public void AddEvents() {
            Click += delegate { b4p.CEnhancedObject.Raise(name, "click"); };
        }
        public void AddRunTimeEvent(string eventName, string subName) {
            b4p.CEnhancedObject.AddRunTimeEvent(this, name, eventName, subName);
        }
    }
    /// <summary>
    /// AddToObject puts the menu on the menu bar of the form with the owner's name, or under the
    /// menu with that name.
    /// </summary>
    public class CEnhancedMenu : MenuItem, IEnhancedControl {
        public string name;
        private b4p b4p;
        public CEnhancedMenu(b4p b4p) {
            this.b4p = b4p;
        }
        public void AddToObject(string owner) {
            object parent = b4p.htControls[owner];
            if (parent is Form) {
                if (((Form)parent).Menu == null) {
                    ((Form)parent).Menu = new MainMenu();
                }
                ((Form)parent).Menu.MenuItems.Add(this);
            } else {
                ((MenuItem)parent).MenuItems.Add(this);
            }
        }
        public void AddEvents() {
            Click += delegate { b4p.CEnhancedObject.Raise(name, "click"); };
        }
        public void AddRunTimeEvent(string eventName, string subName) {
            b4p.CEnhancedObject.AddRunTimeEvent(this, name, eventName, subName);
        }
    }
    public class CEnhancedTimer : Timer, IEnhancedControl {
        public string name;
        private b4p b4p;
        public CEnhancedTimer(b4p b4p) {
            this.b4p = b4p;
        }
        public void AddEvents() {
            Tick += delegate { b4p.CEnhancedObject.Raise(name, "tick"); };
        }
        public void AddRunTimeEvent(string eventName, string subName) {
            b4p.CEnhancedObject.AddRunTimeEvent(this, name, eventName, subName);
        }
    }
    /// <summary>
    /// A grid over dataTable. Its selectionchanged event gives the current column's name and
    /// row's number when the user selects a cell with the mouse or the keys; a change made in code
    /// raises none.
    /// </summary>
    public class CEnhancedTable : DataGrid, IEnhancedControl {
        public string name;
        public DataTable dataTable;
        private b4p b4p;
        private bool byUser;
        public CEnhancedTable(b4p b4p, string name) {
            this.b4p = b4p;
            this.name = name;
            dataTable = new DataTable(name);
            DataSource = dataTable;
            TableStyles.Add(new DataGridTableStyle());
            TableStyles[0].MappingName = name;
        }
        public Color propColor {
            get { return BackColor; }
            set { BackColor = value; }
        }
        public void AddCol(Type type, string columnName, int width, bool readOnly) {
            dataTable.Columns.Add(columnName, type);
            DataGridTextBoxColumn column = new DataGridTextBoxColumn();
            column.MappingName = columnName;
            column.HeaderText = columnName;
            column.Width = width;
            column.ReadOnly = readOnly;
            TableStyles[0].GridColumnStyles.Add(column);
            // Bound again, so that the grid finds its cells under the mouse.
            DataSource = null;
            DataSource = dataTable;
        }
        protected override void OnMouseDown(MouseEventArgs e) {
            byUser = true;
            base.OnMouseDown(e);
            byUser = false;
        }
        protected override bool ProcessDialogKey(Keys keyData) {
            byUser = true;
            bool processed = base.ProcessDialogKey(keyData);
            byUser = false;
            return processed;
        }
        protected override bool ProcessKeyPreview(ref Message m) {
            byUser = true;
            bool processed = base.ProcessKeyPreview(ref m);
            byUser = false;
            return processed;
        }
        public void AddRow(object[] values) {
            dataTable.Rows.Add(values);
        }
        /// <summary>
        /// The row counts in the order shown where inView is set, else in the order added.
        /// </summary>
        public object GetCell(string columnName, int row, bool inView) {
            return inView ? dataTable.DefaultView[row][columnName] : dataTable.Rows[row][columnName];
        }
        public void AddEvents() {
            CurrentCellChanged += delegate {
                if (byUser) {
                    b4p.CEnhancedObject.Raise(name, "selectionchanged", TableStyles[0].GridColumnStyles[CurrentCell.ColumnNumber].MappingName, CurrentCell.RowNumber.ToString(b4p.cul));
                }
            };
        }
        public void AddRunTimeEvent(string eventName, string subName) {
            b4p.CEnhancedObject.AddRunTimeEvent(this, name, eventName, subName);
        }
    }
}
