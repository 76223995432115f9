/*
 * Drives a DevExpress grid that lists and edits the conditions of a host supplied by a subclass
 * through GetConditionsHost, with UseExtraColumn deciding whether a usage-type column is added.
 * Callers must run CreateView, then Initialize, then WriteUi. Initialize configures the grid,
 * builds the columns and subscribes to settings and refresh events. WriteUi binds the host's
 * condition collection through the view's binding source and restores the current item. A change
 * of the current row travels from the binding source through a lagged execution manager and
 * BeginInvoke on the main form to the CurrItemChanged event, and a right-click menu adds or
 * removes conditions through the host before resetting the bindings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using TallaNix.Data;
using TallaNix.UI.Services;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using QUANOVAN.Soldario.Util;
using SharedResources;

namespace TallaNix.UI.ConditionGrid
{
	public abstract class ControllerBase : IContentController, IItemsViewImplementation
	{
		protected readonly AppInfrastructure Infr;
		private View _view;
		/// <summary>
		/// Set only while WriteUi runs; while it is true OnCurrItemChanged raises nothing, so row
		/// moves made during rebinding do not notify subscribers synchronously.
		/// </summary>
		private bool _lockEvents;
		/// <summary>
		/// Created in the constructor with UiInvokeOnCurrItemChanged as its action. Each
		/// CurrentChanged of the binding source orders an execution on it, and Dispose releases it.
		/// </summary>
		private readonly LaggedExecutionManager _currentItemChangedExecutionManager;
		/// <summary>
		/// Created in Initialize and registered with the grid's repository items;
		/// gridView_CustomRowCellEdit swaps it into the Value cells of rows whose UseTt() returns
		/// false.
		/// </summary>
		private RepositoryItem _emptyEditor;

		protected ControllerBase()
		{
			Infr = AppInfrastructure.Instance;
			_currentItemChangedExecutionManager = new LaggedExecutionManager(UiInvokeOnCurrItemChanged);
		}

		public View View
		{
			get { return _view; }
		}

		System.Windows.Forms.Control IContentController.View
		{
			get
			{
				return _view;
			}
		}

		public ServerModel ServerModel { get; private set; }
		public IHaveConditions ConditionsHost { get; private set; }

		public event EventHandler CurrItemChanged;

		/// <summary>
		/// The field is set before view.SetController runs, so View is already non-null from that
		/// call on.
		/// </summary>
		public void CreateView()
		{
			var view = new View();
			SetView(view);
			view.SetController(this);
		}

		private void SetView(View view)
		{
			_view = view;
		}

		public void Initialize()
		{
			// Must run after CreateView, since every step below dereferences _view.
			_view.Initialize();

			var gridControl = _view.gridControl;
			var gridView1 = _view.gridView1;

			gridView1.OptionsBehavior.AllowAddRows = DefaultBoolean.True;
			gridView1.OptionsBehavior.AllowDeleteRows = DefaultBoolean.True;
			gridView1.OptionsBehavior.AutoPopulateColumns = false;
			gridView1.OptionsBehavior.EditorShowMode = EditorShowMode.Click;
			gridView1.OptionsSelection.MultiSelect = true;
			gridView1.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
			gridView1.OptionsView.ShowGroupPanel = false;
			gridView1.OptionsView.ColumnAutoWidth = true;
			gridView1.OptionsView.AllowHtmlDrawHeaders = true;
			gridView1.OptionsView.EnableAppearanceEvenRow = true;
			gridView1.OptionsView.RowAutoHeight = true;
			gridView1.OptionsView.ShowAutoFilterRow = false;
			gridView1.OptionsCustomization.AllowColumnMoving = false;
			gridView1.OptionsCustomization.AllowQuickHideColumns = false;
			gridView1.OptionsDetail.EnableMasterViewMode = false;
			gridView1.OptionsHint.ShowColumnHeaderHints = true;

			gridView1.MouseDown += gridView_MouseDown;

			// Runs after the hard-coded MultiSelectMode and EditorShowMode above, so the values
			// from the application settings replace them.
			ApplyGlobalSettings();

			// свой биндинг для гридконтрола
			_view.itemsBindingSource.CurrentChanged += itemsBindingSource_CurrentChanged;

			// Global settings are applied again on every settings change, until Dispose.
			Infr.SettingsChanged.AddListener(OnSettingsChanged);

			Infr.RefreshViews += OnRefreshViews;
			// The columns are built explicitly because AutoPopulateColumns was switched off above.
			BuildColumns();

			gridView1.CustomDrawCell += gridView_CustomDrawCell;
			gridView1.RowUpdated += gridView_RowUpdated;
			gridView1.ValidatingEditor += gridView_ValidatingEditor;
			gridView1.CustomRowCellEdit += gridView_CustomRowCellEdit;

			_emptyEditor = new RepositoryItem();
			gridControl.RepositoryItems.Add(_emptyEditor);
		}

		private void OnRefreshViews(object sender, EventArgs e)
		{
			ResetItems();
		}

		private void gridView_RowUpdated(object sender, RowObjectEventArgs e)
		{
		}

		private void gridView_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
		{
		}

		private void ApplyGlobalSettings()
		{
			var gridView = _view.gridView1;

			gridView.OptionsSelection.MultiSelectMode = Infr.GridMultiSelectMode;
			gridView.OptionsBehavior.EditorShowMode = Infr.GridEditorShowMode;
		}

		private void OnSettingsChanged(object x1, object x2)
		{
			ApplyGlobalSettings();
		}

		public void WriteUi()
		{
			// The flag is cleared in finally, so an exception from GetConditionsHost or the
			// binding code does not leave change notifications suppressed for good.
			_lockEvents = true;
			try
			{
				// Captured before rebinding, because resetting the data source changes Current; it
				// is used below to keep the user on the same condition.
				var lastItem = CurrItem;

				ServerModel = Infr.ServerModel;
				ConditionsHost = GetConditionsHost();

				var itemList = ConditionsHost != null ? ConditionsHost.ConditionCollection : null;
				// Clearing DataSource first makes the binding source rebind even when the host
				// returns the same collection object as before.
				_view.itemsBindingSource.DataSource = null;
				_view.itemsBindingSource.DataSource = itemList;
				_view.gridControl.DataSource = _view.itemsBindingSource;

				// Example: if the previous current item is still in the new list, it stays
				// current; if it was removed, the first item becomes current; with a null or empty
				// list, no current item is chosen.
				if (itemList != null && itemList.Count > 0)
				{
					if (lastItem != null && itemList.Contains(lastItem))
						CurrItem = lastItem;
					else
						CurrItem = itemList[0];
				}

				// While _lockEvents is true, this call returns without raising CurrItemChanged.
				OnCurrItemChanged();

				// добавить элемент - доступность
				_view.addBarLargeButtonItem.Enabled = itemList != null;
			}
			finally
			{
				_lockEvents = false;
			}
		}

		/// <summary>
		/// Called on every WriteUi; returning null leaves the grid empty and disables the add
		/// button.
		/// </summary>
		protected abstract IHaveConditions GetConditionsHost();


		public Condition CurrItem
		{
			get { return _view.itemsBindingSource.Current as Condition; }
			set
			{
				// The setter ignores null and the already-current item, and an item not found in
				// the binding source (IndexOf gives -1) leaves the position unchanged.
				var oldItem = _view.itemsBindingSource.Current as Condition;
				if (ReferenceEquals(value, oldItem)) return;
				if (value == null) return;
				int idx = _view.itemsBindingSource.IndexOf(value);
				if (idx >= 0) _view.itemsBindingSource.Position = idx;
			}
		}

		/// <summary>
		/// Raises the event with a null sender; both the posted path from the binding source and
		/// ResetCurrentItemAndDependentUi end here.
		/// </summary>
		internal void OnCurrItemChanged()
		{
			if (!_lockEvents)
			{
				var handler = CurrItemChanged;
				if (handler != null)
					handler(null, EventArgs.Empty);
			}
		}

		private void itemsBindingSource_CurrentChanged(object sender, EventArgs e)
		{
			OrderOnCurrItemChanged();
		}

		/// <summary>
		/// Does not raise the event directly: the lagged manager calls UiInvokeOnCurrItemChanged,
		/// which posts OnCurrItemChanged to the main form's thread.
		/// </summary>
		internal void OrderOnCurrItemChanged()
		{
			_currentItemChangedExecutionManager.OrderExecution();
		}

		private void UiInvokeOnCurrItemChanged()
		{
			UiInvoke(OnCurrItemChanged);
		}

		protected void UiInvoke(Action action)
		{
			// BeginInvoke queues the action on the main form's UI thread and returns without
			// waiting for it to run.
			Infr.MainForm.BeginInvoke(action);
		}

		#region IItemsViewImplementation Members

		GridView IItemsViewImplementation.GridView
		{
			get { return _view.gridView1; }
		}

		void IItemsViewImplementation.ResetView()
		{
			ResetItems();
		}

		#endregion

		public void ResetCurrentItemAndDependentUi()
		{
			ResetCurrentItem();
			OnCurrItemChanged();
		}

		public void ResetCurrentItem()
		{
			// Only makes the bound controls reread the current item; it does not move the
			// position.
			_view.itemsBindingSource.ResetCurrentItem();
		}

		internal void ResetItems()
		{
			// With false, the binding source tells bound controls to reread all items without
			// signalling a schema change, so the built columns are kept.
			_view.itemsBindingSource.ResetBindings(false);
		}

		private void BuildColumns()
		{
			var gridControl = _view.gridControl;
			var gridView = _view.gridView1;

			// Очищаем все колонки
			gridView.Columns.Clear();

			// выпадающий список - тип сравнения
			var operationTypes = EnumTranslator.Instance.CreateList<ConditionOperationType>();
			// DropDownRows equals the number of enum entries, so the popup lists them all; the
			// lookup stores the Key of the chosen entry in OperationType and shows its Value.
			var dataLke = new RepositoryItemLookUpEdit
			              	{
			              		DataSource = operationTypes,
			              		ValueMember = "Key",
			              		DisplayMember = "Value",
			              		ShowHeader = false,
			              		PopupFormMinSize = new Size(50, 50),
			              		DropDownRows = operationTypes.Count,
			              	};
			// The default lookup columns are replaced with a single Value column, which, with
			// ShowHeader false, shows only the translated text.
			dataLke.Columns.Clear();
			dataLke.Columns.Add(new LookUpColumnInfo("Value"));
			gridControl.RepositoryItems.Add(dataLke);

			var colOperationType = gridView.Columns.AddVisible("OperationType");
			colOperationType.OptionsColumn.ReadOnly = false;
			colOperationType.Name = "OperationType";
			colOperationType.Caption = "Тип";
			colOperationType.Width = 80;
			colOperationType.MaxWidth = 100;
			colOperationType.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
			colOperationType.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
			colOperationType.ColumnEdit = dataLke;
			// The helper is kept in the column's Tag, where CreateMenu reads it back as
			// GridColumnHelperBase to build the column's own context menu.
			var helperOperationType = new PropDescrGridColumnHelper(this, colOperationType, typeof(Condition), "OperationType");
			colOperationType.Tag = helperOperationType;

			// редактор числовых значений в таблице
			var dataRte = new RepositoryItemTextEdit();
			dataRte.Mask.MaskType = MaskType.Numeric;
			// Numeric mask with digit grouping, at least one integer digit and up to six
			// fractional digits.
			dataRte.Mask.EditMask = "#,#######0.######";
			gridControl.RepositoryItems.Add(dataRte);

			var colValue = gridView.Columns.AddVisible("Value");
			colValue.OptionsColumn.ReadOnly = false;
			colValue.Name = "Value";
			colValue.Caption = "Значение";
			colValue.ColumnEdit = dataRte;
			colValue.Width = 50;
			colValue.MaxWidth = 90;
			colValue.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
			colValue.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Near;
			var helperValue = new PropDescrGridColumnHelper(this, colValue, typeof(Condition), "Value");
			colValue.Tag = helperValue;

			var colTag = gridView.Columns.AddVisible("TagIdPresentation");
			colTag.Name = "TagIdPresentation";
			colTag.Caption = "К:КП:Об";
			colTag.Width = 80;
			colTag.MaxWidth = 100;
			colTag.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
			colTag.DisplayFormat.FormatType = FormatType.Custom;
			// TagIdPresentation strings are shown through CustomFormatter, which rewrites a
			// parsable tag id as its three parts separated by spaces.
			colTag.DisplayFormat.Format = new CustomFormatter();

			var colObjName = gridView.Columns.AddVisible("ObjectName");
			colObjName.Name = "ObjectName";
			colObjName.Caption = "Наименование телепараметра";
			colObjName.Width = 150;
			colObjName.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;

			// The subclass decides whether the UsageType column is added; it is built the same way
			// as the OperationType column.
			if (UseExtraColumn())
			{
				// выпадающий список - тип действия в условии
				var usageTypes = EnumTranslator.Instance.CreateList<ConditionUsageType>();
				var lke = new RepositoryItemLookUpEdit
				          	{
				          		DataSource = usageTypes,
				          		ValueMember = "Key",
				          		DisplayMember = "Value",
				          		ShowHeader = false,
				          		PopupFormMinSize = new Size(50, 50),
				          		DropDownRows = usageTypes.Count,
				          	};
				lke.Columns.Clear();
				lke.Columns.Add(new LookUpColumnInfo("Value"));
				gridControl.RepositoryItems.Add(lke);

				var colUsageType = gridView.Columns.AddVisible("UsageType");
				colUsageType.OptionsColumn.ReadOnly = false;
				colUsageType.Name = "UsageType";
				colUsageType.Caption = "Свойства";
				colUsageType.Width = 130;
				colUsageType.MaxWidth = 180;
				colUsageType.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
				colUsageType.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
				colUsageType.ColumnEdit = lke;
				var helperUsageType = new PropDescrGridColumnHelper(this, colUsageType, typeof(Condition), "UsageType");
				colUsageType.Tag = helperUsageType;
			}
		}

		private void gridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
		{
			var gridView1 = (GridView)sender;
			// Returns before GetRow for the invalid handle; rows that are not Condition objects
			// keep the column's default editor.
			if (e.RowHandle == GridControl.InvalidRowHandle)
				return;
			var row = gridView1.GetRow(e.RowHandle) as Condition;
			if (row == null)
				return;
			var columnName = e.Column.Name;
			// Value cells of rows whose UseTt() returns false get the plain _emptyEditor instead
			// of the numeric mask editor; all other cells keep their column editor.
			if (columnName == "Value" && !row.UseTt())
				e.RepositoryItem = _emptyEditor;
		}

		private void gridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
		{
		}

		private void gridView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button != System.Windows.Forms.MouseButtons.Right)
				return;

			var gridView = _view.gridView1;

			var hi = gridView.CalcHitInfo(new Point(e.X, e.Y));
			if (!hi.InRow)
				return;

			// Read before any selection change below, so the menu and the later single-row check
			// see the count at the moment of the click.
			var selectedRows = gridView.SelectedRowsCount;

			var rowHandle = hi.RowHandle;
			var row = gridView.GetRow(rowHandle) as Condition;
			// In CellSelect mode with several rows selected, calling SelectRow on each selected
			// handle extends the selection to whole rows, so the delete item acts on full rows.
			// BeginSelection and EndSelection batch these changes into one update.
			if (rowHandle >= 0 && selectedRows > 1 && gridView.OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect)
			{
				gridView.BeginSelection();
				try
				{
					foreach (var selectedHandle in gridView.GetSelectedRows())
						gridView.SelectRow(selectedHandle);
				}
				finally
				{
					gridView.EndSelection();
				}
			}

			var menu = CreateMenu(hi, row, selectedRows);

			// When the menu has no items, nothing is shown and neither focus nor selection
			// changes.
			if (menu == null || menu.Items.Count == 0)
				return;

			gridView.FocusedRowHandle = rowHandle;
			if (hi.Column != null)
				gridView.FocusedColumn = hi.Column;
			// With one or no row selected, the click replaces the selection with the clicked row;
			// with more, the existing selection is kept for the delete item.
			if (selectedRows <= 1)
			{
				gridView.ClearSelection();
				gridView.SelectRow(rowHandle);
			}
			menu.Show(hi.HitPoint);
		}

		private GridViewMenu CreateMenu(GridHitInfo hi, Condition item, int selectedRowsCount)
		{
			var gridView = _view.gridView1;

			var rowHandle = hi.RowHandle;
			var column = hi.Column;
			// A column whose Tag holds a helper may build its own menu; otherwise, or if the
			// helper returns null, a plain GridViewMenu for the view is used.
			var columnHelper = column == null
			                   	? null
			                   	: column.Tag as GridColumnHelperBase;
			GridViewMenu menu = null;
			if (columnHelper != null)
				menu = columnHelper.TryCreateMenu(item, rowHandle);
			menu = menu ?? new GridViewMenu(gridView);
			menu.Init(hi);
			// Negative row handles, such as the new-item row, get only the add item; data rows get
			// either delete-selected, or add and delete, depending on the selection count.
			if (rowHandle >= 0)
			{
				#region Запись
				if (selectedRowsCount > 1)
				// множественное выделение строк
				{
					// BeginGroup draws a separator only when the helper has already put items in
					// the menu.
					var menuRem = new DXMenuItem
					              	{
					              		Caption = "Удалить выделенные строки",
					              		Image = SharedImageCollectionComponent.Instance.BoxDel24,
					              		BeginGroup = menu.Items.Count > 0,
					              	};
					menuRem.Click += (s, ea) =>
					                 	{
					                 		// The selected rows are read when the item is clicked,
					                 		// not when the menu was built. They are copied to an
					                 		// array before any removal, so removing conditions
					                 		// cannot shift handles that are still being read.
					                 		var selectedRows = gridView.GetSelectedRows();
					                 		var rowsToDelete = new Condition[selectedRows.Length];
					                 		int j = 0;
					                 		// Negative handles and rows that are not Condition
					                 		// leave trailing null slots; example: selected handles
					                 		// {0, 2, -1} fill two slots and leave the third null.
					                 		foreach (var selectedCondition in selectedRows.Where(xrowHandle => xrowHandle >= 0).Select(xrowHandle => gridView.GetRow(xrowHandle)).OfType<Condition>())
					                 			rowsToDelete[j++] = selectedCondition;

					                 		foreach (var selectedCondition in rowsToDelete)
					                 		{
					                 			// Filled slots come first, so the first null marks
					                 			// the end of the collected conditions.
					                 			if (selectedCondition == null)
					                 				break;
					                 			ConditionsHost.RemoveCondition(selectedCondition, true);
					                 		}
					                 		// Rereads the list after removal so the grid drops the
					                 		// deleted rows.
					                 		_view.itemsBindingSource.ResetBindings(false);
					                 	};
					menu.Items.Add(menuRem);
				}
				else // if (selectedRowsCount > 1)
				{
					var menuAdd = new DXMenuItem
					              	{
					              		Caption = "Добавить строку",
					              		Image = SharedImageCollectionComponent.Instance.BoxAdd24,
					              		BeginGroup = menu.Items.Count > 0,
					              	};
					menuAdd.Click += (s, ea) => AddItemAsCurrent();
					menu.Items.Add(menuAdd);
					var menuRem = new DXMenuItem
					              	{
					              		Caption = "Удалить строку",
					              		Image = SharedImageCollectionComponent.Instance.BoxDel24,
					              	};
					menuRem.Click += (s, ea) =>
					                 	{
					                 		// Removes the condition captured when the menu was
					                 		// built, that is, the row under the mouse.
					                 		ConditionsHost.RemoveCondition(item, true);
					                 		_view.itemsBindingSource.ResetBindings(false);
					                 	};
					menu.Items.Add(menuRem);
				} // if (selectedRowsCount > 1)
				#endregion
			}
			else
			{
				#region Добавление
				var menuAdd = new DXMenuItem
				              	{
				              		Caption = "Добавить строку",
				              		Image = SharedImageCollectionComponent.Instance.BoxAdd24,
				              		BeginGroup = menu.Items.Count > 0,
				              	};
				menuAdd.Click += (s, ea) => AddItemAsDefault();
				menu.Items.Add(menuAdd);
				#endregion
			}

			return menu;
		}

		public void AddItem()
		{
			AddItemAsDefault();
		}

		/// <summary>
		/// Does nothing until WriteUi has found a host. The collection is assigned to the binding
		/// source again before ResetItems, so the grid shows the newly added condition.
		/// </summary>
		public void AddItemAsDefault()
		{
			var host = ConditionsHost;
			if (host == null)
				return;
			host.AddCondition();
			_view.itemsBindingSource.DataSource = host.ConditionCollection;
			ResetItems();
		}

		/// <summary>
		/// Both the row-menu add and the empty-area add end in AddItemAsDefault, so the new
		/// condition is added the same way in either case.
		/// </summary>
		public void AddItemAsCurrent()
		{
			AddItemAsDefault();
		}

		public void EditItem()
		{
			var condition = CurrItem;
		}

		/// <summary>
		/// Read once, while Initialize builds the columns.
		/// </summary>
		protected abstract bool UseExtraColumn();

		#region Implementation of IDisposable

		/// <summary>
		/// Only the lagged manager and the RefreshViews and settings subscriptions are released
		/// here. The grid event handlers stay attached.
		/// </summary>
		public void Dispose()
		{
			_currentItemChangedExecutionManager.Dispose();
			Infr.RefreshViews -= OnRefreshViews;
			Infr.SettingsChanged.RemoveListener(OnSettingsChanged);
		}

		#endregion
	}
}
