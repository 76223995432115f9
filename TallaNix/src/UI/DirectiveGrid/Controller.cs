/*
 * Shows and edits the directive list of the script selected in the script grid, using a DevExpress
 * grid bound through a BindingSource. CreateView must run before Initialize: Initialize configures
 * grid options, builds the columns, and subscribes to mouse, current-item, settings and refresh
 * events. WriteUi then rebinds the grid to the current script's DirectiveCollection and restores
 * the selected directive. Changes to the current row are funnelled through a lagged execution
 * manager and raised as CurrItemChanged on the main form's thread. A right-click menu adds or
 * deletes rows through Script and then resets the bindings, and Dispose detaches the
 * infrastructure subscriptions.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TallaNix.Data;
using TallaNix.UI.Services;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using SharedResources;
using QUANOVAN.Soldario.Util;
using Action = System.Action;

namespace TallaNix.UI.DirectiveGrid
{
    public class Controller : IContentController, IItemsViewImplementation
    {
        /// <summary>
        /// Shared application singleton. It supplies the grid settings, the SettingsChanged and
        /// RefreshViews events, the main form used for marshalling, and the script grid whose
        /// current item selects the script shown here.
        /// </summary>
        private readonly AppInfrastructure _infr = AppInfrastructure.Instance;

        /// <summary>
        /// Assigned once in CreateView. Every other member dereferences it without a check, so they
        /// all fail until CreateView has run.
        /// </summary>
        private View _view;
        /// <summary>
        /// True only inside WriteUi's try block. While it is set, OnCurrItemChanged returns without
        /// raising CurrItemChanged.
        /// </summary>
        private bool _lockEvents;

        /// <summary>
        /// Вид команд
        /// </summary>
        public View View { get { return _view; } }
        /// <summary>
        /// Explicit implementation that exposes the same view instance to the content-controller
        /// interface as a plain Control.
        /// </summary>
        Control IContentController.View { get { return _view; } }

        /// <summary>
        /// Приборы
        /// </summary>
        public ServerModel ServerModel { get; private set; }

        /// <summary>
        /// Команды
        /// </summary>
        public Script Script { get; private set; }

        /// <summary>
        /// Binds the lagged manager to UiInvokeOnCurrItemChanged, so every OrderExecution call
        /// eventually leads to that method.
        /// </summary>
        public Controller()
        {
            _currentItemChangedExecutionManager = new LaggedExecutionManager(UiInvokeOnCurrItemChanged);
        }
        
        /// <summary>
        /// The controller is assigned to _view before the view receives its controller reference,
        /// so _view is already set whenever that reference is used.
        /// </summary>
        public void CreateView()
        {
            // Не допускать в инициализаторе, начиная с верхних контролов, обращения к контроллеру. 
            // Фактически = void IntializeComponent = InitializeView
            var view = new View();
            SetView(view);
            view.SetController(this);
        }

        private void SetView(View view)
        {
            _view = view;
        }

        /// <summary>
        /// Requires CreateView to have run first. It also subscribes to events, so calling it twice
        /// would attach every handler twice.
        /// </summary>
        public void Initialize()
        {
            _view.Initialize();

            var gridView = _view.gridView1;

            // The grid may add and delete rows, but columns come only from BuildColumns, because
            // auto-population is turned off.
            gridView.OptionsBehavior.AllowAddRows = DefaultBoolean.True;
            gridView.OptionsBehavior.AllowDeleteRows = DefaultBoolean.True;
            gridView.OptionsBehavior.AutoPopulateColumns = false;
            // Overwritten at the ApplyGlobalSettings call below, which replaces this value with
            // the global setting.
            gridView.OptionsBehavior.EditorShowMode = EditorShowMode.Click;
            
            gridView.OptionsSelection.MultiSelect = true;
            // Also overwritten by ApplyGlobalSettings. The global value can be CellSelect, which
            // is the case gridView_MouseDown handles.
            gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
       
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ColumnAutoWidth = true;
            gridView.OptionsView.AllowHtmlDrawHeaders = true;
            gridView.OptionsView.EnableAppearanceEvenRow = true;
            gridView.OptionsView.RowAutoHeight = true;
            gridView.OptionsView.ShowAutoFilterRow = false;
            // With sorting disabled, grid rows keep the order of the DirectiveCollection, so row
            // order matches the script's order.
            gridView.OptionsCustomization.AllowSort = false;
            gridView.OptionsCustomization.AllowColumnMoving = false;
            gridView.OptionsCustomization.AllowQuickHideColumns = false;

            gridView.OptionsDetail.EnableMasterViewMode = false;

            // Отображать хинты в заголовке таблицы, например, RowHints
            gridView.OptionsHint.ShowColumnHeaderHints = true; 

            // Обработка выделения строки правой кнопкой мыши
            gridView.MouseDown += gridView_MouseDown;
            
            // Must run after the option block above, or the hard-coded selection and editor modes
            // would win over the global settings.
            ApplyGlobalSettings();

            // Every change of the binding source's current item goes to the lagged notifier
            // instead of raising CurrItemChanged immediately.
            _view.itemsBindingSource.CurrentChanged += itemsBindingSource_CurrentChanged;

            // Settings changes re-apply only the selection mode and editor show mode; the listener
            // is removed in Dispose, like RefreshViews.
            _infr.SettingsChanged.AddListener(OnSettingsChanged);

            // A global refresh only re-reads values through ResetItems. It does not rebind to
            // another script; that is WriteUi's job.
            _infr.RefreshViews += OnRefreshViews;

            // Задаём набор колонок
            BuildColumns();
            
            gridView.CustomDrawCell += gridView_CustomDrawCell;
            gridView.RowUpdated += gridView_RowUpdated;
            gridView.ValidatingEditor += gridView_ValidatingEditor;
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

        /// <summary>
        /// Copies two global settings onto the grid. It runs once during Initialize and again on
        /// every SettingsChanged notification.
        /// </summary>
        private void ApplyGlobalSettings()
        {
            var gridView = _view.gridView1;
            gridView.OptionsSelection.MultiSelectMode = _infr.GridMultiSelectMode;
            gridView.OptionsBehavior.EditorShowMode = _infr.GridEditorShowMode;
        }

        /// <summary>
        /// Both arguments are ignored, because the current values are always read fresh from the
        /// infrastructure.
        /// </summary>
        private void OnSettingsChanged(object x1, object x2)
        {
            ApplyGlobalSettings();
        }
      
        /// <summary>
        /// Rebinds the grid to the script currently selected in the script grid and tries to keep
        /// the same directive selected.
        /// </summary>
        public void WriteUi()
        {
            // Способ защиты от циклического вызова WriteUi
            _lockEvents = true;
            try
            {
                // Captured before the DataSource is reset, because clearing the DataSource changes
                // the binding source's Current.
                var currentDirective = CurrItem;

                ServerModel = _infr.ServerModel;
                // Both references are refreshed from the infrastructure. Script becomes null when
                // the script grid has no current item.
                var script  = Script = _infr.ScriptGridController.CurrItem;

                // A null collection leaves the grid bound to nothing, so it shows no rows.
                var directives = script == null ? null : script.DirectiveCollection;

                // Тут надо действовать в .NET 2.0-3.0 аккуратно: "скидывать" Columns, не сбрасывая список Items.
                _view.itemsBindingSource.DataSource = null;
                // The DataSource is first set to null and then reassigned, which forces a full
                // rebind even when the same collection instance is given again.
                _view.itemsBindingSource.DataSource = directives;

                // Проставляем источник данных в контрол
                _view.gridControl.DataSource = _view.itemsBindingSource;

                // Корректируем выбранный элемент. 
                if (directives != null && directives.Count > 0)
                {
                    // Example: if directive B was selected and B is still in the new list, B stays
                    // selected. If B is gone, or nothing was selected, the first directive becomes
                    // current. With a null or empty list, no selection is made.
                    if (currentDirective != null && directives.Contains(currentDirective))
                    {
                        CurrItem = currentDirective;
                    }
                    else
                    {
                        CurrItem = directives[0];
                    }
                }

                // Runs while _lockEvents is still true, so this call returns without raising the
                // event.
                OnCurrItemChanged();

                // Adding is possible for any existing script, including one with no directives; it
                // is disabled only when no script is selected.
                _view.addBarLargeButtonItem.Enabled = (directives != null);
            }
            finally
            {
                // Placed in finally so the flag is cleared even if rebinding throws; otherwise the
                // event would stay suppressed.
                _lockEvents = false;
            }
        }

        /// <summary>
        /// The getter returns null when there are no rows or the current object is not a Directive.
        /// </summary>
        public Directive CurrItem
        {
            get
            {
                return _view.itemsBindingSource.Current as Directive;
            }
            set
            {
                var oldItem = _view.itemsBindingSource.Current as Directive; // Текущий (старый) объект
                // Setting the directive that is already current, or null, does nothing, so this
                // setter cannot clear the selection.
                if (ReferenceEquals(value, oldItem)) return; // Не дёргаем лишний раз установку
                if (value == null) return;

                // Устанавливаем current
                var idx = _view.itemsBindingSource.IndexOf(value);
                // A directive that is not in the bound list is silently ignored, and the position
                // stays unchanged.
                if (idx >= 0) _view.itemsBindingSource.Position = idx;
            }
        }

        /// <summary>
        /// Raises CurrItemChanged with a null sender. It is called from WriteUi and
        /// ResetCurrentItemAndDependentUi, and through the lagged UI path.
        /// </summary>
        internal void OnCurrItemChanged()
        {
            if (_lockEvents) return;

            if (CurrItemChanged != null)
                CurrItemChanged(null, EventArgs.Empty);
        }
        
        public event EventHandler CurrItemChanged;

        private void itemsBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            OrderOnCurrItemChanged();
        }

        /// <summary>
        /// Created in the constructor and disposed in Dispose, so it lives as long as the
        /// controller.
        /// </summary>
        private readonly LaggedExecutionManager _currentItemChangedExecutionManager;

        /// <summary>
        /// Example: if WriteUi moves Current several times in a row, each move orders an execution,
        /// and the lagged manager is meant to turn the burst into one later notification.
        /// </summary>
        internal void OrderOnCurrItemChanged()
        {
            // Задерживаем исполнение, чтобы схлопнуть
            // срабатывание при множественном присваивании currenta
            _currentItemChangedExecutionManager.OrderExecution();
        }

        /// <summary>
        /// Runs from the lagged manager's callback. The event is raised only after the call is
        /// marshalled onto the main form's thread.
        /// </summary>
        private void UiInvokeOnCurrItemChanged()
        {
            // дёргается нетипизированное событие => нужен хэндл формы
            UiInvoke(OnCurrItemChanged);
        }

        /// <summary>
        /// BeginInvoke queues the action without waiting, so the event fires after the current
        /// message finishes. It needs the main form's window handle to exist.
        /// </summary>
        protected void UiInvoke(Action action)
        {
            _infr.MainForm.BeginInvoke(action);
        }

        /// <summary>
        /// Gives the items-view interface direct access to the same grid view that Initialize
        /// configured.
        /// </summary>
        GridView IItemsViewImplementation.GridView { get { return _view.gridView1; } }

        void IItemsViewImplementation.ResetView()
        {
            ResetItems();
        }

        /// <summary>
        /// Сброс состояния выбранного элемента и днвисимого от него UI, без апдейта независимого UI.
        /// </summary>
        public void ResetCurrentItemAndDependentUi()
        {
            // The current item is reset before the event is raised, so listeners read the
            // refreshed item.
            ResetCurrentItem();
            OnCurrItemChanged();
        }

        /// <summary>
        /// Сброс состояния выбранного элемента
        /// </summary>
        public void ResetCurrentItem()
        {
            // Makes bound controls re-read the current item's values without changing the
            // position.
            _view.itemsBindingSource.ResetCurrentItem();
        }

       internal void ResetItems()
        {
            // The false argument signals that only values changed, not the schema, so the grid
            // re-reads the rows but keeps its columns.
            _view.itemsBindingSource.ResetBindings(false);
        }

        private void BuildColumns()
        {
            var gridControl = _view.gridControl;
            var gridView = _view.gridView1;

            // Clearing first means a repeated call does not duplicate columns.
            gridView.Columns.Clear();

            // Редактор для типа директивы. Создаётся мгновенно.
   
            var directiveTypes = EnumTranslator.Instance.CreateList<DirectiveType>();
            // Lookup editor over the translated DirectiveType list: Key is stored into the
            // DirectiveType property and Value is displayed. DropDownRows equals the number of
            // types, so the whole list shows without scrolling.
            var lookUpRip = new RepositoryItemLookUpEdit
                                {
                                    DataSource = directiveTypes,
                                    ValueMember = "Key",
                                    DisplayMember = "Value",
                                    ShowHeader = false,
                                    PopupFormMinSize = new System.Drawing.Size(50, 50),
                                    DropDownRows = directiveTypes.Count,
                                };
                                
                             lookUpRip.Columns.Clear();
                             lookUpRip.Columns.Add(new LookUpColumnInfo { FieldName = "Value" });
                             gridControl.RepositoryItems.Add(lookUpRip);

            // The field name must match the Directive property name, because binding goes through
            // it.
            var directiveTypeColumn = gridView.Columns.AddVisible("DirectiveType");          
            directiveTypeColumn.OptionsColumn.ReadOnly = false;
            directiveTypeColumn.Name = "DirectiveType";
            directiveTypeColumn.Caption = "Тип";
            directiveTypeColumn.Width = 100;
            directiveTypeColumn.MaxWidth = 150;
            directiveTypeColumn.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            directiveTypeColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
            directiveTypeColumn.ColumnEdit = lookUpRip;
            
            // Данные о редактировании 
            var directiveTypeDescrHelper = new PropDescrGridColumnHelper(this, directiveTypeColumn,
                typeof (Directive), "DirectiveType");
            // The helper stored in Tag is read back in CreateMenu as a GridColumnHelperBase and
            // may supply a column-specific starting menu.
            directiveTypeColumn.Tag = directiveTypeDescrHelper;
           
            var TextValueColumn = gridView.Columns.AddVisible("TextValue");
            TextValueColumn.Name = "TextValue";
            TextValueColumn.Caption = "Значение";
            TextValueColumn.Width = 120;
            TextValueColumn.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;

            var TagIdColumn = gridView.Columns.AddVisible("TagIdPresentation");
            TagIdColumn.Name = "TagIdPresentation";
            TagIdColumn.Caption = "К:КП:Об";
            TagIdColumn.Width = 80;
            TagIdColumn.MaxWidth = 100;
            TagIdColumn.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;

            var ObjectNameColumn = gridView.Columns.AddVisible("ObjectName");
            ObjectNameColumn.Name = "ObjectName";
            ObjectNameColumn.Caption = "Наименование телепараметра";
            ObjectNameColumn.Width = 150;
            ObjectNameColumn.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
         

            // Редактор для временного интервала.
            var	DelayInMsREdit = new RepositoryItemTextEdit();
            // The numeric mask with five digit placeholders limits input to at most five digits,
            // so the largest value that can be typed is 99999 ms.
            DelayInMsREdit.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            DelayInMsREdit.Mask.EditMask = "#####";
                                     
            gridControl.RepositoryItems.Add(DelayInMsREdit);


            var DelayInMsColumn = gridView.Columns.AddVisible("DelayInMs");          
            DelayInMsColumn.OptionsColumn.ReadOnly = false;
            DelayInMsColumn.Name = "DelayInMs";
            DelayInMsColumn.Caption = "Интервал ожидания (мс)";
            DelayInMsColumn.Width = 60;
            DelayInMsColumn.ColumnEdit = DelayInMsREdit;
            DelayInMsColumn.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;

            DelayInMsColumn.DisplayFormat.FormatType = FormatType.Numeric;
            // Display only: a stored value of 1500 appears as "1500 мс", while editing uses the
            // numeric mask above.
            DelayInMsColumn.DisplayFormat.FormatString = "##### мс";
            
            // Данные о редактировании 
            var DelayInMsDescrHelper = new PropDescrGridColumnHelper(this, DelayInMsColumn,
            typeof(Directive), "DelayInMs");
            // Same Tag pattern as the type column, so right-clicking this column also asks its
            // helper for a menu.
            DelayInMsColumn.Tag = DelayInMsDescrHelper;         
                       
        }

        private void gridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
        }

        /// <summary>
        /// Handles only right-clicks that land inside a data row; every other click returns at
        /// once.
        /// </summary>
        private void gridView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            var gridView = _view.gridView1;

            GridHitInfo hitInfo = gridView.CalcHitInfo(new System.Drawing.Point(e.X, e.Y));
            if (!hitInfo.InRow) return;

            // Read before any selection change, so the menu reflects what was selected before the
            // click.
            int selectedRowsCount = gridView.SelectedRowsCount;
            int rowHandle = hitInfo.RowHandle;
            // Null when the handle does not map to a Directive, for example on a non-data row.
            var item = gridView.GetRow(rowHandle) as Directive;

            // Если до события выбран один объект, и щелчок по любому из выделенных объектов
            if (rowHandle >= 0 && selectedRowsCount > 1 
                && gridView.OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect)
            {
                // In cell-select mode with several rows selected, each selected row is reselected
                // as a whole row. BeginSelection and EndSelection group the changes into one
                // update.
                gridView.BeginSelection();
                try
                {
                    foreach (var selectedHandle in gridView.GetSelectedRows())
                    {
                        gridView.SelectRow(selectedHandle);
                    }
                }
                finally
                {
                    gridView.EndSelection();
                }
            }

            var menu = CreateMenu(hitInfo, item, selectedRowsCount);
            if (menu == null || menu.Items.Count == 0) return;

            // Перед показом меню все выделенные/выбранные строки должны быть переведены в один выделенный объект
            gridView.FocusedRowHandle = rowHandle;
            // The column is focused only when the click landed on a cell, since a hit inside a row
            // can lack a column.
            if (hitInfo.Column != null) gridView.FocusedColumn = hitInfo.Column;
            // With zero or one row selected, the selection collapses to the clicked row. A
            // multi-row selection is left intact so the bulk delete acts on it.
            if (selectedRowsCount <= 1)
            {
                gridView.ClearSelection();
                gridView.SelectRow(rowHandle);
            }

            // Default
            menu.Show(hitInfo.HitPoint);
        }

        /// <summary>
        /// Starts from the column helper's menu when one exists, otherwise from an empty menu, and
        /// then appends the add and delete entries. BeginGroup draws a separator only when earlier
        /// items exist.
        /// </summary>
        private GridViewMenu CreateMenu(GridHitInfo hi, Directive item, int selectedRowsCount)
        {
            var gridView = _view.gridView1;

            int rowHandle = hi.RowHandle;
            var column = hi.Column;
            var colHelper = column != null ? column.Tag as GridColumnHelperBase : null;

            GridViewMenu menu = null;
            if (colHelper != null)
            {
                menu = colHelper.TryCreateMenu(item, rowHandle);
            }
            // Init is needed on a helper-built menu too, because it ties the menu to this hit.
            menu = menu ?? new GridViewMenu(gridView);

            // в подменю не забываем об инициализации
            menu.Init(hi);

            if (rowHandle >= 0)
            {
                // это строка таблицы
                if (selectedRowsCount > 1)
                {
                    // More than one selected row offers only the bulk delete, not add.
                    var delMenu = new DevExpress.Utils.Menu.DXMenuItem
                    {
                        Caption = "Удалить выделенные строки",
                        Image = SharedImageCollectionComponent.Instance.BoxDel24,
                        BeginGroup = menu.Items.Count > 0
                    };

                    delMenu.Click += (s, ea) =>
                        {
                            // Directives are collected before any removal, because removing rows
                            // shifts row handles. Example: three selected handles, one negative,
                            // give two directives, leaving items[2] null.
                            var idxs = gridView.GetSelectedRows();
                            var items = new Directive[idxs.Length];
                            int cnt = 0;
                            foreach (var selectedDirective in (from xrowHandle in idxs where xrowHandle >= 0 select gridView.GetRow(xrowHandle)).OfType<Directive>())
                            {
                                items[cnt++] = selectedDirective;
                            }

                            foreach (Directive selectedDirective in items)
                            {
                                // Entries are filled from index 0 without gaps, so the first null
                                // marks the end of the collected directives.
                                if (selectedDirective == null) break;
                                Script.RemoveDirective(selectedDirective, true);
                            }
                            // Signal to rebind
                            _view.itemsBindingSource.ResetBindings(false);
                        };

                    menu.Items.Add(delMenu);
                }
                else
                {
                    // одна строка
                    var addMenu = new DevExpress.Utils.Menu.DXMenuItem
                    {
                        Caption = "Добавить строку",
                        Image = SharedImageCollectionComponent.Instance.BoxAdd24,
                        BeginGroup = menu.Items.Count > 0
                    };
                    // AddItemAsCurrent only delegates to AddItemAsDefault, so this also appends at
                    // the end instead of at the clicked row.
                    addMenu.Click += (s, ea) => AddItemAsCurrent();
                    menu.Items.Add(addMenu);

                    var delMenu = new DevExpress.Utils.Menu.DXMenuItem
                    {
                        Caption = "Удалить строку",
                        Image = SharedImageCollectionComponent.Instance.BoxDel24,
                    };
                    delMenu.Click += (s, ea) =>
                      {
                          // Uses the item captured when the menu was built, not whatever row is
                          // current when the entry is clicked.
                          Script.RemoveDirective(item, true);

                          // Signal to rebind
                          _view.itemsBindingSource.ResetBindings(false);
                      };
                    menu.Items.Add(delMenu);
                }
            }
            else
            { 
                // не над строкой
                var addMenu = new DevExpress.Utils.Menu.DXMenuItem
                {
                    Caption = "Добавить строку",
                    Image = SharedImageCollectionComponent.Instance.BoxAdd24,
                    BeginGroup = menu.Items.Count > 0
                };
                // Clicks outside data rows offer only appending a row.
                addMenu.Click += (s, ea) => AddItemAsDefault();
                menu.Items.Add(addMenu);
            }
            return menu;
        }

        /// <summary>
        /// Добавление строки в конец списка.
        /// </summary>
        public void AddItem()
        {
            // Добавляем объект в конец
           AddItemAsDefault();
        }

        /// <summary>
        /// Добавление строки в конец списка.
        /// </summary>
        public void AddItemAsDefault()
        {
            var script = Script;
            // With no script selected, adding does nothing.
            if (script == null) return;
            // The new directive is created inside Script. The BindingSource is then pointed back
            // at the collection, followed by a values-only reset so the new row appears.
            script.AddDirective();
            
            // Rebind the BindingSource to the script's directive collection.
            _view.itemsBindingSource.DataSource = script.DirectiveCollection;
            
            // Signal to rebind
            ResetItems();
        }

        public void AddItemAsCurrent()
        {
            AddItemAsDefault();
        }

        /// <summary>
        /// Редактирование выбранной строки
        /// </summary>
        public void EditItem()
        {
            var _ = CurrItem;
        }

        public void Dispose()
        {
            // Disposes the lagged notifier and detaches the two infrastructure subscriptions made
            // in Initialize, so the long-lived singleton stops calling this controller.
            _currentItemChangedExecutionManager.Dispose();
            _infr.RefreshViews -= OnRefreshViews;
            _infr.SettingsChanged.RemoveListener(OnSettingsChanged);
        }
    }
}
