/*
 * Builds the main window in code: a standalone toolbar docked at the top and a three-by-two table
 * of grid hosts filling the rest. The grid controllers come from AppInfrastructure when the form
 * loads, and every toolbar command passes its work to AppInfrastructure. The form itself only
 * shows file dialogs and reflects the model state through UpdateTools.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using TallaNix.UI;

namespace TallaNix.Forms
{
	/// <summary>
	/// Main window: the toolbar of the load and save commands above the five grids of the
	/// configuration: schemas, schema conditions, scripts, script conditions and directives.
	/// </summary>
	public class MainForm : XtraForm
	{
		#region Fields

		private const string Title = "Редактор секций";

		private readonly AppInfrastructure _infr;
		private BarManager barManager1;
		private Bar bar1;
		private StandaloneBarDockControl standaloneBarDockControl1;
		private BarLargeButtonItem loadFromServerItem;
		private BarLargeButtonItem openFileItem;
		private BarLargeButtonItem saveAsItem;
		private BarLargeButtonItem saveAndSendItem;
		private BarStaticItem modifiedStaticItem;
		private TableLayoutPanel gridsPanel;

		#endregion

		public MainForm()
		{
			_infr = AppInfrastructure.Instance;
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			_infr.OnMainFormLoad(this);

			// The schema grid spans two columns of the top row and the schema conditions take the
			// third; the bottom row holds scripts, script conditions and directives.
			AddGrid(_infr.EnsureSchemaGridController(), 0, 0, 2);
			AddGrid(_infr.EnsureSchemaConditionGridController(), 2, 0, 1);
			AddGrid(_infr.EnsureScriptGridController(), 0, 1, 1);
			AddGrid(_infr.EnsureScriptConditionGridController(), 1, 1, 1);
			AddGrid(_infr.EnsureScriptDirectiveGridController(), 2, 1, 1);

			// Starts with an empty configuration.
			_infr.LoadFromFile(null);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			IoUtils.WriteSettings();
			_infr.OnMainFormClose();
			base.OnFormClosed(e);
		}

		private void AddGrid(IContentController controller, int column, int row, int columnSpan)
		{
			var host = new Panel { Dock = DockStyle.Fill, Margin = new Padding(2) };
			host.SetContent(controller.View);
			gridsPanel.Controls.Add(host, column, row);
			gridsPanel.SetColumnSpan(host, columnSpan);
		}

		/// <summary>
		/// Refills the grids in the order in which each one reads the current item of the one before.
		/// </summary>
		public void ApplyMainLayout()
		{
			_infr.SchemaGridController.WriteUi();
			_infr.SchemaConditionGridController.WriteUi();
			_infr.ScriptGridController.WriteUi();
			_infr.ScriptConditionGridController.WriteUi();
			_infr.ScriptDirectiveGridController.WriteUi();
			UpdateTools();
		}

		public void UpdateTools()
		{
			// Saving is possible only while a model exists, and both the status caption and the
			// asterisk in the title follow IsModified.
			var hasModel = _infr.ServerModel != null;
			saveAsItem.Enabled = hasModel;
			saveAndSendItem.Enabled = hasModel;
			modifiedStaticItem.Caption = _infr.IsModified ? "Конфигурация изменена" : "";
			Text = _infr.IsModified ? Title + " *" : Title;
		}

		#region Commands

		private void loadFromServerItem_ItemClick(object sender, ItemClickEventArgs e)
		{
			_infr.LoadFromServer();
		}

		private void openFileItem_ItemClick(object sender, ItemClickEventArgs e)
		{
			// CheckFileExists is off, so the name of a file that does not exist still reaches
			// LoadFromFile.
			using (var dlg = new OpenFileDialog { CheckFileExists = false, Filter = "Конфигурация (*.txt;*.cfg;*.xml)|*.txt;*.cfg;*.xml|Все файлы|*.*" })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				_infr.LoadFromFile(dlg.FileName);
			}
		}

		private void saveAsItem_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (var dlg = new SaveFileDialog { Filter = "Конфигурация (*.txt)|*.txt|Все файлы|*.*" })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				_infr.SaveModelAs(dlg.FileName);
			}
		}

		private void saveAndSendItem_ItemClick(object sender, ItemClickEventArgs e)
		{
			_infr.SaveModelAndSendToServer();
		}

		#endregion

		/// <summary>
		/// gridsPanel is added before the dock control, so the top-docked toolbar is laid out first
		/// and the filled table takes the remaining space.
		/// </summary>
		private void InitializeComponent()
		{
			barManager1 = new BarManager(new System.ComponentModel.Container());
			bar1 = new Bar();
			standaloneBarDockControl1 = new StandaloneBarDockControl();
			loadFromServerItem = new BarLargeButtonItem { Caption = "Загрузить с сервера" };
			openFileItem = new BarLargeButtonItem { Caption = "Открыть файл" };
			saveAsItem = new BarLargeButtonItem { Caption = "Сохранить как" };
			saveAndSendItem = new BarLargeButtonItem { Caption = "Сохранить и отправить на сервер" };
			modifiedStaticItem = new BarStaticItem();
			gridsPanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 2 };

			loadFromServerItem.ItemClick += loadFromServerItem_ItemClick;
			openFileItem.ItemClick += openFileItem_ItemClick;
			saveAsItem.ItemClick += saveAsItem_ItemClick;
			saveAndSendItem.ItemClick += saveAndSendItem_ItemClick;

			standaloneBarDockControl1.AutoSize = true;
			standaloneBarDockControl1.Dock = DockStyle.Top;

			bar1.BarName = "Главное меню";
			bar1.DockStyle = BarDockStyle.Standalone;
			bar1.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(loadFromServerItem),
				new LinkPersistInfo(openFileItem),
				new LinkPersistInfo(saveAsItem),
				new LinkPersistInfo(saveAndSendItem),
				new LinkPersistInfo(modifiedStaticItem)});
			bar1.StandaloneBarDockControl = standaloneBarDockControl1;

			barManager1.Bars.AddRange(new Bar[] { bar1 });
			barManager1.DockControls.Add(standaloneBarDockControl1);
			barManager1.Form = this;
			barManager1.Items.AddRange(new BarItem[] { loadFromServerItem, openFileItem, saveAsItem, saveAndSendItem, modifiedStaticItem });

			for (var i = 0; i < 3; i++) gridsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3F));
			gridsPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			gridsPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));

			Controls.Add(gridsPanel);
			Controls.Add(standaloneBarDockControl1);
			ClientSize = new Size(1280, 800);
			StartPosition = FormStartPosition.CenterScreen;
			Text = Title;
		}
	}
}
