/*
 * Helpers for WinForms and DevExpress controls that share no state: they bind key/value lists into
 * a LookUpEdit, fill a menu strip with a fixed two-level item set, and convert raw values to the
 * type an unbound grid column expects.
 */
namespace TallaNix
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using DevExpress.Data;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Controls;
	using QUANOVAN.Soldario.Util.Xml;


	public static class UiUtils
	{
		// LookupEdit (DevExpress).DataSource ожидает заполнения полей Key: string и Value: string.
		public static void PopulateControl<TKey>(LookUpEdit control, IList<KeyValuePair<TKey, string>> items, bool showKey) where TKey : struct
		{
			control.Properties.DataSource = items;
			// KeyValuePair ожидает по порядку объявления: TKey Key; TValue Value.
			control.Properties.ValueMember = "Key";
			control.Properties.DisplayMember = "Value";
			control.Properties.ShowHeader = false;
			control.Properties.PopupFormMinSize = new Size(50, 50);
			control.Properties.PopupWidth = control.Width;
			// Gives one drop-down row per item so the whole list shows without scrolling. The
			// popup width is copied from the control at call time and does not follow later
			// resizing.
			control.Properties.DropDownRows = items.Count;

			var columns = control.Properties.Columns;
			// Clearing first keeps repeated calls from stacking columns; with showKey the Key
			// column comes before Value.
			columns.Clear();
			if (showKey) columns.Add(new LookUpColumnInfo("Key"));
			columns.Add(new LookUpColumnInfo("Value"));
		}

		/// <summary>
		/// Appends two groups of two items each, then two top-level items, with no click handlers.
		/// rootItems is not cleared, so a second call adds duplicates.
		/// </summary>
		public static void PopulateMenu(ToolStripItemCollection rootItems)
		{
			var group11 = new ToolStripMenuItem
			{
				Text = "Группа 1",
			};
			var node11 = new ToolStripMenuItem
			{
				Text = "Узел 1",
			};
			group11.DropDownItems.Add(node11);
			var node12 = new ToolStripMenuItem
			{
				Text = "Узел 2",
			};
			group11.DropDownItems.Add(node12);
			rootItems.Add(group11);

			var group21 = new ToolStripMenuItem
			{
				Text = "Группа 2",
			};
			var node21 = new ToolStripMenuItem
			{
				Text = "Узел 1",
			};
			group21.DropDownItems.Add(node21);
			var node22 = new ToolStripMenuItem
			{
				Text = "Узел 2",
			};
			group21.DropDownItems.Add(node22);
			rootItems.Add(group21);

			var node31 = new ToolStripMenuItem
			{
				Text = "Узел 21",
			};
			rootItems.Add(node31);
			var node32 = new ToolStripMenuItem
			{
				Text = "Узел 22",
			};
			rootItems.Add(node32);
		}

		/// <summary>
		/// Null stays null for every column type; unlisted types pass the value through unchanged.
		/// </summary>
		public static object PrepareCellValue(UnboundColumnType columnType, object value)
		{
			if (value == null) return null;
			// Strings use ToString directly, while the integer, decimal, date and boolean cases go
			// through XmlFns.ChangeType with the matching CLR type.
			switch (columnType)
			{
				case UnboundColumnType.String:
					return value.ToString();
				case UnboundColumnType.Integer:
					return XmlFns.ChangeType(value, typeof(int), null);
				case UnboundColumnType.Decimal:
					return XmlFns.ChangeType(value, typeof(decimal), null);
				case UnboundColumnType.DateTime:
					return XmlFns.ChangeType(value, typeof(DateTime), null);
				case UnboundColumnType.Boolean:
					return XmlFns.ChangeType(value, typeof(bool), null);
				default:
					return value;
			}
		}
	}
}
