// Stand-in for the DevExpress controls used by TallaNix (DevExpress.XtraBars): each Bar is shown as a
// ToolStrip in its StandaloneBarDockControl. Written from the program's call sites on System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    /// <summary>
    /// Only Standalone is defined here; the DevExpress enums also have Top, Bottom, Left and Right
    /// docking, among other styles.
    /// </summary>
    public enum BarCanDockStyle { Standalone }
    public enum BarDockStyle { Standalone }

    public class ItemClickEventArgs : EventArgs
    {
        internal ItemClickEventArgs() { }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarDockControl : Control { }

    public class StandaloneBarDockControl : BarDockControl { }

    public class BarDockControls : Collection<BarDockControl> { }

    public class BarOptions
    {
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    public class BarItemAppearance
    {
        public AppearanceObject Normal { get; } = new AppearanceObject();
    }

    /// <summary>A command or label; each bar link shows it as a ToolStrip item that follows
    /// Caption and Enabled and raises ItemClick.</summary>
    public abstract class BarItem
    {
        private readonly List<ToolStripItem> _shown = new List<ToolStripItem>();
        private bool _enabled = true;
        private string _caption;

        public int Id { get; set; }
        public string Name { get; set; }
        public BarItemAppearance ItemAppearance { get; } = new BarItemAppearance();
        public event ItemClickEventHandler ItemClick;

        public bool Enabled
        {
            get => _enabled;
            set { _enabled = value; foreach (var item in _shown) item.Enabled = value; }
        }

        public string Caption
        {
            get => _caption;
            set { _caption = value; foreach (var item in _shown) item.Text = item.ToolTipText = value; }
        }

        internal abstract ToolStripItem CreateToolItem(BarManager manager);

        internal ToolStripItem Show(BarManager manager)
        {
            var item = CreateToolItem(manager);
            item.Enabled = _enabled;
            item.Click += (s, e) => ItemClick?.Invoke(this, new ItemClickEventArgs());
            item.Disposed += (s, e) => _shown.Remove(item);
            _shown.Add(item);
            return item;
        }
    }

    public class BarLargeButtonItem : BarItem
    {
        public int LargeImageIndex { get; set; } = -1;
        public bool ShowCaptionOnBar { get; set; } = true;

        internal override ToolStripItem CreateToolItem(BarManager manager)
        {
            var image = BarManager.ImageAt(manager.LargeImages, LargeImageIndex);
            return new ToolStripButton(Caption, image)
            {
                ToolTipText = Caption,
                // Without an image the caption is shown, so the button never turns blank.
                DisplayStyle = image == null ? ToolStripItemDisplayStyle.Text
                    : ShowCaptionOnBar ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Image,
            };
        }
    }

    public class BarStaticItem : BarItem
    {
        public StringAlignment TextAlignment { get; set; }

        internal override ToolStripItem CreateToolItem(BarManager manager)
        {
            var label = new ToolStripLabel(Caption)
            {
                TextAlign = TextAlignment == StringAlignment.Center ? ContentAlignment.MiddleCenter
                    : TextAlignment == StringAlignment.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft,
            };
            var appearance = ItemAppearance.Normal;
            if (appearance.Options.UseFont) label.Font = appearance.Font;
            return label;
        }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) { Item = item; }
        internal BarItem Item { get; }
    }

    public class LinksInfo : Collection<LinkPersistInfo>
    {
        public void AddRange(LinkPersistInfo[] links) { foreach (var link in links) Add(link); }
    }

    public class BarItems : Collection<BarItem>
    {
        public void AddRange(BarItem[] items) { foreach (var item in items) Add(item); }
    }

    /// <summary>A toolbar: a ToolStrip with one item per link, placed in its StandaloneBarDockControl.</summary>
    public class Bar
    {
        private ToolStrip _strip;
        internal BarManager Manager;

        public string BarName { get; set; }
        public string Text { get; set; }
        public BarCanDockStyle CanDockStyle { get; set; }
        public BarDockStyle DockStyle { get; set; }
        /// <summary>
        /// DockCol, DockRow, FloatLocation, the dock styles and OptionsBar are only stored. Each
        /// bar here is one ToolStrip docked at the top of its standalone dock control, while
        /// DevExpress arranges, wraps and floats bars by these settings.
        /// </summary>
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public Point FloatLocation { get; set; }
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
        public BarOptions OptionsBar { get; } = new BarOptions();
        public StandaloneBarDockControl StandaloneBarDockControl { get; set; }

        internal void Realize()
        {
            var dock = StandaloneBarDockControl;
            if (dock == null || Manager == null) return;
            if (_strip != null)
            {
                dock.Controls.Remove(_strip);
                _strip.Dispose();
            }
            _strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = System.Windows.Forms.DockStyle.Top, Text = Text };
            if (Manager.LargeImages is ImageList images) _strip.ImageScalingSize = images.ImageSize;
            foreach (var link in LinksPersistInfo) _strip.Items.Add(link.Item.Show(Manager));
            dock.Controls.Add(_strip);
            dock.Height = _strip.Height;
            var strip = _strip;
            strip.SizeChanged += (s, e) => dock.Height = strip.Height;
        }
    }

    public class Bars : Collection<Bar>
    {
        private readonly BarManager _manager;
        internal Bars(BarManager manager) { _manager = manager; }

        public void AddRange(Bar[] bars) { foreach (var bar in bars) Add(bar); }

        protected override void InsertItem(int index, Bar item)
        {
            item.Manager = _manager;
            base.InsertItem(index, item);
            _manager.Realize();
        }
    }

    /// <summary>Builds its bars once initialization ends (EndInit) or when a bar is added later.</summary>
    public class BarManager : Component, ISupportInitialize
    {
        private int _initCount;

        public BarManager(IContainer container)
        {
            container?.Add(this);
            Bars = new Bars(this);
        }

        /// <summary>
        /// These customization switches are stored and have no effect here. In DevExpress they let
        /// the user move bars and change their items at run time.
        /// </summary>
        public bool AllowCustomization { get; set; }
        public bool AllowMoveBarOnToolbar { get; set; }
        public bool AllowQuickCustomization { get; set; }
        public bool AllowShowToolbarsPopup { get; set; }
        public Bars Bars { get; }
        public BarDockControls DockControls { get; } = new BarDockControls();
        public Control Form { get; set; }
        public object Images { get; set; }
        public object LargeImages { get; set; }
        public BarItems Items { get; } = new BarItems();
        public int MaxItemId { get; set; }

        void ISupportInitialize.BeginInit() => _initCount++;

        void ISupportInitialize.EndInit()
        {
            if (_initCount > 0) _initCount--;
            Realize();
        }

        internal void Realize()
        {
            if (_initCount > 0) return;
            foreach (var bar in Bars) bar.Realize();
        }

        /// <summary>Image lists given as an ImageList are read; any other image source gives no image.</summary>
        internal static Image ImageAt(object images, int index) =>
            images is ImageList list && index >= 0 && index < list.Images.Count ? list.Images[index] : null;
    }
}
