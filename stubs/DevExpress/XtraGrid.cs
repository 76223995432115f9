// Stand-in for the DevExpress controls used by TallaNix (DevExpress.XtraGrid and its Columns, Menu and
// Views namespaces): a GridControl is a DataGridView showing the rows of its DataSource through its
// view's columns. Written from the program's call sites on top of System.Windows.Forms.
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.BandedGrid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    /// <summary>Hosts the DataGridView that its MainView fills from DataSource.</summary>
    public class GridControl : Control, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;

        private BaseView _mainView;
        private object _dataSource;

        public GridControl()
        {
            Surface = new GridSurface();
            Editor = new InplaceEditor(this, Surface);
            Controls.Add(Surface);
            Size = new Size(200, 100);
        }

        internal GridSurface Surface { get; }
        internal InplaceEditor Editor { get; }

        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();

        public BaseView MainView
        {
            get => _mainView;
            set
            {
                if (_mainView == value) return;
                _mainView = value;
                if (value == null) return;
                value.GridControl = this;
                value.Attach();
            }
        }

        public object DataSource
        {
            get => _dataSource;
            set { _dataSource = value; (_mainView as GridView)?.Bind(); }
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class ViewRepositoryCollection : Collection<BaseView>
    {
        public void AddRange(BaseView[] views) { foreach (var view in views) Add(view); }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool ReadOnly { get; set; }
    }

    /// <summary>A column shows the FieldName property of each row.</summary>
    public class GridColumn
    {
        private string _name, _caption;
        private int _width = 75, _maxWidth;
        private bool _visible;
        private RepositoryItem _columnEdit, _defaultEdit;

        internal GridView View;
        internal string FieldName;

        public object Tag { get; set; }
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public string Name { get => _name; set { if (_name != value) { _name = value; View?.Changed(); } } }
        public string Caption { get => _caption; set { if (_caption != value) { _caption = value; View?.Changed(); } } }
        public int Width { get => _width; set { if (_width != value) { _width = value; View?.Changed(); } } }
        public int MaxWidth { get => _maxWidth; set { if (_maxWidth != value) { _maxWidth = value; View?.Changed(); } } }
        public bool Visible { get => _visible; set { if (_visible != value) { _visible = value; View?.Changed(); } } }
        public RepositoryItem ColumnEdit { get => _columnEdit; set { _columnEdit = value; View?.Invalidate(); } }

        /// <summary>ColumnEdit, or the column's own text editor when none is set.</summary>
        public RepositoryItem RealColumnEdit => _columnEdit ?? (_defaultEdit ?? (_defaultEdit = new RepositoryItemTextEdit()));

        /// <summary>
        /// UnboundType is fixed at Bound in this stub and cannot be set, unlike DevExpress, where a
        /// column's UnboundType is settable and makes it an unbound column.
        /// </summary>
        public UnboundColumnType UnboundType => UnboundColumnType.Bound;

        /// <summary>Read-only by option or because the rows' property cannot be set.</summary>
        public bool ReadOnly => OptionsColumn.ReadOnly || (View != null && View.IsFieldReadOnly(FieldName));

        internal string Key => string.IsNullOrEmpty(_name) ? FieldName : _name;
        internal void SetWidthFromUser(int width) => _width = width;
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        internal GridView View;

        public GridColumn AddVisible(string fieldName)
        {
            var column = CreateColumn();
            column.FieldName = fieldName;
            column.Visible = true;
            Add(column);
            return column;
        }

        internal virtual GridColumn CreateColumn() => new GridColumn();

        internal void Reorder(Func<GridColumn, int> key)
        {
            var ordered = this.OrderBy(key).ToList();
            Items.Clear();
            foreach (var column in ordered) Items.Add(column);
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.View = View;
            base.InsertItem(index, item);
            View?.Changed();
        }

        protected override void SetItem(int index, GridColumn item)
        {
            item.View = View;
            base.SetItem(index, item);
            View?.Changed();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            View?.Changed();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            View?.Changed();
        }
    }
}

namespace DevExpress.XtraGrid.Menu
{
    /// <summary>A grid's context menu, shown over the grid control at a grid point.</summary>
    public class GridViewMenu : DXPopupMenu
    {
        public GridViewMenu(GridView view) { View = view; }

        public GridView View { get; }

        public void Init(GridHitInfo hitInfo) => CreateItems();

        public void Show(Point location)
        {
            var control = View.GridControl;
            if (control != null) ShowAt(control, location);
        }

        protected virtual void CreateItems() { }

        protected DXMenuItem CreateMenuItem(string caption, Image image, object tag, bool enabled) =>
            new DXMenuItem { Caption = caption, Image = image, Tag = tag, Enabled = enabled };

        protected virtual void OnMenuItemClick(object sender, EventArgs e) => RaiseClickEvent(sender, null);

        /// <summary>Raises the item's own Click handlers; false when it has none.</summary>
        protected bool RaiseClickEvent(object sender, object args) => sender is DXMenuItem item && item.RaiseClick();

        internal override void ItemClicked(DXMenuItem item) => OnMenuItemClick(item, EventArgs.Empty);
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView : Component
    {
        private GridControl _gridControl;

        public string Name { get; set; }

        public GridControl GridControl
        {
            get => _gridControl;
            set
            {
                if (_gridControl == value) return;
                _gridControl = value;
                if (value != null) value.MainView = this;
            }
        }

        internal abstract void Attach();
    }

    public class GridCell
    {
        internal GridCell(int rowHandle, GridColumn column) { RowHandle = rowHandle; Column = column; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
    }

    /// <summary>
    /// These arguments carry no cell, column, graphics or bounds, and a handler cannot draw the
    /// cell or mark it handled, unlike DevExpress, whose RowCellCustomDrawEventArgs give RowHandle,
    /// Column, Graphics, Bounds and Handled.
    /// </summary>
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        internal RowCellCustomDrawEventArgs() { }
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    /// <summary>
    /// These arguments name no row, unlike DevExpress, where RowObjectEventArgs give the RowHandle
    /// and Row that was updated.
    /// </summary>
    public class RowObjectEventArgs : EventArgs
    {
        internal RowObjectEventArgs() { }
    }

    public delegate void RowObjectEventHandler(object sender, RowObjectEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        internal GridHitInfo() { }
        public bool InRow { get; internal set; }
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
        public GridColumn Column { get; internal set; }
        public Point HitPoint { get; internal set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>
    /// This enum has no CheckBoxRowSelect member, which DevExpress provides as well.
    /// </summary>
    public enum GridMultiSelectMode { RowSelect, CellSelect }
    /// <summary>
    /// This enum has only None, and the stub never shows a new-item row, while DevExpress also
    /// offers Top and Bottom.
    /// </summary>
    public enum NewItemRowPosition { None }

    public class CustomRowCellEditEventArgs : EventArgs
    {
        internal CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem item)
        {
            RowHandle = rowHandle;
            Column = column;
            RepositoryItem = item;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public RepositoryItem RepositoryItem { get; set; }
    }

    public class GridOptionsBehavior
    {
        public DefaultBoolean AllowAddRows { get; set; }
        public DefaultBoolean AllowDeleteRows { get; set; }
        /// <summary>
        /// Nothing here reads AutoPopulateColumns, and it starts out false, so columns are never
        /// made from the data source. In DevExpress it defaults to true, and a view with no columns
        /// gets one for each field of its source.
        /// </summary>
        public bool AutoPopulateColumns { get; set; }
        public EditorShowMode EditorShowMode { get; set; }
    }

    public class GridOptionsCustomization
    {
        /// <summary>
        /// This stub never lets the user drag columns into a new order, whatever this holds, while
        /// DevExpress defaults it to true and then allows moving column headers.
        /// </summary>
        public bool AllowColumnMoving { get; set; }
        public bool AllowQuickHideColumns { get; set; }
        /// <summary>
        /// AllowSort is never read. Sync makes every grid column NotSortable, so a header click
        /// never sorts. In DevExpress it defaults to true and clicking a header sorts by that
        /// column.
        /// </summary>
        public bool AllowSort { get; set; }
    }

    public class GridOptionsDetail
    {
        /// <summary>
        /// EnableMasterViewMode starts out false and is never read, so detail views are never
        /// shown, unlike DevExpress, where it defaults to true.
        /// </summary>
        public bool EnableMasterViewMode { get; set; }
    }

    public class GridOptionsHint
    {
        public bool ShowColumnHeaderHints { get; set; }
    }

    public class GridOptionsSelection
    {
        private GridMultiSelectMode _mode;
        private bool _multiSelect;
        internal GridView View;

        public GridMultiSelectMode MultiSelectMode { get => _mode; set { if (_mode != value) { _mode = value; View?.Changed(); } } }
        public bool MultiSelect { get => _multiSelect; set { if (_multiSelect != value) { _multiSelect = value; View?.Changed(); } } }
    }

    public class GridOptionsView
    {
        private bool _columnAutoWidth = true, _evenRow;
        internal GridView View;

        public bool ColumnAutoWidth { get => _columnAutoWidth; set { if (_columnAutoWidth != value) { _columnAutoWidth = value; View?.Changed(); } } }
        public bool EnableAppearanceEvenRow { get => _evenRow; set { if (_evenRow != value) { _evenRow = value; View?.Changed(); } } }
        /// <summary>
        /// ShowGroupPanel starts out false and no group panel is ever drawn, while DevExpress
        /// defaults it to true and shows the panel. ShowAutoFilterRow, RowAutoHeight and
        /// AllowHtmlDrawHeaders below are stored but have no effect here.
        /// </summary>
        public bool ShowGroupPanel { get; set; }
        public bool AllowHtmlDrawHeaders { get; set; }
        public bool RowAutoHeight { get; set; }
        public bool ShowAutoFilterRow { get; set; }
        public NewItemRowPosition NewItemRowPosition { get; set; }
    }

    /// <summary>Shows the rows of the grid control's DataSource (row handle = list index) in its visible
    /// columns; the current row follows the source's CurrencyManager; cells are edited through the
    /// column's repository item (or the one CustomRowCellEdit chooses) in an editor laid over the cell.</summary>
    public class GridView : BaseView, ISupportInitialize
    {
        private const string InvalidValueText = "Недопустимое значение";

        private readonly GridColumnCollection _columns;
        private readonly GridOptionsView _optionsView;
        private GridSurface _surface;
        private IList _list;
        private IBindingList _bindingList;
        private CurrencyManager _currency;
        private int _initCount, _selectionLock;
        private bool _dirty = true, _posted, _syncing, _sizing, _selectionChanged;
        private Point _downCell = new Point(-1, -1), _dragCell;

        public GridView()
        {
            _columns = CreateColumns();
            _columns.View = this;
            _optionsView = CreateOptionsView();
            _optionsView.View = this;
            OptionsSelection.View = this;
        }

        public GridColumnCollection Columns => _columns;
        public GridOptionsView OptionsView => _optionsView;
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsDetail OptionsDetail { get; } = new GridOptionsDetail();
        public GridOptionsHint OptionsHint { get; } = new GridOptionsHint();

        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event EventHandler DoubleClick;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event RowObjectEventHandler RowUpdated;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;
        public event EventHandler<CustomRowCellEditEventArgs> CustomRowCellEdit;

        internal virtual GridColumnCollection CreateColumns() => new GridColumnCollection();
        internal virtual GridOptionsView CreateOptionsView() => new GridOptionsView();
        internal virtual IEnumerable<GridColumn> DisplayColumns() => _columns.Where(c => c.Visible);
        internal virtual string HeaderText(GridColumn column) =>
            string.IsNullOrEmpty(column.Caption) ? column.FieldName : column.Caption;
        internal virtual bool HeadersVisible => true;
        internal virtual void ReorderColumns(Func<GridColumn, int> key) => _columns.Reorder(key);

        // ---- rows ----

        public int DataRowCount => _list?.Count ?? 0;

        public object GetRow(int rowHandle) =>
            _list != null && rowHandle >= 0 && rowHandle < _list.Count ? _list[rowHandle] : null;

        internal bool IsFieldReadOnly(string fieldName)
        {
            var properties = _list is ITypedList typed ? typed.GetItemProperties(null)
                : _list != null && _list.Count > 0 && _list[0] != null ? TypeDescriptor.GetProperties(_list[0]) : null;
            var property = fieldName == null ? null : properties?[fieldName];
            return property != null && property.IsReadOnly;
        }

        private static PropertyDescriptor Property(object row, GridColumn column) =>
            row == null || column.FieldName == null ? null : TypeDescriptor.GetProperties(row)[column.FieldName];

        private RepositoryItem CellEditor(int rowHandle, GridColumn column)
        {
            var e = new CustomRowCellEditEventArgs(rowHandle, column, column.RealColumnEdit);
            CustomRowCellEdit?.Invoke(this, e);
            return e.RepositoryItem ?? column.RealColumnEdit;
        }

        private string DisplayText(int rowHandle, GridColumn column)
        {
            var row = GetRow(rowHandle);
            if (row == null) return "";
            return CellEditor(rowHandle, column).GetDisplayText(Property(row, column)?.GetValue(row), column.DisplayFormat);
        }

        // ---- focus and selection ----

        public int FocusedRowHandle
        {
            get { Sync(); return _surface?.CurrentCell?.RowIndex ?? GridControl.InvalidRowHandle; }
            set { Sync(); Focus(value, _surface?.CurrentCell?.ColumnIndex ?? 0); }
        }

        public GridColumn FocusedColumn
        {
            get { Sync(); var cell = _surface?.CurrentCell; return cell == null ? null : ColumnAt(cell.ColumnIndex); }
            set { Sync(); var index = IndexOf(value); if (index >= 0) Focus(FocusedRowHandle, index); }
        }

        public int SelectedRowsCount => GetSelectedRows().Length;

        public int[] GetSelectedRows()
        {
            Sync();
            if (_surface == null) return new int[0];
            var rows = CellSelect
                ? _surface.SelectedCells.Cast<DataGridViewCell>().Select(c => c.RowIndex)
                : _surface.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index);
            return rows.Where(r => r >= 0).Distinct().OrderBy(r => r).ToArray();
        }

        public GridCell[] GetSelectedCells()
        {
            Sync();
            if (_surface == null) return new GridCell[0];
            var cells = CellSelect
                ? _surface.SelectedCells.Cast<DataGridViewCell>().Select(c => new { Row = c.RowIndex, Column = c.ColumnIndex })
                : from r in GetSelectedRows() from c in Enumerable.Range(0, _surface.ColumnCount) select new { Row = r, Column = c };
            return cells.Where(c => c.Row >= 0 && c.Column >= 0).OrderBy(c => c.Row).ThenBy(c => c.Column)
                .Select(c => new GridCell(c.Row, ColumnAt(c.Column))).ToArray();
        }

        public void SelectRow(int rowHandle)
        {
            Sync();
            if (_surface == null || rowHandle < 0 || rowHandle >= _surface.RowCount) return;
            var row = _surface.Rows[rowHandle];
            ChangeSelection(() =>
            {
                if (CellSelect)
                    foreach (DataGridViewCell cell in row.Cells) cell.Selected = true;
                else
                    row.Selected = true;
            });
        }

        public void ClearSelection()
        {
            Sync();
            if (_surface != null) ChangeSelection(_surface.ClearSelection);
        }

        /// <summary>Runs a selection change and raises SelectionChanged once if the selection differs
        /// (Mono's grid does not report changes made in code).</summary>
        private void ChangeSelection(Action change)
        {
            var before = SelectionKey();
            BeginSelection();
            try
            {
                change();
                if (SelectionKey() != before) _selectionChanged = true;
            }
            finally { EndSelection(); }
        }

        private string SelectionKey() =>
            string.Join(";", _surface.SelectedCells.Cast<DataGridViewCell>().Select(c => c.RowIndex + ":" + c.ColumnIndex).OrderBy(k => k));

        public void BeginSelection() => _selectionLock++;

        public void EndSelection()
        {
            if (_selectionLock == 0 || --_selectionLock > 0 || !_selectionChanged) return;
            _selectionChanged = false;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        private bool CellSelect => _surface != null && _surface.SelectionMode == DataGridViewSelectionMode.CellSelect;

        private GridColumn ColumnAt(int index) =>
            _surface != null && index >= 0 && index < _surface.ColumnCount ? (GridColumn)_surface.Columns[index].Tag : null;

        private int IndexOf(GridColumn column)
        {
            if (_surface == null || column == null) return -1;
            foreach (DataGridViewColumn c in _surface.Columns)
                if (c.Tag == column) return c.Index;
            return -1;
        }

        /// <summary>Moves the current cell (and so the source's position) and keeps the selection as it was.</summary>
        private void Focus(int rowHandle, int columnIndex)
        {
            if (_surface == null || rowHandle < 0 || rowHandle >= _surface.RowCount || columnIndex < 0 || columnIndex >= _surface.ColumnCount)
                return;
            var cells = _surface.SelectedCells.Cast<DataGridViewCell>().ToList();
            var rows = _surface.SelectedRows.Cast<DataGridViewRow>().ToList();
            ChangeSelection(() =>
            {
                _surface.CurrentCell = _surface[columnIndex, rowHandle];
                _surface.ClearSelection();
                if (CellSelect) foreach (var cell in cells) cell.Selected = true;
                else foreach (var row in rows) row.Selected = true;
            });
        }

        // ---- hit test ----

        public GridHitInfo CalcHitInfo(Point pt) => Hit(new GridHitInfo(), pt);

        internal T Hit<T>(T info, Point pt) where T : GridHitInfo
        {
            Sync();
            info.HitPoint = pt;
            if (_surface == null) return info;
            var hit = _surface.HitTest(pt.X - _surface.Left, pt.Y - _surface.Top);
            if (hit.RowIndex >= 0 && (hit.Type == DataGridViewHitTestType.Cell || hit.Type == DataGridViewHitTestType.RowHeader))
            {
                info.InRow = true;
                info.RowHandle = hit.RowIndex;
            }
            info.Column = ColumnAt(hit.ColumnIndex);
            return info;
        }

        // ---- layout ----

        /// <summary>Writes each column's name, width, visibility and display position.</summary>
        public void SaveLayoutToXml(string xmlFile)
        {
            // Only each column's name, width, visibility and position are written, in this stub's
            // own GridLayout format. A DevExpress layout file also holds sorting, grouping,
            // filters and view options.
            var shown = DisplayColumns().ToList();
            var all = shown.Concat(_columns.Where(c => !shown.Contains(c))).ToList();
            using (var writer = XmlWriter.Create(xmlFile, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("GridLayout");
                for (var i = 0; i < all.Count; i++)
                {
                    writer.WriteStartElement("Column");
                    writer.WriteAttributeString("Name", all[i].Key ?? "");
                    writer.WriteAttributeString("Width", all[i].Width.ToString());
                    writer.WriteAttributeString("Visible", all[i].Visible ? "true" : "false");
                    writer.WriteAttributeString("Index", i.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>Applies a layout written by SaveLayoutToXml to the columns of the same names; an
        /// unreadable file leaves the layout as it is.</summary>
        public void RestoreLayoutFromXml(string xmlFile)
        {
            var document = new XmlDocument { XmlResolver = null };
            try { document.Load(xmlFile); }
            catch (XmlException) { return; }
            var order = new Dictionary<GridColumn, int>();
            foreach (XmlElement element in document.SelectNodes("/GridLayout/Column"))
            {
                var column = _columns.FirstOrDefault(c => c.Key == element.GetAttribute("Name"));
                if (column == null) continue;
                if (int.TryParse(element.GetAttribute("Width"), out var width)) column.Width = width;
                if (bool.TryParse(element.GetAttribute("Visible"), out var visible)) column.Visible = visible;
                if (int.TryParse(element.GetAttribute("Index"), out var index)) order[column] = index;
            }
            ReorderColumns(c => order.TryGetValue(c, out var i) ? i : int.MaxValue);
            Changed();
        }

        // ---- the DataGridView ----

        void ISupportInitialize.BeginInit() => _initCount++;

        void ISupportInitialize.EndInit()
        {
            if (_initCount > 0) _initCount--;
            Changed();
        }

        internal override void Attach()
        {
            var surface = GridControl.Surface;
            if (_surface == surface) return;
            _surface = surface;
            surface.VirtualMode = true;
            surface.CellValueNeeded += (s, e) =>
            {
                var column = ColumnAt(e.ColumnIndex);
                if (column != null) e.Value = DisplayText(e.RowIndex, column);
            };
            surface.CellFormatting += (s, e) =>
            {
                var column = ColumnAt(e.ColumnIndex);
                if (column != null && e.RowIndex >= 0) e.CellStyle.Alignment = column.AppearanceCell.TextOptions.ToGrid();
            };
            surface.CellPainting += (s, e) =>
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0) CustomDrawCell?.Invoke(this, new RowCellCustomDrawEventArgs());
            };
            surface.CurrentCellChanged += (s, e) =>
            {
                var cell = _surface.CurrentCell;
                if (_syncing || _currency == null || cell == null || cell.RowIndex >= _currency.Count) return;
                if (_currency.Position != cell.RowIndex) _currency.Position = cell.RowIndex;
            };
            surface.SelectionChanged += (s, e) =>
            {
                if (_syncing) return;
                if (_selectionLock > 0) _selectionChanged = true;
                else SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            };
            surface.ColumnWidthChanged += (s, e) =>
            {
                if (!_sizing && !_syncing) (e.Column.Tag as GridColumn)?.SetWidthFromUser(e.Column.Width);
                GridControl.Editor.Finish(false);
            };
            surface.Scroll += (s, e) => GridControl.Editor.Finish(false);
            surface.Resize += (s, e) => FitColumns();
            surface.HandleCreated += (s, e) => Sync();
            surface.MouseMove += (s, e) => DragSelect(e);
            surface.Down = OnSurfaceDown;
            surface.Up = OnSurfaceUp;
            surface.DoubleClicked = () => DoubleClick?.Invoke(this, EventArgs.Empty);
            surface.Key = keys =>
            {
                var cell = _surface.CurrentCell;
                if (keys != Keys.F2 || cell == null) return false;
                ShowEditor(cell.RowIndex, cell.ColumnIndex);
                return true;
            };
            Changed();
            Bind();
        }

        internal void Bind()
        {
            if (_bindingList != null) _bindingList.ListChanged -= OnListChanged;
            if (_currency != null) _currency.PositionChanged -= OnPositionChanged;
            var source = GridControl?.DataSource;
            _list = source == null ? null : ListBindingHelper.GetList(source) as IList;
            _bindingList = _list as IBindingList;
            _currency = source is ICurrencyManagerProvider provider ? provider.CurrencyManager
                : _list != null ? (GridControl.BindingContext ?? new BindingContext())[source] as CurrencyManager : null;
            if (_bindingList != null) _bindingList.ListChanged += OnListChanged;
            if (_currency != null) _currency.PositionChanged += OnPositionChanged;
            if (source is BindingSource bindingSource)
            {
                bindingSource.PositionChanged -= OnSourcePositionChanged;
                bindingSource.PositionChanged += OnSourcePositionChanged;
            }
            SyncRows();
        }

        /// <summary>Mono's BindingSource raises no CurrentChanged when its list becomes empty, as .NET's
        /// does; the program's grids follow the current item through that event, so it is raised here.</summary>
        private static void OnSourcePositionChanged(object sender, EventArgs e)
        {
            var source = (BindingSource)sender;
            if (source.Position < 0)
                typeof(BindingSource).GetMethod("OnCurrentChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(source, new object[] { EventArgs.Empty });
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && _surface != null && e.NewIndex >= 0 && e.NewIndex < _surface.RowCount)
                _surface.InvalidateRow(e.NewIndex);
            else
                SyncRows();
        }

        private void OnPositionChanged(object sender, EventArgs e) => FocusFromSource();

        /// <summary>Marks the columns and options for rebuilding, which happens on the next query, when
        /// the grid gets its window, or right after the current message.</summary>
        internal void Changed()
        {
            _dirty = true;
            if (_surface == null || !_surface.IsHandleCreated || _posted) return;
            _posted = true;
            _surface.BeginInvoke((Action)Sync);
        }

        internal void Invalidate() => _surface?.Invalidate();

        internal void Sync()
        {
            _posted = false;
            if (!_dirty || _surface == null || _surface.IsDisposed || _initCount > 0) return;
            _dirty = false;
            GridControl.Editor.Finish(false);
            var s = _surface;
            _syncing = true;
            try
            {
                s.MultiSelect = OptionsSelection.MultiSelect;
                s.SelectionMode = OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect
                    ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect;
                s.AlternatingRowsDefaultCellStyle.BackColor = OptionsView.EnableAppearanceEvenRow ? Color.FromArgb(242, 244, 250) : Color.Empty;
                s.ColumnHeadersVisible = HeadersVisible;
                s.Rows.Clear();
                s.Columns.Clear();
                foreach (var column in DisplayColumns())
                {
                    var c = new DataGridViewTextBoxColumn
                    {
                        Name = column.Key ?? "",
                        HeaderText = HeaderText(column),
                        Tag = column,
                        SortMode = DataGridViewColumnSortMode.NotSortable,
                        ReadOnly = true,
                        MinimumWidth = 20,
                    };
                    c.HeaderCell.Style.Alignment = column.AppearanceHeader.TextOptions.ToGrid();
                    s.Columns.Add(c);
                }
            }
            finally { _syncing = false; }
            SyncRows();
        }

        private void SyncRows()
        {
            if (_surface == null) return;
            Sync();
            var count = _surface.ColumnCount == 0 || _list == null ? 0 : _list.Count;
            if (_surface.RowCount != count)
            {
                GridControl.Editor.Finish(false);
                _syncing = true;
                try { _surface.RowCount = count; }
                finally { _syncing = false; }
            }
            _surface.Invalidate();
            FocusFromSource();
            FitColumns();
        }

        private void FocusFromSource()
        {
            if (_surface == null || _currency == null || _syncing) return;
            var position = _currency.Position;
            if (position < 0 || position >= _surface.RowCount || _surface.ColumnCount == 0) return;
            var cell = _surface.CurrentCell;
            if (cell != null && cell.RowIndex == position) return;
            _syncing = true;
            try { _surface.CurrentCell = _surface[cell?.ColumnIndex ?? 0, position]; }
            catch (InvalidOperationException) { }
            finally { _syncing = false; }
        }

        /// <summary>Column widths: Width as is, or with ColumnAutoWidth scaled to fill the grid, each
        /// column at most its MaxWidth.</summary>
        private void FitColumns()
        {
            if (_surface == null || _surface.ColumnCount == 0) return;
            var columns = _surface.Columns.Cast<DataGridViewColumn>().ToList();
            var widths = columns.ToDictionary(c => c, c => (double)Math.Max(1, ((GridColumn)c.Tag).Width));
            if (OptionsView.ColumnAutoWidth)
            {
                var available = _surface.ClientSize.Width - 2 - (_surface.RowHeadersVisible ? _surface.RowHeadersWidth : 0)
                    - (_surface.Controls.OfType<VScrollBar>().Any(b => b.Visible) ? SystemInformation.VerticalScrollBarWidth : 0);
                var free = columns.ToList();
                while (free.Count > 0 && available > 0)
                {
                    var rest = available - columns.Except(free).Sum(c => widths[c]);
                    var total = free.Sum(c => (double)((GridColumn)c.Tag).Width);
                    var capped = free.Where(c => ((GridColumn)c.Tag).MaxWidth > 0 && rest * ((GridColumn)c.Tag).Width / total > ((GridColumn)c.Tag).MaxWidth).ToList();
                    foreach (var c in capped) widths[c] = ((GridColumn)c.Tag).MaxWidth;
                    if (capped.Count == 0)
                    {
                        foreach (var c in free) widths[c] = rest * ((GridColumn)c.Tag).Width / total;
                        break;
                    }
                    free = free.Except(capped).ToList();
                }
            }
            _sizing = true;
            try { foreach (var c in columns) c.Width = Math.Max(c.MinimumWidth, (int)widths[c]); }
            finally { _sizing = false; }
            // Header text wraps at spaces: the header row is as high as the tallest header (up to 4 lines).
            var font = _surface.ColumnHeadersDefaultCellStyle.Font ?? _surface.Font;
            var lines = columns.Max(c => TextRenderer.MeasureText(c.HeaderText ?? "", font, new Size(Math.Max(1, c.Width - 10), 0), TextFormatFlags.WordBreak).Height);
            _surface.ColumnHeadersHeight = Math.Max(22, Math.Min(lines, 4 * font.Height) + 8);
        }

        // ---- mouse and editing ----

        private MouseEventArgs ToGrid(MouseEventArgs e) =>
            new MouseEventArgs(e.Button, e.Clicks, e.X + _surface.Left, e.Y + _surface.Top, e.Delta);

        private void OnSurfaceDown(MouseEventArgs e)
        {
            GridControl.Editor.Finish(true);
            var hit = _surface.HitTest(e.X, e.Y);
            _downCell = _dragCell = new Point(hit.ColumnIndex, hit.RowIndex);
            MouseDown?.Invoke(this, ToGrid(e));
        }

        /// <summary>Dragging with the left button selects the cells (or rows) from the pressed cell to the one under the mouse.</summary>
        private void DragSelect(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !_surface.MultiSelect || _downCell.X < 0 || _downCell.Y < 0) return;
            var hit = _surface.HitTest(e.X, e.Y);
            if (hit.Type != DataGridViewHitTestType.Cell || new Point(hit.ColumnIndex, hit.RowIndex) == _dragCell) return;
            _dragCell = new Point(hit.ColumnIndex, hit.RowIndex);
            ChangeSelection(() =>
            {
                _surface.ClearSelection();
                for (var row = Math.Min(_downCell.Y, hit.RowIndex); row <= Math.Max(_downCell.Y, hit.RowIndex); row++)
                    if (CellSelect)
                        for (var col = Math.Min(_downCell.X, hit.ColumnIndex); col <= Math.Max(_downCell.X, hit.ColumnIndex); col++)
                            _surface[col, row].Selected = true;
                    else
                        _surface.Rows[row].Selected = true;
            });
        }

        /// <summary>A plain left click on one cell opens its editor once the grid has done its selecting.</summary>
        private void OnSurfaceUp(MouseEventArgs e)
        {
            MouseUp?.Invoke(this, ToGrid(e));
            if (e.Button != MouseButtons.Left || (Control.ModifierKeys & (Keys.Shift | Keys.Control)) != 0) return;
            var hit = _surface.HitTest(e.X, e.Y);
            if (hit.Type != DataGridViewHitTestType.Cell || hit.ColumnIndex != _downCell.X || hit.RowIndex != _downCell.Y) return;
            if (GetSelectedRows().Length > 1 || (CellSelect && _surface.SelectedCells.Count > 1)) return;
            ShowEditor(hit.RowIndex, hit.ColumnIndex);
        }

        private void ShowEditor(int rowHandle, int columnIndex)
        {
            var column = ColumnAt(columnIndex);
            var row = GetRow(rowHandle);
            if (column == null || row == null || column.OptionsColumn.ReadOnly) return;
            var property = Property(row, column);
            if (property == null || property.IsReadOnly) return;
            var bounds = _surface.GetCellDisplayRectangle(columnIndex, rowHandle, false);
            if (bounds.IsEmpty) return;
            bounds.Offset(_surface.Location);
            GridControl.Editor.Show(CellEditor(rowHandle, column), property.GetValue(row), bounds,
                value => StoreValue(rowHandle, row, property, value));
        }

        /// <summary>Converts the edit value to the field's type, lets ValidatingEditor check or replace it,
        /// stores it and raises RowUpdated; returns why a value was refused.</summary>
        private string StoreValue(int rowHandle, object row, PropertyDescriptor property, object editValue)
        {
            if (!ValueConvert.TryConvert(editValue, property.PropertyType, out var value)) return InvalidValueText;
            var e = new BaseContainerValidateEditorEventArgs(value);
            ValidatingEditor?.Invoke(this, e);
            if (!e.Valid) return string.IsNullOrEmpty(e.ErrorText) ? InvalidValueText : e.ErrorText;
            if (!ValueConvert.TryConvert(e.Value, property.PropertyType, out value)) return InvalidValueText;
            try { property.SetValue(row, value); }
            catch (Exception ex) { return (ex.InnerException ?? ex).Message; }
            if (rowHandle < _surface.RowCount) _surface.InvalidateRow(rowHandle);
            // This is raised after each single cell value is stored, while DevExpress raises
            // RowUpdated only once a row's edits are posted to the data source.
            RowUpdated?.Invoke(this, new RowObjectEventArgs());
            return null;
        }
    }
}

namespace DevExpress.XtraGrid.Views.BandedGrid
{
    public class BandedGridColumn : GridColumn
    {
        internal GridBand Band;
    }

    public class BandedGridColumnCollection : GridColumnCollection
    {
        public BandedGridColumn AddField(string fieldName)
        {
            var column = new BandedGridColumn { FieldName = fieldName };
            Add(column);
            return column;
        }

        internal override GridColumn CreateColumn() => new BandedGridColumn();
    }

    public class BandedGridOptionsView : GridOptionsView
    {
        private bool _showBands = true, _showColumnHeaders = true;
        public bool ShowBands { get => _showBands; set { if (_showBands != value) { _showBands = value; View?.Changed(); } } }
        public bool ShowColumnHeaders { get => _showColumnHeaders; set { if (_showColumnHeaders != value) { _showColumnHeaders = value; View?.Changed(); } } }
    }

    /// <summary>A header over its columns (or over its child bands).</summary>
    public class GridBand
    {
        internal GridBand(BandedGridView view, GridBand parent, string caption)
        {
            View = view;
            Parent = parent;
            Caption = caption;
            Columns = new GridBandColumnCollection(this);
            Children = new GridBandCollection(view, this);
        }

        internal readonly BandedGridView View;
        internal readonly GridBand Parent;
        internal readonly string Caption;

        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public GridBandColumnCollection Columns { get; }
        public GridBandCollection Children { get; }
        /// <summary>
        /// Width is stored but never read, so a band's width does not size its columns, unlike in
        /// DevExpress.
        /// </summary>
        public int Width { get; set; }
    }

    public class GridBandCollection : Collection<GridBand>
    {
        private readonly BandedGridView _view;
        private readonly GridBand _parent;

        internal GridBandCollection(BandedGridView view, GridBand parent) { _view = view; _parent = parent; }

        public GridBand AddBand(string caption)
        {
            var band = new GridBand(_view, _parent, caption);
            Add(band);
            return band;
        }

        protected override void InsertItem(int index, GridBand item) { base.InsertItem(index, item); _view.Changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); _view.Changed(); }
        protected override void ClearItems() { base.ClearItems(); _view.Changed(); }
    }

    public class GridBandColumnCollection : Collection<BandedGridColumn>
    {
        private readonly GridBand _band;
        internal GridBandColumnCollection(GridBand band) { _band = band; }

        internal void Reorder(Func<GridColumn, int> key)
        {
            var ordered = this.OrderBy<BandedGridColumn, int>(key).ToList();
            Items.Clear();
            foreach (var column in ordered) Items.Add(column);
        }

        protected override void InsertItem(int index, BandedGridColumn item)
        {
            if (item.Band != null && item.Band != _band) item.Band.Columns.Remove(item);
            item.Band = _band;
            base.InsertItem(index, item);
            _band.View.Changed();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Band = null;
            base.RemoveItem(index);
            _band.View.Changed();
        }

        protected override void ClearItems()
        {
            foreach (var column in this) column.Band = null;
            base.ClearItems();
            _band.View.Changed();
        }
    }

    /// <summary>A grid view whose columns are shown band by band; a column's header names its bands
    /// ("Band / Child band"), followed by its caption when column headers are shown.</summary>
    public class BandedGridView : GridView
    {
        public BandedGridView() { Bands = new GridBandCollection(this, null); }

        public GridBandCollection Bands { get; }
        public new BandedGridColumnCollection Columns => (BandedGridColumnCollection)base.Columns;
        public new BandedGridOptionsView OptionsView => (BandedGridOptionsView)base.OptionsView;

        public new BandedGridHitInfo CalcHitInfo(Point pt) => Hit(new BandedGridHitInfo(), pt);

        internal override GridColumnCollection CreateColumns() => new BandedGridColumnCollection();
        internal override GridOptionsView CreateOptionsView() => new BandedGridOptionsView();
        internal override bool HeadersVisible => OptionsView.ShowBands || OptionsView.ShowColumnHeaders;
        internal override IEnumerable<GridColumn> DisplayColumns() => Walk(Bands);

        private static IEnumerable<GridColumn> Walk(GridBandCollection bands) =>
            bands.SelectMany(b => b.Columns.Where(c => c.Visible).Cast<GridColumn>().Concat(Walk(b.Children)));

        /// <summary>
        /// Bands get no header row of their own here. A column's single header joins its band
        /// captions, for example "Band / Child band / Caption". DevExpress draws each band as a
        /// separate header above its columns instead.
        /// </summary>
        internal override string HeaderText(GridColumn column)
        {
            var parts = new List<string>();
            if (OptionsView.ShowBands)
                for (var band = (column as BandedGridColumn)?.Band; band != null; band = band.Parent)
                    parts.Insert(0, band.Caption);
            if (OptionsView.ShowColumnHeaders && !string.IsNullOrEmpty(column.Caption)) parts.Add(column.Caption);
            return string.Join(" / ", parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        internal override void ReorderColumns(Func<GridColumn, int> key)
        {
            base.ReorderColumns(key);
            ReorderBands(Bands, key);
        }

        private static void ReorderBands(GridBandCollection bands, Func<GridColumn, int> key)
        {
            foreach (var band in bands)
            {
                band.Columns.Reorder(key);
                ReorderBands(band.Children, key);
            }
        }
    }
}

namespace DevExpress.XtraGrid.Views.BandedGrid.ViewInfo
{
    public class BandedGridHitInfo : GridHitInfo
    {
        internal BandedGridHitInfo() { }
    }
}
