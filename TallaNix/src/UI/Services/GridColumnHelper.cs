/*
 * Adapts a grid column to data held on row objects, which may be reached through an inner-item
 * getter, and adds a context menu for bulk edits. GridColumnHelperBase supplies do-nothing
 * defaults, the inner-item lookup and a walk over rows to the end of the list.
 * PropDescrGridColumnHelper reads and writes one property through a PropertyDescriptor. Its
 * CellMenu offers commands for the clicked cell: fill its value down to the end of the list, or
 * copy, clear or number the value across the selected rows. After a command that writes, the
 * form's view is reset so the grid shows the new values.
 */
using System;
using System.ComponentModel;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using QUANOVAN.Soldario.Util.Xml;
using System.Windows.Forms;

namespace TallaNix.UI.Services
{
    /// <summary>
    /// Base for per-column helpers. The virtual members default to no menu, no cell value and
    /// ignored writes, so a subclass overrides only what its column supports.
    /// </summary>
    public abstract class GridColumnHelperBase
    {
        private readonly IItemsViewImplementation _form;
        private readonly GridColumn _gridColumn;

        protected GridColumnHelperBase(IItemsViewImplementation form, GridColumn gridColumn)
        {
            this._form = form;
            this._gridColumn = gridColumn;
        }

        public IItemsViewImplementation Form { get { return this._form; } }
        public GridColumn GridColumn { get { return this._gridColumn; } }

        /// <summary>
        /// Optional mapping from a grid row object to the object that holds the column's data.
        /// While it is unset, every row is its own inner item. A null result marks the row as a
        /// dummy, and all the helpers skip dummy rows.
        /// </summary>
        private Func<object, object> _innerItemGetter;
        public Func<object, object> InnerItemGetter { set { this._innerItemGetter = value; } }

        public virtual GridViewMenu TryCreateMenu(object item, int rowHandle)
        {
            return null;
        }
        public virtual bool TryGetSourceValueForCell(object item, out object value)
        {
            value = null;
            return false;
        }

        public virtual object GetSourceValue(object item)
        {
            return null;
        }
        public virtual void SetSourceValue(object item, object value)
        {
        }

        /// <summary>
        /// True whenever the getter maps the row to null, or, with no getter set, when the row
        /// itself is null.
        /// </summary>
        public bool IsDummy(object item)
        {
            return this.GetInnerItem(item) == null;
        }

        protected object GetInnerItem(object item)
        {
            return this._innerItemGetter == null ? item : this._innerItemGetter(item);
        }

        /// <summary>
        /// Walks data rows from startRowHandle up to DataRowCount minus one, skipping null rows and
        /// null inner items, and hands each remaining inner item to the action. If startRowHandle
        /// is at or past DataRowCount, nothing runs.
        /// </summary>
        protected void ProceedListTillEnd(int startRowHandle, Action<object> innerItemAction)
        {
            for (int rowHandle = startRowHandle; rowHandle < this.Form.GridView.DataRowCount; rowHandle++)
            {
                var elemItem = this.Form.GridView.GetRow(rowHandle);
                if (elemItem == null)
                    continue;
                var innerItem = GetInnerItem(elemItem);
                if (innerItem == null)
                    continue;
                innerItemAction.Invoke(innerItem);
            }
        }
    }

    /// <summary>
    /// Binds the column to one property of the inner item, found by name on componentType through
    /// TypeDescriptor. The collection indexer gives null when no property has that name.
    /// </summary>
    public class PropDescrGridColumnHelper : GridColumnHelperBase
    {
        private readonly Type _componentType;
        private readonly PropertyDescriptor _propertyDescriptor;

        public PropDescrGridColumnHelper(IItemsViewImplementation form, GridColumn gridColumn, Type componentType, string propName):
            base(form, gridColumn)
        {
            this._componentType = componentType;
            this._propertyDescriptor = TypeDescriptor.GetProperties(componentType)[propName];
        }

        public PropertyDescriptor PropertyDescriptor {
            get { return this._propertyDescriptor; }
        }

        /// <summary>
        /// Dummy rows get no menu. Otherwise a new CellMenu is built for this click and keeps the
        /// row handle and the inner item under it.
        /// </summary>
        public override GridViewMenu TryCreateMenu(object item, int rowHandle)
        {
            var innerItem = this.GetInnerItem(item);
            if (innerItem == null)
                return null;
            return new CellMenu(this, item, rowHandle, innerItem);
        }
        /// <summary>
        /// Unlike GetSourceValue, this passes the raw property value through
        /// UiUtils.PrepareCellValue with the column's UnboundType. It reports false only for dummy
        /// rows, so the caller can leave that cell empty.
        /// </summary>
        public override bool TryGetSourceValueForCell(object item, out object value)
        {
            value = null;
            
            var innerItem = this.GetInnerItem(item);
            if (innerItem == null)
                return false;
            value = this._propertyDescriptor.GetValue(innerItem);
            value = UiUtils.PrepareCellValue(this.GridColumn.UnboundType, value);
            return true;
        }
        public override object GetSourceValue(object item)
        {
            var innerItem = this.GetInnerItem(item);
            if (innerItem == null)
                return null;
            return this._propertyDescriptor.GetValue(innerItem);
        }

        /// <summary>
        /// Writes go straight through the PropertyDescriptor, and a dummy row drops the value
        /// without any error.
        /// </summary>
        public override void SetSourceValue(object item, object value)
        {
            var innerItem = this.GetInnerItem(item);
            if (innerItem == null)
                return;
            this._propertyDescriptor.SetValue(innerItem, value);
        }

        /// <summary>
        /// Context menu for one cell. Its commands copy, clear or number the column's value across
        /// rows and then reset the form's view.
        /// </summary>
        protected class CellMenu : GridViewMenu
        {
            /// <summary>
            /// Command ids passed to CreateMenuItem. OnMenuItemClick switches on the same values
            /// from the item's Tag, so any change here must match in both places.
            /// </summary>
            private const int DuplicateValueToEndCommandId = 2;
            private const int ClearValueOnSelectedRowsCommandId = 11;
            private const int DuplicateValueOnSelectedRowsCommandId = 12;
            private const int DuplicateValueOnSelectedRowsWithGrowCommandId = 13;

            private readonly int _rowHandle;
            private readonly object _innerItem;
            private readonly PropDescrGridColumnHelper _columnHelper;
            private readonly PropertyDescriptor _propertyDescriptor;

            public CellMenu(PropDescrGridColumnHelper columnHelper, object item, int rowHandle, object innerItem) :
                base(columnHelper.Form.GridView)
            {
                _columnHelper = columnHelper;
                this._rowHandle = rowHandle;
                this._innerItem = innerItem;
                this._propertyDescriptor = columnHelper.PropertyDescriptor;
            }

            /// <summary>
            /// A read-only column gets an empty menu. With more than one selected row, the three
            /// bulk commands are offered. With a single row, only the fill-to-end command is
            /// offered, and only when the clicked cell has a non-null value. The value shown in the
            /// captions is read when the menu is built.
            /// </summary>
            protected override void CreateItems()
            {
                Items.Clear();
                if (_columnHelper.GridColumn.ReadOnly)
                    return;
                object value = this._innerItem != null ? this._propertyDescriptor.GetValue(this._innerItem) : null;
                if (View.SelectedRowsCount > 1)
                {
                    Items.Add(CreateMenuItem(string.Format("Текущая колонка, выделенные строки: Размножить значение = {0}", value), null, DuplicateValueOnSelectedRowsCommandId, true));
                    Items.Add(CreateMenuItem("Текущая колонка, выделенные строки: Размножить с нарастанием +1", null, DuplicateValueOnSelectedRowsWithGrowCommandId, true));
                    Items.Add(CreateMenuItem("Текущая колонка, выделенные строки: Очистить значения", null, ClearValueOnSelectedRowsCommandId, true));
                }
                else
                {
                    if (value != null)
                        Items.Add(CreateMenuItem(string.Format("Продублировать значение до конца списка = {0}", value), null, DuplicateValueToEndCommandId, true));
                }
            }
            protected override void OnMenuItemClick(object sender, EventArgs e)
            {
                // When RaiseClickEvent returns true, none of the commands below run.
                if (this.RaiseClickEvent(sender, null))
                    return;
                var menuItem = sender as DXMenuItem;
                if (menuItem == null)
                    return;
                if (menuItem.Tag == null)
                    return;
                // Each command sets this just before its first write. ResetView in the finally
                // block then runs even if a setter throws, and it is skipped when a command
                // returns early without writing.
                bool anyOperation = false;
                try
                {
                    switch ((int)menuItem.Tag)
                    {
                        // "Размножить значение до конца"
                        case DuplicateValueToEndCommandId:
                            {
                                // Copies the clicked cell's current value into every later data
                                // row, and a negative handle ends the command. Example: clicking
                                // row 3 of 10 writes rows 4 through 9.
                                if (this._rowHandle < 0)
                                    return;
                                object value = this._propertyDescriptor.GetValue(this._innerItem);
                                anyOperation = true;
                                this._columnHelper.ProceedListTillEnd(this._rowHandle + 1, it => this._propertyDescriptor.SetValue(it, value));
                                break;
                            }
                            
                        // "Очистить значение выделенных ячеек"
                        case ClearValueOnSelectedRowsCommandId:
                            {
                                // Sets the property to null on each selected data row, including
                                // the clicked one. Negative handles, null rows and dummy rows are
                                // skipped.
                                anyOperation = true;
                                int[] selectedRows = this.View.GetSelectedRows();
                                for (int i = 0; i < selectedRows.Length; i++)
                                {
                                    int rowHandle = selectedRows[i];
                                    if (rowHandle < 0)
                                        continue;
                                    var elemItem = this.View.GetRow(rowHandle);
                                    if (elemItem == null)
                                        continue;
                                    var innerItem = this._columnHelper.GetInnerItem(elemItem);
                                    if (innerItem == null)
                                        continue;
                                    this._propertyDescriptor.SetValue(innerItem, null);
                                }
                                break;
                            }

                        // "Размножить значение выделенных ячеек"
                        case DuplicateValueOnSelectedRowsCommandId:
                            {
                                // The value comes from the clicked row, not from the first
                                // selected row, and it is written to every selected data row.
                                object value = this._propertyDescriptor.GetValue(this._innerItem);
                                anyOperation = true;
                                int[] selectedRows = this.View.GetSelectedRows();
                                for (int i = 0; i < selectedRows.Length; i++)
                                {
                                    int rowHandle = selectedRows[i];
                                    if (rowHandle < 0)
                                        continue;
                                    var elemItem = this.View.GetRow(rowHandle);
                                    if (elemItem == null)
                                        continue;
                                    var innerItem = this._columnHelper.GetInnerItem(elemItem);
                                    if (innerItem == null)
                                        continue;
                                    this._propertyDescriptor.SetValue(innerItem, value);
                                }
                                break;
                            }

                        // "Размножить с нарастанием выделенных ячеек"
                        case DuplicateValueOnSelectedRowsWithGrowCommandId:
                            {
                                // Numbering starts from the first selected row. The command ends
                                // with no write and no view reset if fewer than two rows are
                                // selected, the first handle is negative, or the first row is a
                                // dummy or has a null value.
                                int[] selectedRows = this.View.GetSelectedRows();
                                if (selectedRows.Length < 2)
                                    return;
                                var firstRowHandle = selectedRows[0];
                                if (firstRowHandle < 0)
                                    return;
                                var elem0 = this.View.GetRow(firstRowHandle);
                                if (elem0 == null)
                                    return;
                                var innerItem0 = this._columnHelper.GetInnerItem(elem0);
                                if (innerItem0 == null)
                                    return;
                                var value = this._propertyDescriptor.GetValue(innerItem0);
                                if (value == null)
                                    return;
                                var valueType = value.GetType();
                                valueType = Nullable.GetUnderlyingType(valueType) ?? valueType;
                                int increment;
                                string valuePrefix;
                                string valueSuffix;
                                // The seed value must yield a starting number plus a prefix and a
                                // suffix. If it does not, nothing is written.
                                if (!Utils.TryGetIncrementFormat(value, out increment, out valuePrefix, out valueSuffix))
                                    return;
                                anyOperation = true;
                                for (int i = 1; i < selectedRows.Length; i++)
                                {
                                    // The counter grows before each row, even a skipped one, so
                                    // each number follows the row's position in the selection.
                                    // Example: a seed giving prefix "A", number 5 and an empty
                                    // suffix writes "A6" and "A7" to the next two selected rows.
                                    // If the second row were skipped, the third would still get
                                    // "A7".
                                    increment++;
                                    int rowHandle = selectedRows[i];
                                    if (rowHandle < 0)
                                        continue;
                                    var elemItem = this.View.GetRow(rowHandle);
                                    if (elemItem == null)
                                        continue;
                                    var innerItem = this._columnHelper.GetInnerItem(elemItem);
                                    if (innerItem == null)
                                        continue;
                                    object itemValue;
                                    // The built text is converted to the seed's type. A row whose
                                    // text will not convert keeps its old value.
                                    if (!XmlFns.TryChangeType(valuePrefix + increment + valueSuffix, valueType, out itemValue))
                                        continue;
                                    this._propertyDescriptor.SetValue(innerItem, itemValue);
                                }
                                break;
                            }
                    }
                }
                finally
                {
                    if (anyOperation)
                        this._columnHelper.Form.ResetView();
                }
            }
        }
    }
}
