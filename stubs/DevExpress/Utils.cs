// Stand-in for the DevExpress controls used by TallaNix (DevExpress.Data, DevExpress.Utils,
// DevExpress.Utils.Menu), written from the program's call sites on top of System.Windows.Forms.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Data
{
    /// <summary>
    /// This stub carries no Action or ControllerRow data, unlike the DevExpress class.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        internal SelectionChangedEventArgs() { }
    }

    /// <summary>Value type of an unbound row or column; Bound marks a column read from its data source.</summary>
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean }
}

namespace DevExpress.Utils
{
    /// <summary>
    /// Only True and False exist in this stub; the DevExpress enum also has Default.
    /// </summary>
    public enum DefaultBoolean { True, False }
    public enum EditorShowMode { MouseUp, Click }
    public enum FormatType { None, Numeric, Custom }
    /// <summary>
    /// Only Near and Center exist in this stub; DevExpress also has Default and Far. TextOptions
    /// maps any value but Center to left alignment.
    /// </summary>
    public enum HorzAlignment { Near, Center }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }

        internal ContentAlignment ToContent() =>
            HAlignment == HorzAlignment.Center ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;

        internal DataGridViewContentAlignment ToGrid() =>
            HAlignment == HorzAlignment.Center ? DataGridViewContentAlignment.MiddleCenter : DataGridViewContentAlignment.MiddleLeft;
    }

    public class AppearanceOptions
    {
        public bool UseTextOptions { get; set; }
        public bool UseFont { get; set; }
    }

    public class AppearanceObject
    {
        private Font _font;
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();
        public Font Font { get => _font ?? Control.DefaultFont; set => _font = value; }
    }

    /// <summary>How a value is turned into text: FormatString and/or a format provider.</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public IFormatProvider Format { get; set; }
        public string FormatString { get; set; }

        internal string Apply(object value)
        {
            if (value == null) return "";
            if (FormatType == FormatType.None || (Format == null && string.IsNullOrEmpty(FormatString)))
                return Convert.ToString(value);
            try
            {
                var pattern = string.IsNullOrEmpty(FormatString) ? "{0}" : "{0:" + FormatString + "}";
                return string.Format(Format, pattern, value);
            }
            catch (FormatException)
            {
                return Convert.ToString(value);
            }
        }
    }
}

namespace DevExpress.Utils.Menu
{
    public class DXMenuItem
    {
        public string Caption { get; set; }
        public Image Image { get; set; }
        public bool BeginGroup { get; set; }
        public object Tag { get; internal set; }
        /// <summary>
        /// This is an internal field in this stub, unlike the public Enabled property of
        /// DevExpress; ShowAt reads it only once, when it builds the strip.
        /// </summary>
        internal bool Enabled = true;

        public event EventHandler Click;

        /// <summary>Raises Click; false when nobody subscribed.</summary>
        internal bool RaiseClick()
        {
            var handler = Click;
            if (handler == null) return false;
            handler(this, EventArgs.Empty);
            return true;
        }
    }

    public class DXMenuItemCollection : Collection<DXMenuItem> { }

    /// <summary>A menu shown as a ContextMenuStrip.</summary>
    public class DXPopupMenu
    {
        public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();

        internal virtual void ItemClicked(DXMenuItem item) => item.RaiseClick();

        internal void ShowAt(Control owner, Point location)
        {
            var strip = new ContextMenuStrip();
            foreach (var item in Items)
            {
                if (item.BeginGroup && strip.Items.Count > 0)
                    strip.Items.Add(new ToolStripSeparator());
                var dxItem = item;
                var menuItem = new ToolStripMenuItem(item.Caption, item.Image) { Enabled = item.Enabled };
                menuItem.Click += (s, e) => ItemClicked(dxItem);
                strip.Items.Add(menuItem);
            }
            strip.Closed += (s, e) => { if (owner.IsHandleCreated) owner.BeginInvoke((Action)strip.Dispose); };
            strip.Show(owner, location);
        }
    }
}
