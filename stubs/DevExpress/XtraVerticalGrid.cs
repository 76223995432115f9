// Stand-in for the DevExpress controls used by TallaNix (DevExpress.XtraVerticalGrid and its Events and
// Rows namespaces): a two-column DataGridView, caption and value, one line per category or editor row.
// Written from the program's call sites on top of System.Windows.Forms.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraVerticalGrid.Events;
using DevExpress.XtraVerticalGrid.Rows;

namespace DevExpress.XtraVerticalGrid
{
    /// <summary>
    /// Flattens the nested rows into one grid line each, indented by depth, and rebuilds all lines
    /// whenever rows are added or removed, a caption changes or the last update batch ends, while a
    /// value change only rewrites the text of the matching line. A left click pressed and released
    /// on the value cell of an editable EditorRow, or F2, opens an in-place editor, and the edited
    /// value is converted, passed through ValidatingEditor and stored in the row.
    /// </summary>
    public enum LayoutViewStyle { SingleRecordView }

    public class VGridOptionsMenu
    {
        public bool EnableContextMenu { get; set; }
    }

    public class VGridHitInfo
    {
        internal VGridHitInfo(BaseRow row) { Row = row; }
        public BaseRow Row { get; }
    }

    public class VGridRows : Collection<BaseRow>
    {
        internal VGridControlBase Grid;
        internal BaseRow Owner;

        internal VGridControlBase OwnerGrid => Grid ?? Owner?.Grid;

        protected override void InsertItem(int index, BaseRow item)
        {
            item.ParentRows = this;
            base.InsertItem(index, item);
            OwnerGrid?.RowsChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].ParentRows = null;
            base.RemoveItem(index);
            OwnerGrid?.RowsChanged();
        }

        protected override void ClearItems()
        {
            foreach (var row in this) row.ParentRows = null;
            base.ClearItems();
            OwnerGrid?.RowsChanged();
        }
    }

    public abstract class VGridControlBase : Control
    {
        internal VGridControlBase() { }
        internal InplaceEditor Editor;

        /// <summary>The editor open over a value cell; hiding it drops the edit.</summary>
        public BaseEdit ActiveEditor => Editor?.Editor;

        internal abstract void RowsChanged();
        internal abstract void ValueChanged(BaseRow row);
    }

    /// <summary>Shows its rows, nested under their categories; a click on the value of an editable row
    /// opens its editor, and the edited value goes through ValidatingEditor before it is stored.</summary>
    public class VGridControl : VGridControlBase
    {
        private const string InvalidValueText = "Недопустимое значение";
        private readonly GridSurface _surface = new GridSurface();
        private readonly RepositoryItemTextEdit _defaultEdit = new RepositoryItemTextEdit();
        private int _updateCount, _downRow = -1;

        public VGridControl()
        {
            Editor = new InplaceEditor(this, _surface);
            Rows = new VGridRows { Grid = this };
            _surface.RowHeadersVisible = false;
            _surface.ColumnHeadersVisible = false;
            _surface.MultiSelect = false;
            foreach (var weight in new[] { 40, 60 })
                _surface.Columns.Add(new DataGridViewTextBoxColumn
                {
                    ReadOnly = true,
                    SortMode = DataGridViewColumnSortMode.NotSortable,
                    AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                    FillWeight = weight,
                });
            Controls.Add(_surface);
            Size = new Size(300, 200);
            _surface.Down = OnSurfaceDown;
            _surface.Up = OnSurfaceUp;
            _surface.Key = keys => keys == Keys.F2 && _surface.CurrentCell != null && ShowEditor(_surface.CurrentCell.RowIndex);
            _surface.Scroll += (s, e) => Editor.Finish(false);
            Editor.EditorKeyDown += (s, e) => EditorKeyDown?.Invoke(this, e);
            Editor.EditorChanged += (s, e) => CellValueChanging?.Invoke(this, new CellValueChangedEventArgs());
        }

        /// <summary>
        /// Setting this changes nothing in this stub, unlike DevExpress, where it switches the grid
        /// between its single-record, multi-record and bands layouts.
        /// </summary>
        public LayoutViewStyle LayoutStyle { get; set; }
        public VGridOptionsMenu OptionsMenu { get; } = new VGridOptionsMenu();
        public VGridRows Rows { get; }
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public BaseRow FocusedRow => _surface.CurrentCell == null ? null : _surface.Rows[_surface.CurrentCell.RowIndex].Tag as BaseRow;

        // The rows hold their own values: there is no data source to ask for unbound data, and no
        // record-level check beyond ValidateRecord, so these two are never raised.
#pragma warning disable CS0067
        public event EventHandler<CustomDataEventArgs> CustomUnboundData;
        public event EventHandler<InvalidRecordExceptionEventArgs> InvalidRecordException;
#pragma warning restore CS0067
        public event EventHandler<CellValueChangedEventArgs> CellValueChanging;
        public event EventHandler<CellValueChangedEventArgs> CellValueChanged;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;
        public event EventHandler<InvalidValueExceptionEventArgs> InvalidValueException;
        public event EventHandler<ValidateRecordEventArgs> ValidateRecord;
        public event EventHandler<PopupMenuShowingEventArgs> PopupMenuShowing;
        public event EventHandler<GetCustomRowCellStyleEventArgs> RecordCellStyle;
        public event EventHandler<CustomDrawRowHeaderCellEventArgs> CustomDrawRowHeaderCell;
        public event EventHandler<CustomDrawRowValueCellEventArgs> CustomDrawRowValueCell;
        public event KeyEventHandler EditorKeyDown;

        public VGridHitInfo CalcHitInfo(Point pt)
        {
            var hit = _surface.HitTest(pt.X - _surface.Left, pt.Y - _surface.Top);
            return new VGridHitInfo(hit.RowIndex >= 0 ? _surface.Rows[hit.RowIndex].Tag as BaseRow : null);
        }

        public void BeginDataUpdate() => _updateCount++;

        public void EndDataUpdate()
        {
            if (_updateCount > 0) _updateCount--;
            RowsChanged();
        }

        public void RefreshDataSource()
        {
            foreach (DataGridViewRow line in _surface.Rows) ShowValue(line);
        }

        /// <summary>Stores the open edit if it is accepted (otherwise drops it) and closes the editor.</summary>
        public void CloseEditor() => Editor.Finish(false);

        internal override void RowsChanged()
        {
            if (_updateCount > 0) return;
            Editor.Finish(false);
            _surface.Rows.Clear();
            AddLines(Rows, 0);
        }

        internal override void ValueChanged(BaseRow row)
        {
            foreach (DataGridViewRow line in _surface.Rows)
                if (line.Tag == row) ShowValue(line);
        }

        private void AddLines(VGridRows rows, int level)
        {
            foreach (var row in rows)
            {
                var line = _surface.Rows[_surface.Rows.Add()];
                line.Tag = row;
                line.Cells[0].Value = row.Properties.Caption;
                line.Cells[0].Style.Padding = new Padding(level * 12, 0, 0, 0);
                if (row is CategoryRow)
                {
                    line.DefaultCellStyle.BackColor = SystemColors.ControlLight;
                    line.DefaultCellStyle.Font = new Font(_surface.Font, FontStyle.Bold);
                }
                else
                {
                    // Raised once per line when the lines are built, and only the font is kept,
                    // unlike DevExpress, which raises it on each paint with the graphics and
                    // bounds to draw on.
                    var header = new CustomDrawRowHeaderCellEventArgs(row, new AppearanceObject { Font = _surface.Font });
                    CustomDrawRowHeaderCell?.Invoke(this, header);
                    line.Cells[0].Style.Font = header.Appearance.Font;
                    var value = new CustomDrawRowValueCellEventArgs(row, new AppearanceObject { Font = _surface.Font });
                    CustomDrawRowValueCell?.Invoke(this, value);
                    line.Cells[1].Style.Font = value.Appearance.Font;
                    // The arguments here are empty, so a handler cannot pick a row or change an
                    // appearance, unlike DevExpress, where they carry the row, the record and an
                    // appearance to change.
                    RecordCellStyle?.Invoke(this, new GetCustomRowCellStyleEventArgs());
                }
                ShowValue(line);
                AddLines(row.ChildRows, level + 1);
            }
        }

        private void ShowValue(DataGridViewRow line)
        {
            var row = line.Tag as BaseRow;
            if (row == null || row is CategoryRow) return;
            var value = row.Properties.Value;
            var edit = row.Properties.RowEdit;
            line.Cells[1].Value = edit != null ? edit.GetDisplayText(value, new FormatInfo()) : Convert.ToString(value);
        }

        private void OnSurfaceDown(MouseEventArgs e)
        {
            Editor.Finish(true);
            var hit = _surface.HitTest(e.X, e.Y);
            _downRow = hit.RowIndex;
            if (e.Button != MouseButtons.Right || !OptionsMenu.EnableContextMenu || hit.RowIndex < 0) return;
            var menu = new DXPopupMenu();
            PopupMenuShowing?.Invoke(this, new PopupMenuShowingEventArgs(menu));
            if (menu.Items.Count > 0) menu.ShowAt(this, new Point(e.X + _surface.Left, e.Y + _surface.Top));
        }

        private void OnSurfaceUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            var hit = _surface.HitTest(e.X, e.Y);
            if (hit.Type == DataGridViewHitTestType.Cell && hit.ColumnIndex == 1 && hit.RowIndex == _downRow) ShowEditor(hit.RowIndex);
        }

        private bool ShowEditor(int index)
        {
            var row = index >= 0 && index < _surface.RowCount ? _surface.Rows[index].Tag as BaseRow : null;
            if (!(row is EditorRow) || row.Properties.ReadOnly) return false;
            _surface.CurrentCell = _surface[1, index];
            var bounds = _surface.GetCellDisplayRectangle(1, index, false);
            bounds.Offset(_surface.Location);
            Editor.Show(row.Properties.RowEdit ?? _defaultEdit, row.Properties.Value, bounds, value => StoreValue(row, value));
            return true;
        }

        /// <summary>The edit value, in the type of the row's value (or of its UnboundType), goes through
        /// ValidatingEditor and is then stored in the row; returns why a value was refused.</summary>
        private string StoreValue(BaseRow row, object editValue)
        {
            var type = row.Properties.Value?.GetType() ?? ClrType(row.Properties.UnboundType);
            var e = new BaseContainerValidateEditorEventArgs(null);
            if (ValueConvert.TryConvert(editValue, type, out var value))
            {
                e.Value = value;
                ValidatingEditor?.Invoke(this, e);
            }
            else
            {
                e.Valid = false;
            }
            if (!e.Valid)
            {
                InvalidValueException?.Invoke(this, new InvalidValueExceptionEventArgs());
                return string.IsNullOrEmpty(e.ErrorText) ? InvalidValueText : e.ErrorText;
            }
            row.Properties.Value = e.Value;
            // Carries no row or value in this stub, unlike DevExpress, whose arguments give the
            // row and the new value.
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs());
            // These arguments have no Valid flag, so a handler cannot refuse the record here,
            // unlike DevExpress, where setting Valid to false rejects it and raises
            // InvalidRecordException.
            ValidateRecord?.Invoke(this, new ValidateRecordEventArgs());
            return null;
        }

        private static Type ClrType(UnboundColumnType type)
        {
            switch (type)
            {
                case UnboundColumnType.Integer: return typeof(int);
                case UnboundColumnType.Decimal: return typeof(decimal);
                case UnboundColumnType.DateTime: return typeof(DateTime);
                case UnboundColumnType.Boolean: return typeof(bool);
                case UnboundColumnType.String: return typeof(string);
                default: return typeof(object);
            }
        }
    }
}

namespace DevExpress.XtraVerticalGrid.Events
{
    public class CellValueChangedEventArgs : EventArgs
    {
        internal CellValueChangedEventArgs() { }
    }

    public class CustomDataEventArgs : EventArgs
    {
        internal CustomDataEventArgs() { }
    }

    public class CustomDrawRowHeaderCellEventArgs : EventArgs
    {
        internal CustomDrawRowHeaderCellEventArgs(BaseRow row, AppearanceObject appearance) { Row = row; Appearance = appearance; }
        public BaseRow Row { get; }
        public AppearanceObject Appearance { get; }
    }

    public class CustomDrawRowValueCellEventArgs : EventArgs
    {
        internal CustomDrawRowValueCellEventArgs(BaseRow row, AppearanceObject appearance) { Row = row; Appearance = appearance; }
        public BaseRow Row { get; }
        public AppearanceObject Appearance { get; }
    }

    public class GetCustomRowCellStyleEventArgs : EventArgs
    {
        internal GetCustomRowCellStyleEventArgs() { }
    }

    public class InvalidRecordExceptionEventArgs : EventArgs
    {
        internal InvalidRecordExceptionEventArgs() { }
    }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        internal PopupMenuShowingEventArgs(DXPopupMenu menu) { Menu = menu; }
        public DXPopupMenu Menu { get; }
    }

    public class ValidateRecordEventArgs : EventArgs
    {
        internal ValidateRecordEventArgs() { }
    }
}

namespace DevExpress.XtraVerticalGrid.Rows
{
    public class RowProperties
    {
        private readonly BaseRow _row;
        private object _value;
        private string _caption;

        internal RowProperties(BaseRow row) { _row = row; }

        public object Value { get => _value; set { _value = value; _row.Grid?.ValueChanged(_row); } }
        public string Caption { get => _caption; set { _caption = value; _row.Grid?.RowsChanged(); } }
        public UnboundColumnType UnboundType { get; set; }
        public bool ReadOnly { get; set; }
        public RepositoryItem RowEdit { get; set; }
    }

    public abstract class BaseRow
    {
        internal VGridRows ParentRows;

        internal BaseRow()
        {
            Properties = new RowProperties(this);
            ChildRows = new VGridRows { Owner = this };
        }

        public VGridControlBase Grid => ParentRows?.OwnerGrid;
        public RowProperties Properties { get; }
        public object Tag { get; set; }
        public VGridRows ChildRows { get; }
    }

    public class CategoryRow : BaseRow { }

    public class EditorRow : BaseRow { }
}
