/*
 * Builds the shared item grid: the caption bar and add button sit over the grid view that the
 * subclass passes in. The add button and a double click on a data row call the actions given by
 * SetController. A drag over several rows opens GridMenuForm once, when the mouse is released.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TallaNix.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

namespace TallaNix.UI
{
	/// <summary>
	/// The view of an item grid, laid out as ScriptGrid.View: a bar with the caption and the add
	/// button above the grid. A selection of several cells opens GridMenuForm on mouse up, and a
	/// double click on a row edits it.
	/// </summary>
	public class ItemsView : XtraUserControl
	{
		#region Fields

		private Action _addItem;
		private Action _editItem;
		/// <summary>
		/// True only from a selection change that leaves more than one row selected until the next
		/// mouse down or the mouse up that opens the menu, so a plain click never opens it.
		/// </summary>
		private bool _inCellSelection;

		private System.ComponentModel.IContainer components;
		private PanelControl panel0;
		private StandaloneBarDockControl standaloneBarDockControl1;
		internal GridControl gridControl;
		private Bar bar2;
		internal BarLargeButtonItem addBarLargeButtonItem;
		private BarManager barManager1;
		internal BindingSource itemsBindingSource;
		private BarStaticItem barStaticItem1;
		internal GridView gridView1;

		#endregion // Fields

		protected ItemsView(string caption, GridView gridView)
		{
			// Must be set before InitializeComponent, which makes this view the grid control's
			// main view.
			gridView1 = gridView;
			InitializeComponent(caption);

			gridView1.MouseDown += (s, e) => _inCellSelection = false;
			gridView1.SelectionChanged += (s, e) => _inCellSelection = gridView1.SelectedRowsCount > 1;
			gridView1.MouseUp += gridView1_MouseUp;
			gridView1.DoubleClick += gridView1_DoubleClick;
		}

		/// <summary>
		/// Both actions are called without a null check, so this must run before the add button is
		/// clicked or a row is double-clicked.
		/// </summary>
		protected void SetController(Action addItem, Action editItem)
		{
			_addItem = addItem;
			_editItem = editItem;
		}

		public void Initialize()
		{
		}

		private void gridView1_MouseUp(object sender, MouseEventArgs e)
		{
			if (_inCellSelection)
			{
				GridMenuForm.TryDialog(gridView1);
				_inCellSelection = false;
			}
		}

		private void gridView1_DoubleClick(object sender, EventArgs e)
		{
			// CalcHitInfo needs grid-control coordinates, so the screen position of the mouse is
			// converted first.
			Point pt = gridView1.GridControl.PointToClient(Control.MousePosition);
			var hitInfo = gridView1.CalcHitInfo(pt);
			// Data rows have non-negative handles. Headers, group rows and empty space get
			// negative ones, so they do not start an edit.
			if (hitInfo.RowHandle >= 0)
				_editItem();
		}

		protected override void Dispose(bool disposing)
		{
			// components owns the bar manager and the binding source created in
			// InitializeComponent.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent(string caption)
		{
			components = new System.ComponentModel.Container();
			panel0 = new PanelControl();
			gridControl = new GridControl();
			standaloneBarDockControl1 = new StandaloneBarDockControl();
			bar2 = new Bar();
			barStaticItem1 = new BarStaticItem();
			addBarLargeButtonItem = new BarLargeButtonItem();
			barManager1 = new BarManager(components);
			itemsBindingSource = new BindingSource(components);

			panel0.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			panel0.Controls.Add(gridControl);
			panel0.Controls.Add(standaloneBarDockControl1);
			panel0.Dock = DockStyle.Fill;

			gridControl.Dock = DockStyle.Fill;
			gridControl.MainView = gridView1;
			gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });
			gridView1.GridControl = gridControl;

			standaloneBarDockControl1.AutoSize = true;
			standaloneBarDockControl1.Dock = DockStyle.Top;

			bar2.BarName = caption;
			bar2.DockStyle = BarDockStyle.Standalone;
			bar2.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(barStaticItem1),
				new LinkPersistInfo(addBarLargeButtonItem)});
			bar2.StandaloneBarDockControl = standaloneBarDockControl1;

			barStaticItem1.Caption = caption;
			barStaticItem1.ItemAppearance.Normal.Font = new Font("Tahoma", 7.8F, FontStyle.Bold);
			barStaticItem1.ItemAppearance.Normal.Options.UseFont = true;

			addBarLargeButtonItem.Caption = "Добавить";
			addBarLargeButtonItem.ItemClick += (s, e) => _addItem();

			barManager1.Bars.AddRange(new Bar[] { bar2 });
			barManager1.DockControls.Add(standaloneBarDockControl1);
			barManager1.Form = this;
			barManager1.Items.AddRange(new BarItem[] { addBarLargeButtonItem, barStaticItem1 });

			Controls.Add(panel0);
			MinimumSize = new Size(100, 0);
			Size = new Size(488, 303);
		}
	}
}
