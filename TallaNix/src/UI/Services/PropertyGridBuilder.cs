/*
 * Builds a DevExpress vertical grid showing one record, with category rows, fixed read-only rows
 * and rows bound to a component property. Initialize must be called first, because it stores the
 * control and hooks the grid's events. Each bound row gets a helper that is kept both in a list
 * and in the row's Tag. The helper loads the property into the cell, writes edited values back
 * during editor validation, and reloads the cell when the property reports a change. Rows added
 * after AddCategoryRow nest under that category, and Clear disposes the helpers before it removes
 * rows and repository items.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using DevExpress.XtraEditors.Repository;
using DevExpress.Data;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraVerticalGrid.Rows;
using DevExpress.XtraVerticalGrid.Events;
using DevExpress.Utils.Menu;

namespace TallaNix.UI.Services
{
    /// <summary>
    /// Provides methods to building property grid with dynamic row value changing.
    /// </summary>
    public class PropertyGridBuilder
    {
        /// <summary>
        /// Links one editor row to a source value. Subclasses read the value in GetSourceValue and
        /// write it in UpdateSourceValueCore, while this base class handles the cell refresh and
        /// the reentrancy guard.
        /// </summary>
        protected abstract class BaseRowHelper
        {
            private readonly PropertyGridBuilder _builder;
            private readonly EditorRow _row;

            protected BaseRowHelper(PropertyGridBuilder builder, EditorRow row)
            {
                this._builder = builder;
                this._row = row;
            }

            protected PropertyGridBuilder Builder { get { return this._builder; } }

            public EditorRow Row { get { return this._row; } }

            /// <summary>
            /// Lazy rows skip the first read, so the cell stays empty until RefreshCellValue is
            /// called. For a lazy row, pressing Escape in the editor is also marked handled by the
            /// grid.
            /// </summary>
            public virtual void Initialize(bool isLazyValue)
            {
                this.IsLazyValue = isLazyValue;
                if (!isLazyValue)
                    RefreshCellValue();
            }

            /// <summary>
            /// Set while UpdateSourceValueCore runs. A nested UpdateSourceValue call in that window
            /// returns without writing, and subclasses read InUpdateSource to ignore change notices
            /// caused by their own write.
            /// </summary>
            private bool _inUpdateSource;
            protected bool InUpdateSource { get { return this._inUpdateSource; } }
            /// <summary>
            /// Turns any exception from the write into its message for ValidatingEditor. Example: a
            /// setter that throws with the message "Out of range" makes this return false, and that
            /// text becomes the editor's error.
            /// </summary>
            public bool TryUpdateSourceValue(object value, out string errText)
            {
                errText = null;
                try
                {
                    UpdateSourceValue(value);
                    return true;
                }
                catch (Exception e)
                {
                    errText = e.Message;
                    return false;
                }
            }
            public void UpdateSourceValue(object value)
            {
                if (_inUpdateSource)
                    return;
                this._inUpdateSource = true;
                try
                {
                    UpdateSourceValueCore(value);
                }
                finally
                {
                    this._inUpdateSource = false;
                }
            }
            public abstract object GetSourceValue();
            protected abstract void UpdateSourceValueCore(object value);
            public void RefreshCellValue()
            {
                RefreshCellValueEx(false);
            }
            /// <summary>
            /// Reads the source before touching the editor, then stores the value through
            /// UiUtils.PrepareCellValue with the row's UnboundType. When cancelEditor is false,
            /// Row.Grid is never read.
            /// </summary>
            protected void RefreshCellValueEx(bool cancelEditor)
            {
                var sourceValue = GetSourceValue();
                if (cancelEditor)
                {
                    // Cancel active editor to refresh editor value.
                    VGridControlBase grid = this.Row.Grid;
                    if (grid.ActiveEditor != null)
                        grid.ActiveEditor.Hide();
                }
                this.Row.Properties.Value = PrepareCellValue(sourceValue);
            }
            private object PrepareCellValue(object value)
            {
                return UiUtils.PrepareCellValue(this.Row.Properties.UnboundType, value);
            }

            public virtual void Dispose()
            {
            }

            public object Tag { get; set; }

            public bool Flag1 { get; set; }

            public bool IsLazyValue { get; private set; }

            public abstract void PopulateContextMenu(DXPopupMenu menu);
        }

        /// <summary>
        /// Binds a row to a named property of one component instance.
        /// TypeDescriptor.GetProperties(component) works per instance, so it also finds properties
        /// supplied by a custom type descriptor.
        /// </summary>
        protected class ComponentPropRowHelper : BaseRowHelper
        {
            public ComponentPropRowHelper(PropertyGridBuilder builder, EditorRow editorRow, object component, string propName)
                : base(builder, editorRow)
            {
                this._component = component;
                this._propDescriptor = TypeDescriptor.GetProperties(component)[propName];
            }

            /// <summary>
            /// Subscribes to the property's change notices after the base read. Every call adds
            /// another handler, so Initialize must run only once per helper; Dispose removes the
            /// handler.
            /// </summary>
            public override void Initialize(bool isLazyValue)
            {
                base.Initialize(isLazyValue);
                this._propDescriptor.AddValueChanged(this._component, OnSourceValueChanged);
            }
            /// <summary>
            /// A change made from outside hides any open editor and reloads the cell. A change made
            /// by this row's own write is ignored through InUpdateSource.
            /// </summary>
            private void OnSourceValueChanged(object sender, EventArgs e)
            {
                if (this.InUpdateSource)
                    return;
                RefreshCellValueEx(true);
            }

            private readonly object _component;
            private readonly PropertyDescriptor _propDescriptor;

            public override object GetSourceValue()
            {
                return this._propDescriptor.GetValue(_component);
            }
            protected override void UpdateSourceValueCore(object value)
            {
                this._propDescriptor.SetValue(_component, value);
            }

            public override void PopulateContextMenu(DXPopupMenu menu)
            {
            }

            public override void Dispose()
            {
                this._propDescriptor.RemoveValueChanged(this._component, OnSourceValueChanged);
            }
        }

        public readonly ContentAlignment LabelTextAlign = ContentAlignment.MiddleLeft;

        /// <summary>
        /// Holds only the helpers of dynamic rows. Refresh reloads them and Clear disposes them, so
        /// rows from AddRow and AddStaticRow are untouched by both.
        /// </summary>
        private readonly List<BaseRowHelper> _rowHelperCollection = new List<BaseRowHelper>();

        private VGridControl _gridControl;
        protected VGridControl GridControl { get { return this._gridControl; } }
        protected CategoryRow CurrCategoryRow { get; set; }

        /// <summary>
        /// Must run before any Add or Build call, since those use the stored control.
        /// </summary>
        public void Initialize(VGridControl gridControl)
        {
            this._gridControl = gridControl;

            _gridControl.LayoutStyle = LayoutViewStyle.SingleRecordView;
            gridControl.CustomUnboundData += gridControl_CustomUnboundData;
            gridControl.CellValueChanging += gridControl_CellValueChanging;
            gridControl.CellValueChanged += gridControl_CellValueChanged;
            gridControl.ValidatingEditor += gridControl_ValidatingEditor;
            gridControl.InvalidValueException += gridControl_InvalidValueException;
            gridControl.ValidateRecord += gridControl_ValidateRecord;
            gridControl.InvalidRecordException += gridControl_InvalidRecordException;
            gridControl.OptionsMenu.EnableContextMenu = true;
            gridControl.PopupMenuShowing += gridControl_PopupMenuShowing;
            gridControl.RecordCellStyle += gridControl_RecordCellStyle;
            gridControl.CustomDrawRowHeaderCell += gridControl_CustomDrawRowHeaderCell;
            gridControl.CustomDrawRowValueCell += gridControl_CustomDrawRowValueCell;
            gridControl.EditorKeyDown += gridControl_EditorKeyDown;
        }
        private void gridControl_EditorKeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape matters, and only when the focused row's helper is lazy.
            if (e.KeyCode != Keys.Escape)
                return;
            var row = this._gridControl.FocusedRow;
            if (row == null)
                return;
            var rowHelper = row.Tag as BaseRowHelper;
            if (rowHelper == null)
                return;
            if (rowHelper.IsLazyValue)
            {
                // Prevents form closing.
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }
        private void gridControl_RecordCellStyle(object sender, GetCustomRowCellStyleEventArgs e)
        {
        }
        /// <summary>
        /// Made on the first draw of a read-only row and kept for every later one.
        /// </summary>
        private Font _boldFont;
        /// <summary>
        /// Read-only rows get bold text in both the header and the value cell, and both handlers
        /// share the one cached font.
        /// </summary>
        private void gridControl_CustomDrawRowHeaderCell(object sender, CustomDrawRowHeaderCellEventArgs e)
        {
            if (e.Row.Properties.ReadOnly)
                e.Appearance.Font = _boldFont ?? (_boldFont = new Font(e.Appearance.Font, FontStyle.Bold));
        }
        private void gridControl_CustomDrawRowValueCell(object sender, CustomDrawRowValueCellEventArgs e)
        {
            if (e.Row.Properties.ReadOnly)
                e.Appearance.Font = _boldFont ?? (_boldFont = new Font(e.Appearance.Font, FontStyle.Bold));
        }
        private void gridControl_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            // Uses the row under the mouse, not the focused row, so the menu belongs to the row
            // that was right-clicked.
            VGridHitInfo hi = this._gridControl.CalcHitInfo(this._gridControl.PointToClient(Cursor.Position));
            if (hi.Row == null)
                return;
            var rowHelper = hi.Row.Tag as BaseRowHelper;
            if (rowHelper == null)
                return;
            rowHelper.PopulateContextMenu(e.Menu);
        }

        public void BeginUpdate()
        {
            this._gridControl.BeginDataUpdate();
        }
        public void EndUpdate()
        {
            this._gridControl.EndDataUpdate();
        }

        /// <summary>
        /// Refreshes the property grid control values.
        /// </summary>
        public void Refresh()
        {
            // Rebinds the grid, then each dynamic row rereads its source. Static rows keep their
            // fixed values.
            this._gridControl.RefreshDataSource();
            foreach (BaseRowHelper baseRowHelper in this._rowHelperCollection)
                baseRowHelper.RefreshCellValue();
        }

        private void gridControl_CustomUnboundData(object sender, CustomDataEventArgs e)
        {
        }
        private void gridControl_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
        }
        private void gridControl_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// Input that is already invalid is left alone. Otherwise the edited value is written to
        /// the source right away, and a setter that throws keeps the editor invalid and shows the
        /// exception's message. Rows with no helper in Tag pass validation without any write.
        /// </summary>
        private void gridControl_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
            if (!e.Valid)
                return;

            BaseRowHelper rowHelper = this._gridControl.FocusedRow.Tag as BaseRowHelper;
            if (rowHelper != null)
            {
                string errText;
                e.Valid = rowHelper.TryUpdateSourceValue(e.Value, out errText);
                if (!e.Valid)
                    e.ErrorText = errText;
            }
        }

        private void gridControl_InvalidValueException(object sender, InvalidValueExceptionEventArgs e)
        {
        }

        private void gridControl_ValidateRecord(object sender, ValidateRecordEventArgs e)
        {
        }

        private void gridControl_InvalidRecordException(object sender, InvalidRecordExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Helpers are disposed first, so their change handlers are removed before the rows go.
        /// Resetting CurrCategoryRow sends the next rows to the root until a new category is added.
        /// </summary>
        public virtual void Clear()
        {
            foreach (BaseRowHelper baseRowHelper in this._rowHelperCollection)
                baseRowHelper.Dispose();
            this._rowHelperCollection.Clear();

            //closing editor to avoid meaningless "changed" events.
            this._gridControl.CloseEditor();

            this._gridControl.Rows.Clear();
            this._gridControl.RepositoryItems.Clear();
            this.CurrCategoryRow = null;
        }
        /// <summary>
        /// Layout is suspended while a subclass's BuildCore adds rows, and afterwards it is resumed
        /// with a forced layout pass.
        /// </summary>
        public void Build()
        {
            this._gridControl.SuspendLayout();
            BuildCore();
            this._gridControl.ResumeLayout(true);
        }
        protected virtual void BuildCore()
        {
        }

        private CategoryRow EnsureCategoryRow()
        {
            return CurrCategoryRow ?? AddCategoryRow(null);
        }

        /// <summary>
        /// Categories always go to the grid root. The new one becomes current, so later Add calls
        /// nest under it.
        /// </summary>
        public CategoryRow AddCategoryRow(string caption)
        {
            var categoryRow = new CategoryRow();
            categoryRow.Properties.Caption = caption;
            _gridControl.Rows.Add(categoryRow);
            this.CurrCategoryRow = categoryRow;
            return categoryRow;
        }

        /// <summary>
        /// Plain row with no helper: edits stay in the row's own Value, and this class never writes
        /// them to a source.
        /// </summary>
        public EditorRow AddRow(string caption, UnboundColumnType columnType, RepositoryItem ri, bool readOnly)
        {
            var editorRow = new EditorRow();
            editorRow.Properties.Caption = caption;
            editorRow.Properties.UnboundType = columnType;
            editorRow.Properties.ReadOnly = readOnly;
            editorRow.Properties.RowEdit = ri;
            if (this.CurrCategoryRow != null)
                this.CurrCategoryRow.ChildRows.Add(editorRow);
            else
                this._gridControl.Rows.Add(editorRow);
            return editorRow;
        }
        /// <summary>
        /// Read-only row whose value is set once. Because it is not in the helper list, Refresh
        /// never changes it.
        /// </summary>
        public EditorRow AddStaticRow(string caption, object value, UnboundColumnType columnType = UnboundColumnType.String)
        {
            var editorRow = new EditorRow();
            editorRow.Properties.Caption = caption;
            editorRow.Properties.UnboundType = columnType;
            editorRow.Properties.ReadOnly = true;
            editorRow.Properties.Value = value;
            if (this.CurrCategoryRow != null)
                this.CurrCategoryRow.ChildRows.Add(editorRow);
            else
                this._gridControl.Rows.Add(editorRow);
            return editorRow;
        }
        /// <summary>
        /// The helper reads the property into the cell before the row is attached to the grid. This
        /// works because that first refresh passes cancelEditor as false and so never reads
        /// Row.Grid. ValidatingEditor, EditorKeyDown and the context menu all find the helper
        /// through Tag.
        /// </summary>
        public EditorRow AddDynamicRow(string caption, object component, string propName, UnboundColumnType columnType = UnboundColumnType.String, RepositoryItem ri = null, bool readOnly = false)
        {
            var editorRow = new EditorRow();
            editorRow.Properties.Caption = caption;
            editorRow.Properties.UnboundType = columnType;
            editorRow.Properties.ReadOnly = readOnly;
            editorRow.Properties.RowEdit = ri;
            var rowHelper = new ComponentPropRowHelper(this, editorRow, component, propName);
            this._rowHelperCollection.Add(rowHelper);
            rowHelper.Initialize(false);
            editorRow.Tag = rowHelper;
            if (this.CurrCategoryRow != null)
                this.CurrCategoryRow.ChildRows.Add(editorRow);
            else
                this._gridControl.Rows.Add(editorRow);
            return editorRow;
        }
    }
}
