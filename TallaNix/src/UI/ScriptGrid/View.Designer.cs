using System.Drawing;
using System.Windows.Forms;
using TallaNix.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using SharedResources;

namespace TallaNix.UI.ScriptGrid
{
	public class View : XtraUserControl
    {
        #region Fields

        private Controller _controller;
        private bool _inCellSelection;

        private System.ComponentModel.IContainer components;
        private PanelControl panel0;
        private StandaloneBarDockControl standaloneBarDockControl1;
        private PanelControl panel1;
        internal GridControl gridControl;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlRight;
        private Bar bar2;
        internal BarLargeButtonItem addBarLargeButtonItem;
        private BarManager barManager1;
        private ImageCollectionView imageCollectionView16;
        private ImageCollectionView imageCollectionView24;
        internal BindingSource itemsBindingSource;
        private BarStaticItem barStaticItem1;
        internal GridView gridView1;

        #endregion // Fields

        #region Constructors

        public View()
        {
            InitializeComponent();

            gridView1.MouseDown += gridView1_MouseDown;
            gridView1.SelectionChanged += gridView1_SelectionChanged;
            gridView1.MouseUp += gridView1_MouseUp;
            gridView1.DoubleClick += gridView1_DoubleClick;
        }

        #endregion // Constructors

        public void SetController(Controller controller)
        {
            _controller = controller;
        }

        public void Initialize()
        {
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
        }

        private void gridView1_MouseDown(object sender, MouseEventArgs e)
        {
            _inCellSelection = false;
        }

        private void gridView1_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            _inCellSelection = gridView1.SelectedRowsCount > 1;
        }

        private void gridView1_MouseUp(object sender, MouseEventArgs e)
        {
            if (_inCellSelection)
            {
                GridMenuForm.TryDialog(gridView1);
                _inCellSelection = false;
            }
        }

        private void addBarLargeButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            _controller.AddItem();
        }

        private void gridView1_DoubleClick(object sender, System.EventArgs e)
        {
            Point pt = gridView1.GridControl.PointToClient(Control.MousePosition);
            var hitInfo = gridView1.CalcHitInfo(pt);
            if (hitInfo.RowHandle >= 0)
                _controller.EditItem();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel0 = new PanelControl();
            this.panel1 = new PanelControl();
            this.gridControl = new GridControl();
            this.gridView1 = new GridView();
            this.standaloneBarDockControl1 = new StandaloneBarDockControl();
            this.barDockControlLeft = new BarDockControl();
            this.barDockControlRight = new BarDockControl();
            this.barDockControlBottom = new BarDockControl();
            this.barDockControlTop = new BarDockControl();
            this.imageCollectionView16 = new ImageCollectionView(this.components);
            this.bar2 = new Bar();
            this.barStaticItem1 = new BarStaticItem();
            this.addBarLargeButtonItem = new BarLargeButtonItem();
            this.barManager1 = new BarManager(this.components);
            this.imageCollectionView24 = new ImageCollectionView(this.components);
            this.itemsBindingSource = new BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.panel0)).BeginInit();
            this.panel0.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panel1)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView16)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView24)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.itemsBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // panel0
            // 
            this.panel0.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panel0.Controls.Add(this.panel1);
            this.panel0.Controls.Add(this.standaloneBarDockControl1);
            this.panel0.Controls.Add(this.barDockControlLeft);
            this.panel0.Controls.Add(this.barDockControlRight);
            this.panel0.Controls.Add(this.barDockControlBottom);
            this.panel0.Controls.Add(this.barDockControlTop);
            this.panel0.Dock = DockStyle.Fill;
            this.panel0.Location = new Point(0, 0);
            this.panel0.Name = "panel0";
            this.panel0.Size = new Size(488, 303);
            this.panel0.TabIndex = 13;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panel1.Controls.Add(this.gridControl);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 39);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(488, 264);
            this.panel1.TabIndex = 6;
            // 
            // gridControl
            // 
            this.gridControl.Dock = DockStyle.Fill;
            this.gridControl.Location = new Point(0, 0);
            this.gridControl.MainView = this.gridView1;
            this.gridControl.Name = "gridControl";
            this.gridControl.Size = new Size(488, 264);
            this.gridControl.TabIndex = 16;
            this.gridControl.TabStop = false;
            this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControl;
            this.gridView1.Name = "gridView1";
            // 
            // standaloneBarDockControl1
            // 
            this.standaloneBarDockControl1.AutoSize = true;
            this.standaloneBarDockControl1.CausesValidation = false;
            this.standaloneBarDockControl1.Dock = DockStyle.Top;
            this.standaloneBarDockControl1.Location = new Point(0, 0);
            this.standaloneBarDockControl1.Name = "standaloneBarDockControl1";
            this.standaloneBarDockControl1.Size = new Size(488, 39);
            this.standaloneBarDockControl1.Text = "standaloneBarDockControl1";
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = DockStyle.Left;
            this.barDockControlLeft.Location = new Point(0, 0);
            this.barDockControlLeft.Size = new Size(0, 303);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = DockStyle.Right;
            this.barDockControlRight.Location = new Point(488, 0);
            this.barDockControlRight.Size = new Size(0, 303);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = DockStyle.Bottom;
            this.barDockControlBottom.Location = new Point(0, 303);
            this.barDockControlBottom.Size = new Size(488, 0);
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = DockStyle.Top;
            this.barDockControlTop.Location = new Point(0, 0);
            this.barDockControlTop.Size = new Size(488, 0);
            // 
            // bar2
            // 
            this.bar2.BarName = "Главное меню";
            this.bar2.CanDockStyle = BarCanDockStyle.Standalone;
            this.bar2.DockCol = 0;
            this.bar2.DockRow = 0;
            this.bar2.DockStyle = BarDockStyle.Standalone;
            this.bar2.FloatLocation = new Point(367, 163);
            this.bar2.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barStaticItem1),
            new LinkPersistInfo(this.addBarLargeButtonItem)});
            this.bar2.OptionsBar.MultiLine = true;
            this.bar2.OptionsBar.UseWholeRow = true;
            this.bar2.StandaloneBarDockControl = this.standaloneBarDockControl1;
            this.bar2.Text = "Главное меню";
            // 
            // barStaticItem1
            // 
            this.barStaticItem1.Caption = "Сценарии";
            this.barStaticItem1.Id = 2;
            this.barStaticItem1.ItemAppearance.Normal.Font = new Font("Tahoma", 7.8F, FontStyle.Bold);
            this.barStaticItem1.ItemAppearance.Normal.Options.UseFont = true;
            this.barStaticItem1.Name = "barStaticItem1";
            this.barStaticItem1.TextAlignment = StringAlignment.Near;
            // 
            // addBarLargeButtonItem
            // 
            this.addBarLargeButtonItem.Caption = "Добавить";
            this.addBarLargeButtonItem.Id = 1;
            this.addBarLargeButtonItem.LargeImageIndex = 3;
            this.addBarLargeButtonItem.Name = "addBarLargeButtonItem";
            this.addBarLargeButtonItem.ShowCaptionOnBar = false;
            this.addBarLargeButtonItem.ItemClick += new ItemClickEventHandler(this.addBarLargeButtonItem_ItemClick);
            // 
            // barManager1
            // 
            this.barManager1.AllowCustomization = false;
            this.barManager1.AllowMoveBarOnToolbar = false;
            this.barManager1.AllowQuickCustomization = false;
            this.barManager1.AllowShowToolbarsPopup = false;
            this.barManager1.Bars.AddRange(new Bar[] {
            this.bar2});
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.DockControls.Add(this.standaloneBarDockControl1);
            this.barManager1.Form = this;
            this.barManager1.Images = this.imageCollectionView16;
            this.barManager1.Items.AddRange(new BarItem[] {
            this.addBarLargeButtonItem,
            this.barStaticItem1});
            this.barManager1.LargeImages = this.imageCollectionView24;
            this.barManager1.MaxItemId = 5;
            // 
            // imageCollectionView24
            // 
            this.imageCollectionView24.ImageSize = new Size(24, 24);
            // 
            // View
            // 
            this.AutoScaleDimensions = new SizeF(7F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel0);
            this.MinimumSize = new Size(100, 0);
            this.Name = "View";
            this.Size = new Size(488, 303);
            ((System.ComponentModel.ISupportInitialize)(this.panel0)).EndInit();
            this.panel0.ResumeLayout(false);
            this.panel0.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panel1)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView16)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView24)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.itemsBindingSource)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
