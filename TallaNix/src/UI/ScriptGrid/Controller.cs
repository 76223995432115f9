/*
 * Shows the Script items of the schema currently selected in the schema grid in a DevExpress grid,
 * and lets the user add and remove them. CreateView must come before Initialize, which sets up
 * grid options, columns and subscriptions; WriteUi then binds the schema's collection and picks a
 * current item. Current-item changes in the binding source go to an execution manager, then to the
 * main form's UI thread, and only then raise CurrItemChanged, unless _lockEvents is set. A
 * right-click builds a fresh context menu from the clicked column's helper plus add and delete
 * actions. Dispose undoes the AppInfrastructure subscriptions made in Initialize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TallaNix.Data;
using TallaNix.Forms;
using TallaNix.UI.Services;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using SharedResources;
using QUANOVAN.Soldario.Util;

namespace TallaNix.UI.ScriptGrid
{
    public class Controller : IContentController, IItemsViewImplementation
    {
        #region Fields

        /// <summary>
        /// Shared application singleton that supplies the server model, the schema grid whose
        /// current schema feeds this grid, the global grid settings, and the refresh and settings
        /// events.
        /// </summary>
        private readonly AppInfrastructure _infr;
        private View _view;
        /// <summary>
        /// While true, OnCurrItemChanged drops the CurrItemChanged event; WriteUi holds it during
        /// rebinding.
        /// </summary>
        private bool _lockEvents;
        /// <summary>
        /// Receives each binding-source current change and later calls UiInvokeOnCurrItemChanged,
        /// the callback given here; disposed in Dispose.
        /// </summary>
        private readonly LaggedExecutionManager _currentItemChangedExecutionManager;

        #endregion

        #region Constructors

        public Controller()
		  {
            _infr = AppInfrastructure.Instance;

            _currentItemChangedExecutionManager = new LaggedExecutionManager(UiInvokeOnCurrItemChanged);
        }

        #endregion

        #region IContentController Members

        public View View
		  {
            get { return _view; }
		  }

		  Control IContentController.View
		  {
            get { return _view; }
		  }

		  #endregion

        #region Properties

        public ServerModel ServerModel { get; private set; }

        public Schema Schema { get; private set; }

        #endregion

        #region Events

        public event EventHandler CurrItemChanged;

        #endregion

        #region CreateView

        /// <summary>
        /// Must run before Initialize, since Initialize and every other member reach the grid
        /// through _view.
        /// </summary>
        public void CreateView()
        {
            View view = new View();
            SetView(view);

            view.SetController(this);
        }

        private void SetView(View view)
        {
            _view = view;
        }

        #endregion // CreateView

		  #region Main

        public void Initialize()
        {
            _view.Initialize();

            GridView gridView = _view.gridView1;

            gridView.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
            gridView.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;
            // With auto-population off, the grid shows only the columns added in BuildColumns, not
            // one per Script property.
            gridView.OptionsBehavior.AutoPopulateColumns = false;
            gridView.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.Click;

            gridView.OptionsSelection.MultiSelect = true;
            gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;

            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ColumnAutoWidth = true;
            gridView.OptionsView.AllowHtmlDrawHeaders = true;
            gridView.OptionsView.EnableAppearanceEvenRow = true;
            gridView.OptionsView.RowAutoHeight = true;
            gridView.OptionsView.ShowAutoFilterRow = false;
            gridView.OptionsCustomization.AllowColumnMoving = false;
            gridView.OptionsCustomization.AllowQuickHideColumns = false;
            gridView.OptionsDetail.EnableMasterViewMode = false;

            gridView.OptionsHint.ShowColumnHeaderHints = true;

				gridView.MouseDown += gridView_MouseDown;

            // Runs after the literal options above, so the application-wide MultiSelectMode and
            // EditorShowMode override the values set there.
            ApplyGlobalSettings();

				_view.itemsBindingSource.CurrentChanged += itemsBindingSource_CurrentChanged;

            _infr.SettingsChanged.AddListener(OnSettingsChanged);

				_infr.RefreshViews += OnRefreshViews;

            BuildColumns();

            // обработчик рисует ячейку - если нужно внестплеоние изменения, например цвета
            gridView.CustomDrawCell += new RowCellCustomDrawEventHandler(gridView_CustomDrawCell);

            gridView.RowUpdated += new RowObjectEventHandler(gridView_RowUpdated);
            gridView.ValidatingEditor += new BaseContainerValidateEditorEventHandler(gridView_ValidatingEditor);
        }

		  void OnRefreshViews(object sender, EventArgs e)
		  {
		      ResetItems();
		  }

        private void gridView_RowUpdated(object sender, RowObjectEventArgs e)
        {
        }

        private void gridView_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
        }


        /// <summary>
        /// Also called on every settings change, so these two options follow the global settings
        /// for the grid's whole life.
        /// </summary>
        private void ApplyGlobalSettings()
        {
            GridView gridView = _view.gridView1;

            gridView.OptionsSelection.MultiSelectMode = _infr.GridMultiSelectMode;
            gridView.OptionsBehavior.EditorShowMode = _infr.GridEditorShowMode;
        }

        private void OnSettingsChanged(object x1, object x2)
        {
            ApplyGlobalSettings();
        }

		  /// <summary>
		  /// Rebinds the grid to the current schema's script collection and keeps the previous
		  /// current script if it is still in the new list, otherwise takes the first one; with no
		  /// schema or an empty collection no item is chosen.
		  /// </summary>
		  public void WriteUi()
		  {
            _lockEvents = true;

			   try
            {
                // Именно ссылку запомянаем в контроллере
                Script currItem = CurrItem;
                ServerModel = _infr.ServerModel;
                Schema = _infr.SchemaGridController.CurrItem;
                ScriptCollection content = Schema?.ScriptCollection;

                // Clearing first makes the next assignment a real change even when the same
                // collection comes back, so the binding source rebinds.
                _view.itemsBindingSource.DataSource = null;
                _view.itemsBindingSource.DataSource = content;

                _view.gridControl.DataSource = _view.itemsBindingSource;

                // В любом случае выставляем хоть элемент в списке как текущий, чтобы все корректно
                if (content!=null && content.Count > 0)
                {
                    // Example: previous current b in the new list [a, b] stays current; if b was
                    // removed, a becomes current.
                    if (currItem!=null && content.Contains(currItem))
                        CurrItem = currItem;
                    else
                        CurrItem = content[0];
                }

                // !!! Событие CurrentChanged при изменении DataSource нужно возбудить вручную, т.к. если nDataSource 
                // не pусто а новое значение - пусто то событие не возбуждается. Без него никак не обновиться ui
                // The flag is cleared first, or OnCurrItemChanged would drop the event.
                _lockEvents = false;
                // Raised directly even when the position did not change, so listeners also update
                // when the list became empty or null.
                OnCurrItemChanged();

					 // The toolbar add button is enabled only when a schema supplies a collection.
					 _view.addBarLargeButtonItem.Enabled = !(content == null);
            }
            finally
            {
					// Clearing here as well means an exception during rebinding cannot leave
					// events suppressed for good.
					_lockEvents = false;
            }
		  }

        /// <summary>
        /// Current script of the binding source; null when the list is empty or nothing is bound.
        /// </summary>
        public Script CurrItem
        {
            get { return _view.itemsBindingSource.Current as Script; }
            set
            {
                Script oldValue = _view.itemsBindingSource.Current as Script;
                // Assigning the same reference or null changes nothing, and a script not in the
                // list (IndexOf gives -1) is ignored. Example: list [a, b, c] and value c give
                // index 2, so Position moves to 2 and the binding source raises CurrentChanged.
                if (ReferenceEquals(value, oldValue))
                    return;

                if (value == null)
                    return;

                int index = _view.itemsBindingSource.IndexOf(value);
                if (index >= 0)
                    _view.itemsBindingSource.Position = index;
            }
        }

        /// <summary>
        /// Raises with a null sender; the flag is read when this method runs, not when the change
        /// happened.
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
        /// Does not raise the event itself; it hands the change to the execution manager, which
        /// calls UiInvokeOnCurrItemChanged.
        /// </summary>
        internal void OrderOnCurrItemChanged()
        {
            _currentItemChangedExecutionManager.OrderExecution();
        }

        void UiInvokeOnCurrItemChanged()
        {
            UiInvoke(OnCurrItemChanged);
        }

        /// <summary>
        /// BeginInvoke posts the action to the main form's UI thread and returns without waiting,
        /// so CurrItemChanged handlers reached this way run on that thread after the current
        /// message is done.
        /// </summary>
        protected void UiInvoke(Action action)
        {
            _infr.MainForm.BeginInvoke(action);
        }

         #endregion // Main

        #region IItemsViewImplementation Members

        GridView IItemsViewImplementation.GridView
        {
            get { return _view.gridView1; }
        }

        void IItemsViewImplementation.ResetView()
        {
            ResetItems();
        }

        /// <summary>
        /// Refreshes the current row's display, then raises CurrItemChanged directly, still subject
        /// to _lockEvents.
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

        /// <summary>
        /// ResetBindings(false) tells the grid that the list content changed while its property
        /// schema stayed the same; used after adds, removes and global refreshes.
        /// </summary>
        internal void ResetItems()
        {
            _view.itemsBindingSource.ResetBindings(false);
        }
        #endregion


        #region Columns define

        /// <summary>
        /// Builds the single column, bound to the Script DisplayName property; clearing first keeps
        /// repeated calls from duplicating it. Its Tag stays empty, so CreateMenu finds no helper
        /// for it.
        /// </summary>
        private void BuildColumns()
        {
            GridView gridView = _view.gridView1;

            gridView.Columns.Clear();

            //----------------
            // Наименование - оно же вычисляемое навание для отображения

            GridColumn col = gridView.Columns.AddVisible("DisplayName");
            col.Name = "DisplayName";
            col.Caption = "Наименование";
            col.Width = 150;
            col.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
        }

        #endregion // Columns defined


        #region Custom draw mehods

                // обработчик, который рисует ячейку
        void gridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
        }
        #endregion // Custom Draw 


        #region Mouse down

        private void gridView_MouseDown(object sender, MouseEventArgs e)
        {
            // Only right-clicks inside a row go further; clicks on headers or empty space show no
            // menu.
            if (e.Button != MouseButtons.Right)
                return;

            GridView gridView = _view.gridView1;

            // А вот здесь мы можем подсунуть для колонки особое меню
		      GridHitInfo hi = gridView.CalcHitInfo(new Point(e.X, e.Y));

            if (!hi.InRow)
                return;

            // Taken before any focus or selection change below, so the count reflects what the
            // user had selected.
            int selectedRowsCount  = gridView.SelectedRowsCount;
            int rowHandle = hi.RowHandle;
            // Null when the row under the mouse is not a Script.
            Script item = gridView.GetRow(rowHandle) as Script;

            // Для множественного выделения ячеек заново выделяем выделенные строки
            if (rowHandle >= 0 && selectedRowsCount > 1 && gridView.OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect)
            {
                // Блокируем отдельные события
                gridView.BeginSelection();
                try
                {
                    // In cell-select mode, cells can be selected without whole rows; reselecting
                    // each selected row between BeginSelection and EndSelection turns these into
                    // full-row selections, with the change notifications batched.
                    foreach (var selRowHandle in gridView.GetSelectedRows())
                        gridView.SelectRow(selRowHandle);
                }
                finally
                {
                    gridView.EndSelection();
                }
            }

            // создаем меню заново каждый раз
            GridViewMenu gmenu = CreateMenu(hi, item, selectedRowsCount);
            // Focus and selection are changed only when a menu with items will actually be shown.
            if (gmenu == null || gmenu.Items.Count == 0)
                return; // меню нет или там ничего нет

            // Делаем строку под мышкой текущей, а также колонку
            gridView.FocusedRowHandle = rowHandle;
            if (hi.Column != null)
                gridView.FocusedColumn = hi.Column;

            // Если выделено не больше одной строки, то выделенной остается только строка под мышкой
            if (selectedRowsCount <= 1)
            {
                // With zero or one selected row, the right-clicked row becomes the only selection,
                // so the menu actions apply to it.
                gridView.ClearSelection();
                gridView.SelectRow(rowHandle);
            }
            
            // показываем меню
            gmenu.Show(hi.HitPoint);
        }

        // Создать меню для конкретной строки grid в конкретной колонке
        private GridViewMenu CreateMenu(GridHitInfo hi, Script item, int selectedRowsCount)
        {
            GridView gridView = _view.gridView1;

            int rowHandle = hi.RowHandle;
            GridColumn column = hi.Column;

            // меню строго определяется колонкой
            GridColumnHelperBase helper = column?.Tag as GridColumnHelperBase;
            GridViewMenu gmenu = null;

            // A column whose Tag holds a GridColumnHelperBase may supply its own menu for the
            // item; the row actions below are appended to that menu.
            if (helper != null)
                gmenu = helper.TryCreateMenu(item, rowHandle);
            
            // если для данной колонки нет хелепера тогда просто пустое меню
            gmenu = gmenu ?? new GridViewMenu(gridView);

            gmenu.Init(hi);


            //---------------------
            // Добавление / удаление строк
            if (rowHandle >= 0)
            {
                // Множественное выделение строк
                if (selectedRowsCount > 1)
                {
                    // BeginGroup draws a separator only when helper items already come before this
                    // one.
                    DXMenuItem mi = new DXMenuItem()
                    {
                        Caption = $"Удалить выделенные строки",
                        Image = SharedImageCollectionComponent.Instance.BoxDel24,
                        BeginGroup = gmenu.Items.Count > 0,
                    };
                    mi.Click += (s, ea) =>
                    {
                        // The selection is read at click time, not when the menu was built, and
                        // negative handles (non-data rows) are dropped. Example: handles {-1, 0,
                        // 3} give [0, 3] and a two-slot array.
                        int[] rowHandles = gridView.GetSelectedRows().Where(xrowHandle => xrowHandle >= 0).ToArray();
                        Script[] selectedItems = new Script[rowHandles.Length];
                        int itemsCount = 0;
                        foreach (Script selectedItem in rowHandles.Select(xrowHandle => gridView.GetRow(xrowHandle)).OfType<Script>())
                            selectedItems[itemsCount++] = selectedItem;

                        // Slots are filled in order and only with Script rows, so the first null
                        // marks the end of the filled part.
                        foreach (Script selectedItem in selectedItems)
                        {
                            if (selectedItem == null)
                                break;

                            Schema.RemoveScript(selectedItem, true);
                        }

                        // Rebinding once after all removals refreshes the grid a single time.
                        _view.itemsBindingSource.ResetBindings(false);
                    };
                    gmenu.Items.Add(mi);
                }
                // Одиночное выделение строк
                else
                {
                    DXMenuItem mi = new DXMenuItem()
                    {
                        Caption = $"Добавить строку",
                        Image = SharedImageCollectionComponent.Instance.BoxAdd24,
                        BeginGroup = gmenu.Items.Count > 0,
                    };
                    mi.Click += (s, ea) =>
                    {
                        AddItemAsCurrent();
                    };
                    gmenu.Items.Add(mi);

                    mi = new DXMenuItem()
                    {
                        Caption = $"Удалить строку",
                        Image = SharedImageCollectionComponent.Instance.BoxDel24,
                    };
                    mi.Click += (s, ea) =>
                    {
                        // Removes the item captured when the menu was built, that is, the
                        // right-clicked row.
                        Schema.RemoveScript(item, true);

                        _view.itemsBindingSource.ResetBindings(false);
                    };
                    gmenu.Items.Add(mi);
                }
            }
            // не тыкнули на строку - значит только одиночная активность
            else
            {
                // With a negative row handle only adding is offered, and it goes through
                // AddItemAsDefault.
                DXMenuItem mi = new DXMenuItem()
                {
                    Caption = $"Добавить строку",
                    Image = SharedImageCollectionComponent.Instance.BoxAdd24,
                    BeginGroup = gmenu.Items.Count > 0,
                };
                mi.Click += (s, ea) =>
                {
                    AddItemAsDefault();
                };
                gmenu.Items.Add(mi);
            }

            return gmenu;
        }

		  #endregion // Mouse down


        #region Add / edit items

        public void AddItem()
        {
            AddItemAsDefault();
        }

        /// <summary>
        /// Does nothing until WriteUi has set a Schema; the collection is reassigned and the
        /// bindings reset so the grid shows the new script.
        /// </summary>
        public void AddItemAsDefault()
        {
            Schema schema = Schema;
            if (schema == null)
                return;

            schema.AddScript();
            _view.itemsBindingSource.DataSource = schema.ScriptCollection;
            ResetItems();
        }

        public void AddItemAsCurrent()
        {
            // Пока только добавлние как в строке. Позже можно будет сделать вообще независимое добавление
            AddItemAsDefault();
        }

        public void EditItem()
        {
            Script item = CurrItem;
        }

        #endregion

        /// <summary>
        /// Detaches from the AppInfrastructure events so the singleton no longer calls into this
        /// controller, and disposes the execution manager.
        /// </summary>
        public void Dispose()
        {
            _currentItemChangedExecutionManager.Dispose();

            _infr.RefreshViews -= OnRefreshViews;
            _infr.SettingsChanged.RemoveListener(OnSettingsChanged);
        }
    }
}
