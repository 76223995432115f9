/*
 * Holds the editor's application-wide state in a single instance: paths under the common
 * application data folder, the active server connection, the loaded ServerModel with its modified
 * flag, and the grid controllers that are created on first request. Initialize builds the paths,
 * reads the saved settings and registers enum display names. OnMainFormLoad must run before any
 * load, save or SetModified call, because those call back into the main form. Loading from the
 * server or from a file replaces the connection and the model, and falls back to an empty model
 * when nothing is read. Saving serializes the model to the exchange file and then uploads it. A
 * selection change in the schema grid or the script grid rewrites the grids that depend on it.
 */
using System;
using System.IO;
using QUANOVAN.Soldario.TmsClient.HiLevel;
using QUANOVAN.Soldario.TmsClient.Misc;
using QUANOVAN.Soldario.Util;
using QUANOVAN.Soldario.Util.Events;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TallaNix.Data;
using TallaNix.UI;
using TallaNix.UI.ConditionGrid;
using TallaNix.UI.ScriptGrid;
using TallaNix.UI.DirectiveGrid;
using TallaNix.Forms;
using DevExpress.Utils;

namespace TallaNix {
    public class AppInfrastructure : IDisposable {
        /// <summary>
        /// The constructor sets this, so it always refers to the most recently constructed
        /// instance; static helpers such as IoUtils read their paths and settings through it.
        /// </summary>
        public static AppInfrastructure Instance { get; private set; }
        /// <summary>
        /// Static flag raised while a model is being loaded or saved. SetModified returns without
        /// effect while it is true, so filling or serializing a model does not mark it dirty.
        /// </summary>
        public static bool InModelLoading { get; set; }

        public float DpiX { get; set; }
        public bool InOperation { get { return _inOperation; } }

        public bool IsTest001 { get; set; }
        public bool IsEmergencyEdit { get; set; }

        public GridMultiSelectMode GridMultiSelectMode { get; set; }
        public EditorShowMode GridEditorShowMode { get; set; }

        /// <summary>
        /// Set only through SetModified. It is cleared after a successful load, when an empty model
        /// is installed, or after a successful upload. SaveModelAs leaves it unchanged.
        /// </summary>
        public bool IsModified { get; private set; }
        public ServerModel ServerModel { get { return _serverModel; } }

        public string TmsLocation { get; set; }
        public string TmsName { get; set; }

        public string CfsUserName { get; set; }
        public string CfsUserPass { get; set; }

        /// <summary>
        /// Assigning a different connection closes the previous one first. Assigning the same
        /// instance returns early, so reloading with the current connection keeps it open.
        /// </summary>
        public TmsConnection ActualConnection {
            get { return _actualConnection; }
            private set {
                if (_actualConnection == value) return;
                if (_actualConnection != null) CloseConnection();
                _actualConnection = value;
            }
        }

        /// <summary>
        /// The field is nulled even if Close throws, so a failing connection is not closed a second
        /// time and the exception still reaches the caller.
        /// </summary>
        private void CloseConnection() {
            if (_actualConnection != null) {
                try { _actualConnection.Close(); }
                finally { _actualConnection = null; }
            }
        }

        public MainForm MainForm { get { return _mainForm; } }
        public UI.SchemaGrid.Controller  SchemaGridController { get; private set; }
        public UI.ConditionGrid.SchemaConditionsController SchemaConditionGridController { get; private set; }
        public UI.ScriptGrid.Controller  ScriptGridController { get; private set; }
        public UI.ConditionGrid.ScriptConditionsController ScriptConditionGridController { get; private set; }
        public UI.DirectiveGrid.Controller ScriptDirectiveGridController { get; private set; }

        public string IfaceDataPath { get; private set; }
        public string AppDataPath { get; private set; }

        /// <summary>
        /// The exchange file is the local copy that LoadFromServer reads after a download and that
        /// SaveModelAndSendToServer writes before an upload.
        /// </summary>
        public string ExchangeFileName { get { return "_sections_#.txt"; } }
        public string SettingsFileName { get { return "settings.xml"; } }
        public string SchemaGridSettingsFileName { get { return "settings_schema_grid.xml"; } }
        public string ServerConfFileName { get { return "_if_sect_ctl.cfg"; } }

        /// <summary>
        /// Valid only after Initialize has set AppDataPath; before that, Path.Combine receives null
        /// and throws.
        /// </summary>
        public string ExchangeFilePath { get { return Path.Combine(AppDataPath, ExchangeFileName); } }
        public string SettingsFilePath { get { return Path.Combine(AppDataPath, SettingsFileName); } }

        /// <summary>
        /// Example: tmsName "A" gives TM_SERVER\A, and GetServerConfFilePath("A") gives
        /// TM_SERVER\A\_if_sect_ctl.cfg.
        /// </summary>
        public string GetServerRelativeTmsPrefix(string tmsName) { return String.Format(@"TM_SERVER\{0}", tmsName); }
        public string GetServerRelativeTmsPath(string tmsName, string filePath) {
            return Path.Combine(GetServerRelativeTmsPrefix(tmsName), filePath);
        }
        public string GetServerConfFilePath(string tmsName) { return GetServerRelativeTmsPath(tmsName, ServerConfFileName); }

        public event EventHandler UiTick;
        public EventManager<object, object> CompositionUpdate { get; private set; }
        public EventManager<object, object> SettingsChanged { get; private set; }
        public event EventHandler RefreshViews;

        /// <summary>
        /// Publishes the instance through Instance and sets the default grid behaviour: cell-level
        /// multi-select, with editors opening on mouse up.
        /// </summary>
        public AppInfrastructure() {
            Instance = this;
            CompositionUpdate = new EventManager<object, object>(true);
            SettingsChanged = new EventManager<object, object>(false);

            IsTest001 = true;
            GridMultiSelectMode = GridMultiSelectMode.CellSelect;
            GridEditorShowMode = EditorShowMode.MouseUp;
        }

        /// <summary>
        /// While InModelLoading is true this does nothing. Otherwise it marks the model dirty and
        /// asks the main form to refresh its tools, which needs _mainForm to be set.
        /// </summary>
        internal void SetModified() {
            if (InModelLoading) return;
            IsModified = true;
            _mainForm.UpdateTools();
        }

        /// <summary>
        /// AppDataPath is a subfolder of IfaceDataPath, which sits under the common application
        /// data folder. Both must be assigned before ReadSettings, because ReadSettings locates its
        /// file through SettingsFilePath.
        /// </summary>
        internal void Initialize() {
            Utils.ConsoleWriteLine("Initialize beg", true);

            IfaceDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "InterfaceQUANOVAN");
            AppDataPath = Path.Combine(IfaceDataPath, "SectionConfEditor");
            IoUtils.ReadSettings();
            RegisterNames();
        }

        /// <summary>
        /// Directory.CreateDirectory also succeeds on an existing folder, so the check here only
        /// skips a redundant call.
        /// </summary>
        internal static void CreateDirectoryIfNotExists(string path) {
            if (Directory.Exists(path)) return;
            CreateDirectory(path);
        }

        internal static void CreateDirectory(string path) {
            Directory.CreateDirectory(path);
        }

        protected static readonly object LockThis = 0;

        /// <summary>
        /// Registers display text for each value of four enums, plus the order in which those
        /// values are listed. ConditionOperationType and DirectiveType use the same texts for their
        /// TsEq0 and TsEq1 values.
        /// </summary>
        private void RegisterNames() {
            var translator = EnumTranslator.Instance;

            translator.Register(ConditionOperationType.TsEq0, "ТС = 0");
            translator.Register(ConditionOperationType.TsEq1, "ТС = 1");
            translator.Register(ConditionOperationType.TtMore, "ТТ >");
            translator.Register(ConditionOperationType.TtLess, "ТТ <");
            translator.RegisterOrder<ConditionOperationType>(() => new Enum[] {
                ConditionOperationType.TsEq0,
                ConditionOperationType.TsEq1,
                ConditionOperationType.TtMore,
                ConditionOperationType.TtLess
            });

            translator.Register(DirectiveType.SwitchOn, "ТУ = Включить");
            translator.Register(DirectiveType.SwitchOff, "ТУ = Отключить");
            translator.Register(DirectiveType.TsEq0, "ТС = 0");
            translator.Register(DirectiveType.TsEq1, "ТС = 1");
            translator.Register(DirectiveType.TtEq, "ТИТ = ");
            translator.Register(DirectiveType.TtInc1, "ТИТ + 1");
            translator.Register(DirectiveType.TtDec1, "ТИТ - 1");
            translator.Register(DirectiveType.TtAddInt, "ТИТ + целое знач.");
            translator.Register(DirectiveType.TtAddFloat, "ТИТ + пл.знач.");
            translator.Register(DirectiveType.EventLog, "Журнал: Сообщение");
            translator.RegisterOrder<DirectiveType>(() => new Enum[] {
                DirectiveType.SwitchOn,
                DirectiveType.SwitchOff,
                DirectiveType.TsEq0,
                DirectiveType.TsEq1,
                DirectiveType.TtEq,
                DirectiveType.TtInc1,
                DirectiveType.TtDec1,
                DirectiveType.TtAddInt,
                DirectiveType.TtAddFloat,
                DirectiveType.EventLog
            });

            translator.Register(ConditionUsageType.CheckOnStart, "Проверять на входе");
            translator.Register(ConditionUsageType.CheckOnExecute, "Проверять при исполнении");
            translator.Register(ConditionUsageType.SuperCheck, "Блокировка схемы");
            translator.RegisterOrder<ConditionUsageType>(() => new Enum[] {
                ConditionUsageType.CheckOnStart,
                ConditionUsageType.CheckOnExecute,
                ConditionUsageType.SuperCheck,
            });

            translator.Register(LogImportance.Info, "оперативное состояние");
            translator.Register(LogImportance.Warn2, "предупредительный 2");
            translator.Register(LogImportance.Warn1, "предупредительный 1");
            translator.Register(LogImportance.Emergency, "авария");
            translator.RegisterOrder<LogImportance>(() => new Enum[] {
                LogImportance.Info,
                LogImportance.Warn2,
                LogImportance.Warn1,
                LogImportance.Emergency
            });
        }

        /// <summary>
        /// Stores the form that SetModified, LoadFromCore and SaveModelAndSendToServer call into,
        /// and turns emergency editing off.
        /// </summary>
        public void OnMainFormLoad(MainForm mainForm) {
            _mainForm = mainForm;
            IsEmergencyEdit = false;
        }

        /// <summary>
        /// Closing the main form closes the server connection. Dispose does the same.
        /// </summary>
        internal void OnMainFormClose() { Close(); }

        private void Close() {
            CloseConnection();
        }

        /// <summary>
        /// The delegate is copied first, so a handler removed between the null check and the call
        /// cannot cause a null invocation. Handlers receive a null sender.
        /// </summary>
        internal void OnRefreshViews() { var fn = RefreshViews; if (fn != null) fn(null, EventArgs.Empty); }

        public void LoadFromServer() {
            TmsConnection connection;
            bool isEmpty;
            // When Download returns false, the current model and connection stay as they are.
            if (!ServerOperationForm.Download(out connection, out isEmpty)) return;
            // A download that fetched no file leaves filePath null, which gives an empty model
            // with only the connection kept. Otherwise the exchange file is read.
            string filePath = isEmpty ? null : ExchangeFilePath;
            LoadFromCore(connection, filePath);
        }

        /// <summary>
        /// Passes the current connection, so the ActualConnection setter sees the same instance and
        /// does not close it.
        /// </summary>
        public void LoadFromFile(string filePath) { LoadFromCore(_actualConnection, filePath); }

        /// <summary>
        /// The file check runs before any state changes, so a missing file throws GeneralException
        /// and leaves the old model and connection intact. If Initialize or Load throws inside try,
        /// finally still installs an empty model, clears InModelLoading and reapplies the layout,
        /// and the exception propagates.
        /// </summary>
        private void LoadFromCore(TmsConnection connection, string filePath) {
            bool isEmpty = String.IsNullOrEmpty(filePath);
            if (!isEmpty) {
                if (!File.Exists(filePath)) throw new GeneralException(String.Format("Файл [{0}] не найден.", filePath));
            }
            try {
                // The model is cleared first so that finally can tell a completed load from a
                // skipped or failed one by checking for null.
                _serverModel = null;
                ActualConnection = connection;
                if (!isEmpty) {
                    InModelLoading = true;
                    var model = new ServerModel();
                    model.Initialize();
                    model.Load(filePath);
                    _serverModel = model;
                    IsModified = false;
                }
            } finally {
                // Runs for an empty filePath and for a failed load alike, so ServerModel is
                // non-null after any call.
                if (_serverModel == null) SetEmptyModel();
                InModelLoading = false;
                _mainForm.ApplyMainLayout();
            }
        }

        /// <summary>
        /// Produces an initialized model with no loaded content and treats it as unmodified.
        /// </summary>
        private void SetEmptyModel() {
            var model = new ServerModel();
            model.Initialize();
            IsModified = false;
            _serverModel = model;
        }

        /// <summary>
        /// Writes the model to any chosen path without touching IsModified or the per-schema flags.
        /// It does nothing when no model exists yet.
        /// </summary>
        public void SaveModelAs(string filePath) {
            if (_serverModel == null) return;
            _serverModel.Serialize(filePath);
        }

        /// <summary>
        /// Save order is: serialize, then upload, then clear the dirty flags. If the upload throws or
        /// is cancelled, the model and each schema stay marked as modified.
        /// </summary>
        public void SaveModelAndSendToServer() {
            if (_serverModel == null) return;
            var filePath = ExchangeFilePath;
            try {
                // The flag is raised during the save as well, so any SetModified call made while
                // serializing or uploading is ignored.
                InModelLoading = true;
                _serverModel.Serialize(filePath);
                // The return runs inside try, so on a cancel or failure finally still refreshes
                // the tools and views while the dirty flags stay set.
                if (!ServerOperationForm.Upload()) return;
                IsModified = false;
                foreach (var schema in _serverModel.SchemaCollection) {
                    schema.IsModified = false;
                }
            } finally {
                InModelLoading = false;
                _mainForm.UpdateTools();
                OnRefreshViews();
            }
        }

        /// <summary>
        /// Created once: the view is built, then Initialize runs, then OnSchemaChanged is
        /// subscribed. Later calls return the same instance.
        /// </summary>
        internal UI.SchemaGrid.Controller EnsureSchemaGridController() {
            if (SchemaGridController == null) {
                var schemaGridController = SchemaGridController = new UI.SchemaGrid.Controller();
                schemaGridController.CreateView();
                schemaGridController.Initialize();
                schemaGridController.CurrItemChanged += OnSchemaChanged;
            }
            return SchemaGridController;
        }

        /// <summary>
        /// Controllers that have not been created yet are skipped.
        /// </summary>
        private void OnSchemaChanged(object sender, EventArgs e) {
            if (SchemaConditionGridController != null) SchemaConditionGridController.WriteUi();
            if (ScriptGridController != null) ScriptGridController.WriteUi();
        }

        /// <summary>
        /// Unlike the schema and script grids, no change handler is attached, so a selection change
        /// here rewrites no other grid.
        /// </summary>
        internal UI.ConditionGrid.SchemaConditionsController EnsureSchemaConditionGridController() {
            if (SchemaConditionGridController == null) {
                var condGridController = SchemaConditionGridController = new UI.ConditionGrid.SchemaConditionsController();
                condGridController.CreateView();
                condGridController.Initialize();
            }
            return SchemaConditionGridController;
        }

        internal UI.ScriptGrid.Controller EnsureScriptGridController() {
            if (ScriptGridController == null) {
                var scriptGridController = ScriptGridController = new UI.ScriptGrid.Controller();
                scriptGridController.CreateView();
                scriptGridController.Initialize();
                // A script selection change rewrites the script conditions and directives grids
                // through OnScriptChanged.
                scriptGridController.CurrItemChanged += OnScriptChanged;
            }
            return ScriptGridController;
        }

        private void OnScriptChanged(object sender, EventArgs e) {
            if (ScriptConditionGridController != null) ScriptConditionGridController.WriteUi();
            if (ScriptDirectiveGridController != null) ScriptDirectiveGridController.WriteUi();
        }

        internal UI.ConditionGrid.ScriptConditionsController EnsureScriptConditionGridController() {
            if (ScriptConditionGridController == null) {
                var condGridController = ScriptConditionGridController = new UI.ConditionGrid.ScriptConditionsController();
                condGridController.CreateView();
                condGridController.Initialize();
            }
            return ScriptConditionGridController;
        }

        internal UI.DirectiveGrid.Controller EnsureScriptDirectiveGridController() {
            if (ScriptDirectiveGridController == null) {
                var directiveGridController = ScriptDirectiveGridController = new UI.DirectiveGrid.Controller();
                directiveGridController.CreateView();
                directiveGridController.Initialize();
            }
            return ScriptDirectiveGridController;
        }

        /// <summary>
        /// Scales relative to 120 DPI. Within 2 DPI of 120, or with DpiX unset, the value is
        /// unchanged. At DpiX 96, 100 becomes (int)(100*0.8) = 80.
        /// </summary>
        public int ToScaledSize(int value) {
            const float sampleDpi = 120f;
            if (DpiX <= 0 || Math.Abs(DpiX - sampleDpi) < 2) return value;
            // The cast truncates: at DpiX 144, a value of 7 scales to 8.4 and is returned as 8.
            return (int)(value * (DpiX / sampleDpi));
        }

        /// <summary>
        /// Guarded by _disposed, so a second call does nothing. Close may already have run through
        /// OnMainFormClose, and CloseConnection accepts a null connection.
        /// </summary>
        public void Dispose() {
            if (_disposed) return;
            _disposed = true;
            Close();
        }

        /// <summary>
        /// Returns null for an empty id, or when no connection is open, without making any lookup.
        /// Otherwise the lookup uses the connection's Cid.
        /// </summary>
        public string TryGetTagName(FullTagId tagId) {
            if (tagId.IsEmpty()) return null;
            if (ActualConnection == null) return null;
            return Fns.TryGetTagName(ActualConnection.Cid, tagId);
        }

        private bool _disposed;
        private MainForm _mainForm;

        private ServerModel _serverModel;
        private TmsConnection _actualConnection;
        private bool _inOperation;

    }
}
