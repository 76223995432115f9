/*
 * Bulk-edits a vertical block of selected cells in one grid column through a modal dialog: copy a
 * sample value into every cell, fill them with an incrementing sequence, or clear them. TryDialog
 * checks the selection, sorts the cells by row handle and passes them to ExecuteCore. ExecuteCore
 * records the grid, the cells and the column's value type, then shows the form. Each button
 * handler writes through the column helper's SetSourceValue and calls ResetView in a finally
 * block, so the view is refreshed even if a conversion throws.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using TallaNix.UI.Services;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using QUANOVAN.Soldario.Util.Xml;

namespace TallaNix.Forms {
	public partial class GridMenuForm : XtraForm {

		private GridView _gridView;
		private PropDescrGridColumnHelper _columnHelper;
		private GridCell[] _sortedCells;
		private Type _valueType;
		/// <summary>
		/// Static, so it is shared across dialog instances; toListButton_Click resets it to 1
		/// before use.
		/// </summary>
		private static decimal _step = decimal.One;

		/// <summary>
		/// Returns without showing anything unless the grid is in cell-select mode and at least two
		/// cells are selected. All of them must be in the same column, that column's Tag must be a
		/// PropDescrGridColumnHelper, and no row handle may be negative.
		/// </summary>
		public static void TryDialog( GridView gridView ) {
			if ( gridView.OptionsSelection.MultiSelectMode != GridMultiSelectMode.CellSelect )
				return;
			var selCells = gridView.GetSelectedCells();
			if ( selCells.Length < 2 )
				return;
			var col = selCells[ 0 ].Column;
			var columnHelper = col.Tag as PropDescrGridColumnHelper;
			if ( columnHelper == null )
				return;
			var rowHandle = selCells[ 0 ].RowHandle;
			if ( rowHandle < 0 ) return;
			for ( var i = 1 ; i < selCells.Length ; i++ ) {
				var it = selCells[ i ];
				var rh = it.RowHandle;
				if ( rh < 0 ) return;
				if ( it.Column != col ) return;
				if ( rh < rowHandle )
					rowHandle = rh;
			}
			// Sorting puts the topmost cell first, which ExecuteCore uses as the sample and
			// toListButton_Click uses as the sequence start.
			var sortedCells = selCells.OrderBy( it => it.RowHandle ).ToArray();

			using ( var dlg = new GridMenuForm() ) {
				dlg.ExecuteCore( gridView, sortedCells, columnHelper );
			}
		}

		private GridMenuForm() {
			InitializeComponent();
		}

		protected override void OnLoad( EventArgs e ) {
			base.OnLoad( e );
		}

		private void ExecuteCore( GridView gridView, GridCell[] sortedCells, PropDescrGridColumnHelper columnHelper ) {
			_gridView = gridView;
			_columnHelper = columnHelper;
			_sortedCells = sortedCells;

			GridCell cell = sortedCells[ 0 ];
			object row = _gridView.GetRow( cell.RowHandle );
			object value = _columnHelper.GetSourceValue( row );
			// The type comes from the current value, or from the property type when the value is
			// null. Nullable is unwrapped so that conversions target, for example, int rather than
			// int?.
			_valueType = null;
			if ( value != null ) {
				_valueType = value.GetType();
				_valueType = Nullable.GetUnderlyingType( _valueType ) ?? _valueType;
			}
			else {
				_valueType = columnHelper.PropertyDescriptor.PropertyType;
				_valueType = Nullable.GetUnderlyingType( _valueType ) ?? _valueType;
			}

			firstTextEdit.EditValue = value;

			stepSpinEdit.Properties.Mask.MaskType = MaskType.Numeric;
			stepSpinEdit.Properties.IsFloatValue = true;
			stepSpinEdit.EditValue = _step;

			this.firstTextEdit.Select();
			this.ShowDialog();
		}

		private void okButton_Click( object sender, EventArgs e ) {
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		private void cancelButton_Click( object sender, EventArgs e ) {
			this.Close();
		}

		private void toListButton_Click( object sender, EventArgs e ) {
			_step = 1m;
			var firstValue = this.firstTextEdit.EditValue;
			decimal startNum;
			string incrementPrefix;
			string incrementPostfix;
			// If the sample gives startNum 7, empty prefix and postfix, three cells receive the
			// sample, then "8" and "9", each converted to _valueType.
			if ( !Utils.TryGetIncrementFormat( firstValue, out startNum, out incrementPrefix, out incrementPostfix ) ) {
				DevExpress.XtraEditors.XtraMessageBox.Show( this, "Образцовое значение?" );
				return;
			}

			try {
				firstValue = XmlFns.ChangeType( firstValue, _valueType, firstValue );
				_columnHelper.SetSourceValue( this._gridView.GetRow( this._sortedCells[ 0 ].RowHandle ), firstValue );

				decimal continuePart = startNum;
				for ( var i = 1 ; i < _sortedCells.Length ; i++ ) {
					continuePart += _step;

					var cell = _sortedCells[ i ];
					var rowIt = _gridView.GetRow( cell.RowHandle );
					// InvariantCulture keeps the decimal separator a dot whatever the user's
					// locale.
					var valueIt = XmlFns.ChangeType(
						incrementPrefix + continuePart.ToString(CultureInfo.InvariantCulture) + incrementPostfix, _valueType, null );
					_columnHelper.SetSourceValue( rowIt, valueIt );
				}
			}
			finally {
				_columnHelper.Form.ResetView();
			}
			// Setting DialogResult closes the modal form.
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		/// <summary>
		/// Writes the same converted sample into every selected cell, including the first.
		/// </summary>
		private void toValueButton_Click( object sender, EventArgs e ) {
			var firstValue = this.firstTextEdit.EditValue;
			if ( _valueType != null ) {
				firstValue = XmlFns.ChangeType( firstValue, _valueType, firstValue );
			}

			try {
				foreach ( var cell in _sortedCells ) {
					var rowIt = _gridView.GetRow( cell.RowHandle );
					_columnHelper.SetSourceValue( rowIt, firstValue );
				}
			}
			finally {
				_columnHelper.Form.ResetView();
			}
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		private void toNullButton_Click( object sender, EventArgs e ) {
			try {
				foreach ( var cell in _sortedCells ) {
					var rowIt = _gridView.GetRow( cell.RowHandle );
					_columnHelper.SetSourceValue( rowIt, null );
				}
			}
			finally {
				_columnHelper.Form.ResetView();
			}
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

	}
}
