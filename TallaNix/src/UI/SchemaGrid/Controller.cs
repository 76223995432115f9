/*
 * Shows the server model's schema collection in a banded DevExpress grid, bound through the view's
 * binding source, with one editable cell per schema property grouped under captioned bands.
 * CreateView must run before Initialize. Initialize configures the grid, subscribes to mouse,
 * binding-source and infrastructure events, builds the columns and restores a saved layout.
 * WriteUi binds the current ServerModel while _lockEvents holds back CurrItemChanged. Later
 * current-row changes go through the lagged execution manager and BeginInvoke on the main form
 * before CurrItemChanged is raised. A right-click menu adds or removes schemas through ServerModel
 * and then resets the bindings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TallaNix.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using TallaNix.UI.Services;
using System.IO;
using SharedResources;
using QUANOVAN.Soldario.Util;
using Action = System.Action;
using BandedGridHitInfo = DevExpress.XtraGrid.Views.BandedGrid.ViewInfo.BandedGridHitInfo;
using BandedGridView = DevExpress.XtraGrid.Views.BandedGrid.BandedGridView;
using CustomDrawEventArgs = DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs;
using GridColumn = DevExpress.XtraGrid.Columns.GridColumn;
using GridHitInfo = DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo;
using GridView = DevExpress.XtraGrid.Views.Grid.GridView;
using MenuItem = DevExpress.Utils.Menu.DXMenuItem;
using RowObjectEventArgs = DevExpress.XtraGrid.Views.Base.RowObjectEventArgs;
using RowObjectEventHandler = DevExpress.XtraGrid.Views.Base.RowObjectEventHandler;

namespace TallaNix.UI.SchemaGrid
{
	/// <summary>
	/// Exposes the view as a WinForms Control through IContentController, and exposes the banded
	/// grid view and a reset hook through IItemsViewImplementation.
	/// </summary>
	public class Controller : IContentController, IItemsViewImplementation
	{
		/// <summary>
		/// Shared application singleton taken in the constructor; it supplies the server model,
		/// grid settings, the layout file location and the main form used for marshalling.
		/// </summary>
		private readonly AppInfrastructure _infr;
		/// <summary>
		/// Assigned only by CreateView, so it is null until then and every member that touches the
		/// grid depends on CreateView having run.
		/// </summary>
		private View _view;
        /// <summary>
        /// True only while WriteUi runs; OnCurrItemChanged returns at once while it is set, so
        /// rebinding the grid raises no CurrItemChanged.
        /// </summary>
        private bool _lockEvents;

		public Controller()
		{
			_infr = AppInfrastructure.Instance;
			// The manager is built around UiInvokeOnCurrItemChanged; each OrderExecution call on
			// it leads to that callback rather than to a direct raise.
			_currentItemChangedExecutionManager = new LaggedExecutionManager(UiInvokeOnCurrItemChanged);
		}

        public View View { get { return _view; } }
        System.Windows.Forms.Control IContentController.View { get { return View; } }

		public void CreateView()
		{
			// The field is assigned before the view receives the controller, so anything the view
			// does with the controller already finds _view set.
			var view = new View();
			SetView(view);
			view.SetController(this);
		}

		private void SetView(View view)
		{
			_view = view;
		}

		/// <summary>
		/// Requires CreateView first; _view is dereferenced immediately.
		/// </summary>
		public void Initialize()
		{
			_view.Initialize();
			var gridControl = _view.gridControl;
			var gridView = _view.bandedGridView1;
			gridView.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
			gridView.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            gridView.OptionsBehavior.AutoPopulateColumns = false;
            gridView.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.Click;

			gridView.OptionsSelection.MultiSelect = true;
			gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
			// Rows may be added, but no new-item row is shown, so new schemas come only from the
			// context menu or AddItem.
			gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
			gridView.OptionsView.ShowGroupPanel = false;

			gridView.OptionsView.ColumnAutoWidth = true;
			gridView.OptionsView.AllowHtmlDrawHeaders = true;
			gridView.OptionsView.RowAutoHeight = true;

			gridView.OptionsCustomization.AllowColumnMoving = false;
			gridView.OptionsCustomization.AllowQuickHideColumns = false;
			gridView.OptionsDetail.EnableMasterViewMode = false;
			gridView.OptionsHint.ShowColumnHeaderHints = true;

            gridView.MouseDown += gridView_MouseDown;
            gridView.RowUpdated += gridView_RowUpdated;
            gridView.ValidatingEditor += gridView_ValidatingEditor;
			// Overwrites the MultiSelectMode and EditorShowMode values set just above with the
			// application-wide settings, so those earlier assignments act only as defaults.
			ApplyGlobalSettings();

			_view.itemsBindingSource.CurrentChanged += itemsBindingSource_CurrentChanged;
			// Both subscriptions are undone in Dispose; the binding-source and grid handlers are
			// not, and they live as long as the view.
			_infr.SettingsChanged.AddListener(OnSettingsChanged);
		    _infr.RefreshViews += OnRefreshViews;

			// Columns and bands are built before the layout is restored, so the saved XML is
			// applied to columns that already exist with the Name values set in BuildColumns. If
			// no file exists, the built defaults stay.
			BuildColumns();
			var sgPath = Path.Combine(_infr.AppDataPath, _infr.SchemaGridSettingsFileName);
			if (File.Exists(sgPath))
				gridView.RestoreLayoutFromXml(sgPath);

			gridView.CustomDrawCell += gridView_CustomDrawCell;
		}

        void OnRefreshViews(object sender, EventArgs e)
        {
            ResetItems();
        }

        void gridView_RowUpdated(object sender, RowObjectEventArgs e)
		{
        }

        void gridView_ValidatingEditor(object sender, DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventArgs e)
        {
        }

		#region data bindings and initialization

		/// <summary>
		/// Called from Initialize and again on every settings change, so the grid always follows
		/// the current infrastructure values.
		/// </summary>
		private void ApplyGlobalSettings()
		{
            var gridView = _view.bandedGridView1;
            gridView.OptionsSelection.MultiSelectMode = _infr.GridMultiSelectMode;
            gridView.OptionsBehavior.EditorShowMode = _infr.GridEditorShowMode;
		}

		/// <summary>
		/// Both arguments are ignored; any settings change reapplies the whole set.
		/// </summary>
		private void OnSettingsChanged(object x1, object x2)
		{
			ApplyGlobalSettings();
		}

		public void WriteUi()
		{
            _lockEvents = true;
			try
			{
				// Stores the model in the property that the add and delete actions later call
				// through; it becomes null when the infrastructure has no model.
				var serverModel = ServerModel = _infr.ServerModel;
				// Clearing the data source first leaves the grid empty if the early return below
				// is taken.
				_view.itemsBindingSource.DataSource = null;
				if (serverModel == null)
					return;

                _view.itemsBindingSource.DataSource = serverModel.SchemaCollection;
				_view.gridControl.DataSource = _view.itemsBindingSource;
				// An empty collection yields null, which the CurrItem setter ignores, so the
				// position is left to the binding source.
				CurrItem = serverModel.SchemaCollection.Count > 0 ? serverModel.SchemaCollection[0] : null;
				OnCurrItemChanged();
			}
			finally
			{
				_lockEvents = false;
			}
		}

		public event EventHandler CurrItemChanged;

		/// <summary>
		/// The getter returns null when nothing is current or the current object is not a Schema.
		/// </summary>
		public Schema CurrItem
		{
			get
			{
				return _view.itemsBindingSource.Current as Schema;
			}
			set
			{
				// The setter does nothing for null or for the schema already current. A schema not
				// in the list gives IndexOf -1 and is ignored. Setting B in [A, B] moves Position
				// to 1.
				var currItem = _view.itemsBindingSource.Current as Schema;
				if (value == currItem) return;
				if (value == null) return;

				int pos = _view.itemsBindingSource.IndexOf(value);
				if (pos >= 0)
				{
					_view.itemsBindingSource.Position = pos;
				}
			}
		}

		/// <summary>
		/// Raised with a null sender. Copying the delegate to a local first means a handler removed
		/// between the check and the call cannot cause a null invocation.
		/// </summary>
		internal void OnCurrItemChanged()
		{
		    if (_lockEvents) return;
			var handlers = CurrItemChanged;
			if (handlers != null) handlers(null, EventArgs.Empty);
		}

		private readonly LaggedExecutionManager _currentItemChangedExecutionManager;

		/// <summary>
		/// Current-row changes from the binding source only order execution; the event itself is
		/// raised later through UiInvokeOnCurrItemChanged.
		/// </summary>
		private void itemsBindingSource_CurrentChanged(object sender, EventArgs e)
		{
			OrderOnCurrItemChanged();
		}

		internal void OrderOnCurrItemChanged()
		{
			_currentItemChangedExecutionManager.OrderExecution();
		}

		/// <summary>
		/// Runs OnCurrItemChanged on the main form's thread. BeginInvoke queues it, so handlers run
		/// after the current message finishes and see the settled position.
		/// </summary>
		private void UiInvokeOnCurrItemChanged()
		{
			UiInvoke(OnCurrItemChanged);
		}

		protected void UiInvoke(Action action)
		{
			_infr.MainForm.BeginInvoke(action);
		}

		#endregion

        /// <summary>
        /// Set only by WriteUi, so it stays null until the first WriteUi call.
        /// </summary>
        public ServerModel ServerModel { get; private set; }
        GridView IItemsViewImplementation.GridView { get { return _view.bandedGridView1; } }
		void IItemsViewImplementation.ResetView() { ResetItems(); }
		/// <summary>
		/// Refreshes the current row's display and then raises CurrItemChanged directly, bypassing
		/// the lagged path but still subject to _lockEvents.
		/// </summary>
		public void ResetCurrentItemAndDependentUi()
		{
			ResetCurrentItem();
			OnCurrItemChanged();
		}

		public void ResetCurrentItem()
		{
			_view.itemsBindingSource.ResetCurrentItem();
		}

		internal void ResetItems()
		{
			// False means the property schema is unchanged; only the list values are re-read and
			// the grid redrawn.
			_view.itemsBindingSource.ResetBindings(false);
		}

		#region события грида

		/// <summary>
		/// Clears bands and columns first, so a repeated call does not duplicate them. Each leaf
		/// band holds exactly one column, and each column's Tag carries a PropDescrGridColumnHelper
		/// that CreateMenu later reads.
		/// </summary>
		private void BuildColumns()
		{
			const bool enableEditors = true; //для визуальной проверки можно поменять на false

			var gridControl = _view.gridControl;
			var gridView = _view.bandedGridView1;
			// Column headers are hidden, so the band captions serve as the headers.
			gridView.OptionsView.ShowBands = true;
			gridView.OptionsView.ShowColumnHeaders = false;

			gridView.Bands.Clear();
			gridView.Columns.Clear();

			#region Наименование

			BandedGridColumn namegc = gridView.Columns.AddField("DisplayName");
			namegc.Visible = true;
			namegc.OptionsColumn.ReadOnly = !enableEditors;
			namegc.Name = "DisplayName";
			namegc.Width = 100;
			// CreateMenu casts this Tag to GridColumnHelperBase to let the column contribute its
			// own context-menu items.
			var namecmh = new PropDescrGridColumnHelper(this, namegc, typeof(Schema), "DisplayName");
			namegc.Tag = namecmh;

			GridBand bandName = gridView.Bands.AddBand("Наименование");
			bandName.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			bandName.Columns.Add(namegc);

			#endregion

			#region Объект наблюдения

			GridBand bandObservableGroup = gridView.Bands.AddBand("Объект наблюдения");
			bandObservableGroup.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			bandObservableGroup.Width = 250;
            // The cell stores the integer Key (0 or 1) and shows the paired Value text.
            // DropDownRows equals the list count of 2, so both entries show without scrolling.
            var logicListObservable = new List<KeyValuePair<Int32, String>>()
                {
                    new KeyValuePair<Int32, String>(0, "ТС = 0"),
                    new KeyValuePair<Int32, String>(1, "ТС = 1")
                };
            var observableRepo = new RepositoryItemLookUpEdit
            {
                DataSource = logicListObservable,
                ValueMember = "Key",
                DisplayMember = "Value",
                ShowHeader = false,
                PopupFormMinSize = new Size(50, 50),
                DropDownRows = logicListObservable.Count
            };
            // Only the Value column is kept in the popup, so the key number is never listed.
            observableRepo.Columns.Clear();
            observableRepo.Columns.Add(new LookUpColumnInfo("Value"));
            gridControl.RepositoryItems.Add(observableRepo);
			BandedGridColumn observablegc = gridView.Columns.AddField("ObservableValue");
			observablegc.Visible = true;
			observablegc.OptionsColumn.ReadOnly = !enableEditors;
            observablegc.Name = "ObservableValue";
            observablegc.Width = 30;
            observablegc.MaxWidth = 40;
            observablegc.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            observablegc.ColumnEdit = observableRepo;
            var observablecmh = new PropDescrGridColumnHelper(this, observablegc, typeof(Schema), "ObservableValue");
            observablegc.Tag = observablecmh;

			GridBand bandObservable = bandObservableGroup.Children.AddBand("Тип");
			bandObservable.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			bandObservable.Width = 30;
			bandObservable.Columns.Add(observablegc);

			BandedGridColumn tagidpresentationgc = gridView.Columns.AddField("TagIdPresentation");
			tagidpresentationgc.Visible = true;
			tagidpresentationgc.OptionsColumn.ReadOnly = !enableEditors;
            tagidpresentationgc.Name = "TagIdPresentation";
            tagidpresentationgc.Width = 80;
            tagidpresentationgc.MaxWidth = 100;
            var tagidpresentationcmh = new PropDescrGridColumnHelper(this, tagidpresentationgc, typeof(Schema), "TagIdPresentation");
            tagidpresentationgc.Tag = tagidpresentationcmh;

			GridBand bandTagidpresentation = bandObservableGroup.Children.AddBand("К:КП:Об");
			bandTagidpresentation.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			bandTagidpresentation.Width = 80;
			bandTagidpresentation.Columns.Add(tagidpresentationgc);

            BandedGridColumn objectNamegc = gridView.Columns.AddField("ObjectName");
            objectNamegc.Visible = true;
            // Always read-only, whatever enableEditors says.
            objectNamegc.OptionsColumn.ReadOnly = true;
            objectNamegc.Name = "ObjectName";
            objectNamegc.Width = 150;
            var objectNamecmh = new PropDescrGridColumnHelper(this, objectNamegc, typeof(Schema), "ObjectName");
            objectNamegc.Tag = objectNamecmh;

            GridBand bandObjectName = bandObservableGroup.Children.AddBand("Наименование");
            bandObjectName.Width = 80;
            bandObjectName.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            bandObjectName.Columns.Add(objectNamegc);
			#endregion

			#region Интервал стабилизации

			GridBand bandStabilityGroup = gridView.Bands.AddBand("Интервалы стабилизации");
			bandStabilityGroup.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			bandStabilityGroup.Width = 100;
            // The numeric mask allows up to five digits.
            var rmie1 = new RepositoryItemTextEdit();
            rmie1.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            rmie1.Mask.EditMask = "#####";
            gridControl.RepositoryItems.Add(rmie1);
			BandedGridColumn stabilitygc1 = gridView.Columns.AddField("DelayInMsForObservable");
			stabilitygc1.Visible = true;
			stabilitygc1.OptionsColumn.ReadOnly = !enableEditors;
            stabilitygc1.Name = "DelayInMsForObservable";
            stabilitygc1.ColumnEdit = rmie1; 
            stabilitygc1.Width = 30;
            stabilitygc1.MaxWidth = 70;
            stabilitygc1.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            // With the # placeholders, 1500 displays as 1500 followed by the unit suffix, while 0
            // shows only the suffix because # prints no digit for zero.
            stabilitygc1.DisplayFormat.FormatString = "##### мс";
            var stabilitycmh1 = new PropDescrGridColumnHelper(this, stabilitygc1, typeof(Schema), "DelayInMsForObservable");
            stabilitygc1.Tag = stabilitycmh1;

			GridBand bandstability1 = bandStabilityGroup.Children.AddBand("ТС (мс)");
			bandstability1.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			bandstability1.Columns.Add(stabilitygc1);

            // A separate repository item with the same mask is created for the second interval
            // column.
            var rmie2 = new RepositoryItemTextEdit();
            rmie2.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            rmie2.Mask.EditMask = "#####";
            gridControl.RepositoryItems.Add(rmie2);
            BandedGridColumn stabilitygc2 = gridView.Columns.AddField("DelayInMsForConditions");
            stabilitygc2.Visible = true;
            stabilitygc2.OptionsColumn.ReadOnly = !enableEditors;
            stabilitygc2.Name = "DelayInMsForConditions";
            stabilitygc2.ColumnEdit = rmie2; 
            stabilitygc2.Width = 30;
            stabilitygc2.MaxWidth = 70;
            stabilitygc2.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            stabilitygc2.DisplayFormat.FormatString = "##### мс";
            var stabilitycmh2 = new PropDescrGridColumnHelper(this, stabilitygc2, typeof(Schema), "DelayInMsForConditions");
            stabilitygc2.Tag = stabilitycmh2;

			GridBand bandstability2 = bandStabilityGroup.Children.AddBand("Условия (мс)");
			bandstability2.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			bandstability2.Columns.Add(stabilitygc2);

			#endregion

			#region Важность события

			GridBand bandImportGroup = gridView.Bands.AddBand("Важность событий");
			bandImportGroup.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			bandImportGroup.Width = 100;
            // ValueMember is Key, so the list from EnumTranslator provides Key/Value pairs and the
            // cell stores the LogImportance key. Each importance column gets its own list and
            // editor instance.
            var importancesForSuccess = EnumTranslator.Instance.CreateList<LogImportance>();
            var importanceRepoForSuccess = new RepositoryItemLookUpEdit
            {
                DataSource = importancesForSuccess,
                ValueMember = "Key",
                DisplayMember = "Value",
                ShowHeader = false,
                PopupFormMinSize = new Size(50, 50),
                DropDownRows = importancesForSuccess.Count
            };
            importanceRepoForSuccess.Columns.Clear();
            importanceRepoForSuccess.Columns.Add(new LookUpColumnInfo("Value"));
            gridControl.RepositoryItems.Add(importanceRepoForSuccess);
			BandedGridColumn esagc = gridView.Columns.AddField("LogImportanceForSuccess");
			esagc.Visible = true;
			esagc.OptionsColumn.ReadOnly = !enableEditors;
            esagc.Name = "LogImportanceForSuccess";
            esagc.Width = 50;
            esagc.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            esagc.ColumnEdit = importanceRepoForSuccess; 
            var esacmh = new PropDescrGridColumnHelper(this, esagc, typeof(Schema), "LogImportanceForSuccess");
            esagc.Tag = esacmh;

			GridBand bandesa = bandImportGroup.Children.AddBand("выполнено");
			bandesa.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            bandesa.Width = 50;
			bandesa.Columns.Add(esagc);

            var importancesForError = EnumTranslator.Instance.CreateList<LogImportance>();
            var importanceRepoForError = new RepositoryItemLookUpEdit
            {
                DataSource = importancesForError,
                ValueMember = "Key",
                DisplayMember = "Value",
                ShowHeader = false,
                PopupFormMinSize = new Size(50, 50),
                DropDownRows = importancesForError.Count
            };
            importanceRepoForError.Columns.Clear();
            importanceRepoForError.Columns.Add(new LookUpColumnInfo("Value"));
            gridControl.RepositoryItems.Add(importanceRepoForError);
            BandedGridColumn esfgc = gridView.Columns.AddField("LogImportanceForError");
			esfgc.Visible = true;
			esfgc.OptionsColumn.ReadOnly = !enableEditors;
            esfgc.Name = "LogImportanceForError";
            esfgc.Width = 50;
            esfgc.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            esfgc.ColumnEdit = importanceRepoForError; 
            var esfcmh = new PropDescrGridColumnHelper(this, esfgc, typeof(Schema), "LogImportanceForError");
            esfgc.Tag = esfcmh;

			GridBand bandesf = bandImportGroup.Children.AddBand("ошибка");
			bandesf.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			bandesf.Width = 50;
			bandesf.Columns.Add(esfgc);
			#endregion
		}	

		private void gridView_CustomDrawCell(object sender, CustomDrawEventArgs e)
		{
		}

		private void gridView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Only right clicks open a menu, and only when they land on a row.
			if (e.Button != System.Windows.Forms.MouseButtons.Right)
				return;
			
			var gridView = _view.bandedGridView1;
			var hi = gridView.CalcHitInfo(new Point(e.X, e.Y));
			if (!hi.InRow) 
				return;

			int selectedRowsCount = gridView.SelectedRowsCount;
			int rowHandle = hi.RowHandle;
			// A null result is possible for handles that are not Schema data rows, such as
			// negative handles.
			var dataRowObj = gridView.GetRow(rowHandle) as Schema;
		    // In CellSelect mode, several selected cells are widened to whole rows, so the
		    // multi-row delete acts on complete rows. The count was taken before this step.
		    if (rowHandle >= 0 && selectedRowsCount > 1 && gridView.OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect)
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
		    var gridMenu = CreateMenu(hi, dataRowObj, selectedRowsCount);
			// When no menu items result, the method returns before focus or selection change.
			if (gridMenu == null || gridMenu.Items.Count == 0) 
				return;

			gridView.FocusedRowHandle = rowHandle;
			if (hi.Column != null)
				gridView.FocusedColumn = hi.Column;

			// With zero or one row selected, the selection moves to the clicked row so the menu's
			// single-row actions match what is highlighted. An existing multi-row selection is
			// kept.
			if (selectedRowsCount <= 1)
			{
				gridView.ClearSelection();
				gridView.SelectRow(rowHandle);
			}

			gridMenu.Show(hi.HitPoint);
		}

		/// <summary>
		/// A column helper may supply the starting menu. Otherwise a plain GridViewMenu is used,
		/// and row actions are appended to either one.
		/// </summary>
		private GridViewMenu CreateMenu(GridHitInfo hi, Schema item, Int32 selectedRowsCount)
		{
			var gridView = _view.bandedGridView1;
			int rowHandle = hi.RowHandle;
			var column = hi.Column;
			var cmh = column != null ? column.Tag as GridColumnHelperBase : null;
			GridViewMenu result = null;
			if (cmh != null)
			    result = cmh.TryCreateMenu(item, rowHandle);
		    result = result ?? new GridViewMenu(gridView);
			result.Init(hi);
			// A non-negative handle is a data row and gets delete options. Any other row gets only
			// an add option.
			if (rowHandle >= 0)
			{
			    if (selectedRowsCount > 1)
			    {
			        var itemMenu = new MenuItem
			        {
			            Caption = "Удалить выделенные строки",
			            Image = SharedImageCollectionComponent.Instance.BoxDel24,
			            BeginGroup = result.Items.Count > 0
			        };
			        itemMenu.Click += 
                        (s, ea) =>
                        {
                            // The selection is read again at click time, not at menu creation.
                            var rowHandles = gridView.GetSelectedRows();
                            // The array is sized for every handle, but only Schema rows with
                            // non-negative handles are packed in from the start. Handles [0, 3,
                            // -1] give [A, B, null].
                            Schema[] toDel = new Schema[rowHandles.Length];
                            int countToDel = 0;
                            foreach (var selectedSchema in rowHandles.Where(xrowHandle => xrowHandle >= 0).Select(xrowHandle => gridView.GetRow(xrowHandle)).OfType<Schema>())
                            {
                                toDel[countToDel++] = selectedSchema;
                            }

                            // Every row is resolved to its object before the first removal, so the
                            // removals no longer depend on row handles. The first null marks the
                            // end of the packed entries.
                            foreach (var delItem in toDel)
                            {
                                if (delItem == null)
                                    break;
                                ServerModel.RemoveSchema(delItem, true);
                            }

                            // Refreshes the grid once after all removals.
                            _view.itemsBindingSource.ResetBindings(false);
                        };
                    result.Items.Add(itemMenu);
                }
				else
				{
					var itemMenu = new MenuItem
					               	{
					               		Caption = "Добавить строку",
					               		Image = SharedImageCollectionComponent.Instance.BoxAdd24,
					               		BeginGroup = result.Items.Count > 0
					               	};
					// Adds a schema exactly as AddItemAsDefault does.
					itemMenu.Click += (s, ea) => AddItemAsCurrent();
					result.Items.Add(itemMenu);

					itemMenu = new MenuItem
					           	{
					           		Caption = "Удалить строку",
					           		Image = SharedImageCollectionComponent.Instance.BoxDel24,
					           	};
					itemMenu.Click += (s, ea) =>
					                  	{
					                  		// Removes the schema captured when the menu was
					                  		// opened.
					                  		ServerModel.RemoveSchema(item, true);
					                        _view.itemsBindingSource.ResetBindings(false);
					                  	};
					result.Items.Add(itemMenu);
				}
			}
			else
			{
				var itemMenu = new MenuItem
				            	{
				            		Caption = "Добавить строку",
				            		Image = SharedImageCollectionComponent.Instance.BoxAdd24,
				            		BeginGroup = result.Items.Count > 0
				            	};
				itemMenu.Click += (s, ea) => AddItemAsDefault();
				result.Items.Add(itemMenu);
			}

			return result;
		}

		#endregion

		public void AddItem()
		{
			AddItemAsDefault();
		}

		/// <summary>
		/// Adds through the model, rebinds the binding source to the collection and resets the
		/// bindings so the new schema appears. The current item is not changed.
		/// </summary>
		public void AddItemAsDefault()
		{
			ServerModel.AddSchema();
		    _view.itemsBindingSource.DataSource = ServerModel.SchemaCollection;
            ResetItems();
		}

		public void AddItemAsCurrent()
		{
            AddItemAsDefault();
		}

		public void EditItem()
		{
			
		}

		/// <summary>
		/// Unsubscribes from RefreshViews and SettingsChanged, so a disposed controller no longer
		/// resets its binding source on refresh or touches its grid on a settings change.
		/// </summary>
		public void Dispose()
		{
			// Only the infrastructure subscriptions and the manager are released here; the
			// handlers on the grid and the binding source stay attached.
			_currentItemChangedExecutionManager.Dispose();
            _infr.RefreshViews -= OnRefreshViews;
			_infr.SettingsChanged.RemoveListener(OnSettingsChanged);
		}
	}
}
