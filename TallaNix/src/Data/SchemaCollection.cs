using System.Collections.Generic;
using System.ComponentModel;

namespace TallaNix.Data
{
	/// <summary>
	/// Contains available for user schemas
	/// </summary>
	public class SchemaCollection : BindingList<Schema>
	{
		// ----------------------------------------------------------------------

		private bool _isSorted;
		private PropertyDescriptor _sortPropertyDescriptor;
		private ListSortDirection _sortDirection;

		// ----------------------------------------------------------------------
		
		public SchemaCollection()
		{
			AllowNew = false;
		}
	
		// ----------------------------------------------------------------------
		
		protected override bool SupportsSortingCore
		{
			get
			{
				return true;
			}
		}
	
		/// <summary>
		/// The list is reversed before sorting so that rows with equal keys come out in a
		/// predictable order, since List.Sort is not stable.
		/// </summary>
		protected override void ApplySortCore(PropertyDescriptor pProp, ListSortDirection pDirection)
		{
			var items = new List<Schema>(Items);

			// В сокрытомом способе MS не удосужилась сделать сортировку стабильной.
			// Поэтому делаем сначала обратную сортировку, то есть имеем в конечном 
			// результате строки одинаковые по ключу упорядоченными по убыванию индексов
			// 0, 1, 2, 3, ...
			//
			items.Reverse();

			// Сейчас применяем сокрытый универсальный компаратор.
			// Однако упорядоченной останется только правильно выбраная колонка, а остальные
			// сохранение строк в порядке индексов добавления строк не гарантировано.
			// Но, это терпимо потому, что с точки зрения пользователя остальные колонки -
			// просто дополнительная информация
			//
			items.Sort(Schema.GetComparer(pProp, pDirection));

			// SetItem is used for each item instead of replacing the list, so the same instance
			// stays bound to the grid.
			for (var i = 0; i < Count; i++)
			{
				SetItem(i, items[i]);
			}

			_isSorted = true;
			_sortPropertyDescriptor = pProp;
			_sortDirection = pDirection;

			// Генерить обязательно, чтобы перерисовали таблицу
			OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, pProp));
		}
	
		protected override bool IsSortedCore
		{
			get
			{
				return _isSorted;
			}
		}
	
		/// <summary>
		/// Clearing the sort does not restore the earlier order; the rows keep their current sorted
		/// positions.
		/// </summary>
		protected override void RemoveSortCore()
		{
			_isSorted = false;
		}
	
		protected override ListSortDirection SortDirectionCore
		{
			get
			{
				return _sortDirection;
			}
		}
	
		protected override PropertyDescriptor SortPropertyCore
		{
			get
			{
				return _sortPropertyDescriptor;
			}
		}
	}
}
