// Stand-in for the DevExpress controls used by TallaNix (DevExpress.XtraEditors and its Controls,
// Mask and Repository namespaces), written from the program's call sites on top of System.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Mask
{
    /// <summary>
    /// Only None and Numeric are defined here; DevExpress also has date-time, regular-expression
    /// and other mask types.
    /// </summary>
    public enum MaskType { None, Numeric }

    public class MaskProperties
    {
        public MaskType MaskType { get; set; }
        public string EditMask { get; set; }

        /// <summary>Numeric mask: digits, sign and (when the mask has a fraction) a decimal separator;
        /// a mask without fraction or grouping limits the digit count to its placeholders.</summary>
        internal bool Accepts(char c, string textWithoutSelection)
        {
            // Only typed characters are checked here, so pasted or assigned text passes
            // unfiltered, whereas a DevExpress mask also governs pasted text. ',' counts as a
            // decimal separator only when the mask contains '.'. With mask "###" and "12" left
            // outside the selection, a third digit is accepted and a fourth refused. With mask
            // "#,##0", digits are unlimited and both '.' and ',' are refused.
            if (MaskType != MaskType.Numeric || char.IsControl(c)) return true;
            var mask = EditMask ?? "";
            if (char.IsDigit(c))
            {
                if (mask.Length == 0 || mask.Contains('.') || mask.Contains(',')) return true;
                return textWithoutSelection.Count(char.IsDigit) < mask.Count(m => m == '#' || m == '0');
            }
            if (c == '-') return true;
            return (c == '.' || c == ',') && mask.Contains('.');
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public class BaseContainerValidateEditorEventArgs : EventArgs
    {
        internal BaseContainerValidateEditorEventArgs(object value) { Value = value; Valid = true; }
        public bool Valid { get; set; }
        public object Value { get; set; }
        public string ErrorText { get; set; }
    }

    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);

    /// <summary>
    /// Only NoBorder and Default are defined here; the DevExpress enums have further border styles
    /// and a Buffered firing mode.
    /// </summary>
    public enum BorderStyles { NoBorder }
    public enum EditValueChangedFiringMode { Default }

    /// <summary>A button of a button editor (the spin editor always shows its up/down buttons).</summary>
    public class EditorButton { }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons) { foreach (var b in buttons) Add(b); }
    }

    public class InvalidValueExceptionEventArgs : EventArgs
    {
        internal InvalidValueExceptionEventArgs() { }
    }

    public class LookUpColumnInfo
    {
        public LookUpColumnInfo() { }
        public LookUpColumnInfo(string fieldName) { FieldName = fieldName; }
        public string FieldName { get; set; }
    }

    public class LookUpColumnInfoCollection : Collection<LookUpColumnInfo> { }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Editor settings shared by the cells or controls that edit through it. A bare
    /// RepositoryItem has no editor and shows nothing.</summary>
    public class RepositoryItem : ISupportInitialize
    {
        public FormatInfo EditFormat { get; } = new FormatInfo();

        internal event EventHandler Changed;
        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
        internal bool IsEmpty => GetType() == typeof(RepositoryItem);
        internal virtual BaseEdit CreateEditor() => null;
        internal virtual string GetDisplayText(object value, FormatInfo displayFormat) =>
            IsEmpty ? "" : displayFormat.Apply(value);

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() => OnChanged();
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private bool _password;
        public MaskProperties Mask { get; } = new MaskProperties();
        public bool UseSystemPasswordChar { get => _password; set { _password = value; OnChanged(); } }
        internal override BaseEdit CreateEditor() => new TextEdit(this);
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        /// <summary>
        /// The buttons are kept but never shown. This item inherits the text editor, so an editor
        /// built from it is a plain text box, where DevExpress draws the buttons.
        /// </summary>
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        private bool _float;
        public bool IsFloatValue { get => _float; set { _float = value; OnChanged(); } }
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
        internal override BaseEdit CreateEditor() => new SpinEdit(this);
    }

    /// <summary>Drop-down list of the DataSource's items: shows DisplayMember, stores ValueMember.</summary>
    public class RepositoryItemLookUpEdit : RepositoryItem
    {
        private object _dataSource;
        private string _valueMember, _displayMember;
        private int _dropDownRows = 7, _popupWidth;

        public object DataSource { get => _dataSource; set { _dataSource = value; OnChanged(); } }
        public string ValueMember { get => _valueMember; set { _valueMember = value; OnChanged(); } }
        public string DisplayMember { get => _displayMember; set { _displayMember = value; OnChanged(); } }
        public int DropDownRows { get => _dropDownRows; set { _dropDownRows = value; OnChanged(); } }
        public int PopupWidth { get => _popupWidth; set { _popupWidth = value; OnChanged(); } }
        /// <summary>
        /// ShowHeader, the PopupFormMinSize height and Columns have no effect here. The drop-down
        /// is a plain list of DisplayMember texts, while DevExpress shows a popup with the listed
        /// columns.
        /// </summary>
        public bool ShowHeader { get; set; }
        public Size PopupFormMinSize { get; set; }
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();

        internal override BaseEdit CreateEditor() => new LookUpEdit(this);

        internal override string GetDisplayText(object value, FormatInfo displayFormat)
        {
            if (value == null) return "";
            var entry = Entries().FirstOrDefault(en => ValueConvert.SameKey(en.Key, value));
            return entry != null ? entry.Text : Convert.ToString(value);
        }

        internal List<LookUpEntry> Entries()
        {
            var result = new List<LookUpEntry>();
            if (_dataSource == null) return result;
            if (ListBindingHelper.GetList(_dataSource) is IEnumerable items)
                foreach (var item in items)
                    result.Add(new LookUpEntry(Member(item, _valueMember), Convert.ToString(Member(item, _displayMember))));
            return result;
        }

        private static object Member(object item, string name) =>
            string.IsNullOrEmpty(name) || item == null ? item : TypeDescriptor.GetProperties(item)[name]?.GetValue(item);
    }

    internal sealed class LookUpEntry
    {
        public LookUpEntry(object key, string text) { Key = key; Text = text; }
        public object Key { get; }
        public string Text { get; }
        public override string ToString() => Text;
    }

    public class RepositoryItemCollection : Collection<RepositoryItem> { }
}

namespace DevExpress.XtraEditors
{
    /// <summary>An editor control: one inner WinForms control showing EditValue through the
    /// editor's repository item.</summary>
    public abstract class BaseEdit : Control
    {
        private object _value;
        private bool _loading;

        internal BaseEdit(RepositoryItem item, Control inner)
        {
            Item = item;
            Inner = inner;
            inner.Dock = DockStyle.Fill;
            Controls.Add(inner);
            Size = new Size(100, 22);
            item.Changed += OnItemChanged;
        }

        internal RepositoryItem Item { get; }
        internal Control Inner { get; }
        internal bool Modified { get; private set; }
        internal event EventHandler UserChanged;

        public object EditValue
        {
            get => _value;
            set { _value = value; Reload(); Modified = false; }
        }

        internal abstract void ShowValue(object value);
        internal virtual void ApplyItem() { }

        /// <summary>Applies the repository item's settings and shows the current value again.</summary>
        internal void Reload()
        {
            _loading = true;
            try { ApplyItem(); ShowValue(_value); }
            finally { _loading = false; }
        }

        internal void SetFromUser(object value)
        {
            if (_loading) return;
            _value = value;
            Modified = true;
            UserChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnItemChanged(object sender, EventArgs e) => Reload();

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Inner.Focus();
        }

        protected override void Select(bool directed, bool forward) => Inner.Select();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Item.Changed -= OnItemChanged;
            base.Dispose(disposing);
        }
    }

    public class TextEdit : BaseEdit
    {
        public TextEdit() : this(new RepositoryItemTextEdit()) { }

        internal TextEdit(RepositoryItemTextEdit item) : base(item, new TextBox())
        {
            Box.TextChanged += (s, e) => SetFromUser(Box.Text);
            Box.KeyPress += (s, e) =>
            {
                var rest = Box.Text.Remove(Box.SelectionStart, Box.SelectionLength);
                if (!Properties.Mask.Accepts(e.KeyChar, rest)) e.Handled = true;
            };
            Reload();
        }

        private TextBox Box => (TextBox)Inner;
        public RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)Item;

        /// <summary>
        /// A set flag masks with '*' rather than with the system password character that DevExpress
        /// uses for this option.
        /// </summary>
        internal override void ApplyItem() => Box.PasswordChar = Properties.UseSystemPasswordChar ? '*' : '\0';
        internal override void ShowValue(object value) => Box.Text = Item.EditFormat.Apply(value);
    }

    public class SpinEdit : BaseEdit
    {
        public SpinEdit() : this(new RepositoryItemSpinEdit()) { }

        /// <summary>
        /// The range is fixed at minus to plus one billion, with no MinValue or MaxValue to change
        /// it. ShowValue clamps anything outside this range, so 2,000,000,000 is shown as
        /// 1,000,000,000 while EditValue keeps the larger number, because the ValueChanged it
        /// raises comes during loading and is ignored.
        /// </summary>
        internal SpinEdit(RepositoryItemSpinEdit item)
            : base(item, new NumericUpDown { Minimum = -1000000000m, Maximum = 1000000000m })
        {
            Spin.ValueChanged += (s, e) => SetFromUser(Spin.Value);
            Reload();
        }

        private NumericUpDown Spin => (NumericUpDown)Inner;
        public RepositoryItemSpinEdit Properties => (RepositoryItemSpinEdit)Item;

        internal override void ApplyItem() => Spin.DecimalPlaces = Properties.IsFloatValue ? 2 : 0;

        internal override void ShowValue(object value)
        {
            var number = ValueConvert.TryConvert(value, typeof(decimal), out var d) && d != null ? (decimal)d : 0m;
            Spin.Value = Math.Max(Spin.Minimum, Math.Min(Spin.Maximum, number));
        }
    }

    public class LookUpEdit : BaseEdit
    {
        public LookUpEdit() : this(new RepositoryItemLookUpEdit()) { }

        internal LookUpEdit(RepositoryItemLookUpEdit item) : base(item, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList })
        {
            Combo.SelectedIndexChanged += (s, e) =>
            {
                if (Combo.SelectedItem is LookUpEntry entry) SetFromUser(entry.Key);
            };
            Reload();
        }

        internal ComboBox Combo => (ComboBox)Inner;
        public RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)Item;

        internal override void ApplyItem()
        {
            Combo.Items.Clear();
            Combo.Items.AddRange(Properties.Entries().ToArray<object>());
            Combo.MaxDropDownItems = Math.Max(1, Math.Min(100, Properties.DropDownRows));
            var textWidth = Combo.Items.Cast<object>().Select(i => TextRenderer.MeasureText(i.ToString(), Combo.Font).Width + 24).DefaultIfEmpty(0).Max();
            Combo.DropDownWidth = Math.Max(1, Math.Max(textWidth, Math.Max(Properties.PopupWidth, Properties.PopupFormMinSize.Width)));
        }

        internal override void ShowValue(object value)
        {
            var index = -1;
            for (var i = 0; i < Combo.Items.Count; i++)
                if (ValueConvert.SameKey(((LookUpEntry)Combo.Items[i]).Key, value)) { index = i; break; }
            Combo.SelectedIndex = index;
        }
    }

    public class SimpleButton : Button
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (Appearance.Options.UseTextOptions) TextAlign = Appearance.TextOptions.ToContent();
        }
    }

    public class LabelControl : Label
    {
        public LabelControl() { AutoSize = true; }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        /// <summary>The panel draws no border (NoBorder is the only style the program uses).</summary>
        public new BorderStyles BorderStyle { get; set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class XtraForm : Form { }

    public class XtraUserControl : UserControl { }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text) => MessageBox.Show(text);
        public static DialogResult Show(IWin32Window owner, string text) => MessageBox.Show(owner, text);
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
            MessageBox.Show(owner, text, caption, buttons, icon);
    }

    /// <summary>Conversions between edit values and the types that store them.</summary>
    internal static class ValueConvert
    {
        public static bool SameKey(object a, object b)
        {
            if (Equals(a, b)) return true;
            if (a == null || b == null || a is string || b is string) return false;
            try { return Convert.ToDecimal(a) == Convert.ToDecimal(b); }
            catch (Exception) { return false; }
        }

        /// <summary>Converts an edit value (text, number, key) to the target type; false when it does not fit.</summary>
        public static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            var nullable = !type.IsValueType || target != type;
            if (value is string text && text.Trim().Length == 0 && target != typeof(string)) value = null;
            if (value == null) return nullable;
            if (target.IsInstanceOfType(value)) { result = value; return true; }
            if (target == typeof(string)) { result = Convert.ToString(value); return true; }
            try
            {
                if (value is string s)
                {
                    var converter = TypeDescriptor.GetConverter(target);
                    try { result = converter.ConvertFromString(null, CultureInfo.CurrentCulture, s.Trim()); }
                    catch (Exception) { result = converter.ConvertFromString(null, CultureInfo.InvariantCulture, s.Trim().Replace(',', '.')); }
                }
                else if (target.IsEnum)
                    result = Enum.ToObject(target, value);
                else
                    result = Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
                return result != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>The DataGridView under the stand-in grids: read-only cells, mouse hooks that run
    /// before (down) or after (up) its own selection handling; right clicks leave the selection alone.</summary>
    internal sealed class GridSurface : DataGridView
    {
        public Action<MouseEventArgs> Down, Up;
        public Action DoubleClicked;
        public Func<Keys, bool> Key;

        public GridSurface()
        {
            Dock = DockStyle.Fill;
            ReadOnly = true;
            EditMode = DataGridViewEditMode.EditProgrammatically;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            BackgroundColor = SystemColors.Window;
            RowHeadersWidth = 24;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Down?.Invoke(e);
            if (e.Button != MouseButtons.Right) base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Up?.Invoke(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            DoubleClicked?.Invoke();
        }

        /// <summary>The rows are not data-bound, so a new binding context (Mono rebinds the grid then,
        /// moving the current cell) is not passed on.</summary>
        protected override void OnBindingContextChanged(EventArgs e)
        {
            if (DataSource != null) base.OnBindingContextChanged(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (Key != null && Key(e.KeyData)) { e.Handled = true; return; }
            base.OnKeyDown(e);
        }
    }

    /// <summary>The editor a grid shows over a cell. The edit is stored when the editor loses focus or
    /// Enter is pressed (a refused value keeps the editor open on Enter and is dropped on leaving),
    /// and dropped on Escape or when the editor is hidden.</summary>
    internal sealed class InplaceEditor
    {
        private readonly Control _host, _grid;
        private readonly ToolTip _tip = new ToolTip();
        private Func<object, string> _commit;

        public InplaceEditor(Control host, Control grid) { _host = host; _grid = grid; }

        public BaseEdit Editor { get; private set; }
        public event KeyEventHandler EditorKeyDown;
        public event EventHandler EditorChanged;

        /// <summary>commit stores the edit value and returns null, or returns why it was refused.</summary>
        public void Show(RepositoryItem item, object value, Rectangle bounds, Func<object, string> commit)
        {
            if (!Close(true)) return;
            var editor = item.CreateEditor();
            if (editor == null) return;
            editor.EditValue = value;
            editor.Bounds = bounds;
            _commit = commit;
            Editor = editor;
            editor.Inner.PreviewKeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape) e.IsInputKey = true;
            };
            editor.Inner.KeyDown += OnKeyDown;
            editor.Inner.Leave += OnLeave;
            editor.VisibleChanged += (s, e) => { if (Editor == editor && !editor.Visible) Close(false); };
            editor.UserChanged += (s, e) => EditorChanged?.Invoke(this, EventArgs.Empty);
            _host.Controls.Add(editor);
            editor.BringToFront();
            editor.Inner.Focus();
            if (editor.Inner is TextBox box) box.SelectAll();
            if (editor is LookUpEdit lookUp)
            {
                lookUp.Combo.SelectionChangeCommitted += (s, e) =>
                    _host.BeginInvoke((Action)(() => { if (Editor == lookUp) Close(true); }));
                _host.BeginInvoke((Action)(() => { if (Editor == lookUp) lookUp.Combo.DroppedDown = true; }));
            }
        }

        /// <summary>Ends the edit, storing it when save is true; false when the value was refused.</summary>
        public bool Close(bool save)
        {
            var editor = Editor;
            if (editor == null) return true;
            if (save)
            {
                var error = Commit(editor);
                if (error != null)
                {
                    _tip.Show(error, editor, 0, editor.Height, 4000);
                    return false;
                }
            }
            Remove(editor, editor.ContainsFocus);
            return true;
        }

        private string Commit(BaseEdit editor) => editor.Modified ? _commit(editor.EditValue) : null;

        private void Remove(BaseEdit editor, bool refocusGrid)
        {
            Editor = null;
            _tip.Hide(editor);
            if (refocusGrid) _grid.Focus();
            editor.Visible = false;
            if (_host.IsHandleCreated)
                _host.BeginInvoke((Action)(() => { _host.Controls.Remove(editor); editor.Dispose(); }));
            else
            {
                _host.Controls.Remove(editor);
                editor.Dispose();
            }
        }

        private void OnLeave(object sender, EventArgs e)
        {
            if (Editor != null && Editor.Inner == sender) Finish(false);
        }

        /// <summary>Stores the edit if it is accepted, otherwise drops it and shows why; removes the editor.</summary>
        public void Finish(bool focusGrid)
        {
            var editor = Editor;
            if (editor == null) return;
            var location = editor.Location;
            var error = Commit(editor);
            Remove(editor, focusGrid);
            if (error != null) _tip.Show(error, _host, location.X, location.Y + editor.Height, 4000);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            EditorKeyDown?.Invoke(_host, e);
            if (e.Handled) return;
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                e.Handled = e.SuppressKeyPress = true;
                Close(e.KeyCode == Keys.Enter);
            }
        }
    }
}
