/*
 * Checks BindingListEx sorting and moving, and PropComparer, on Row objects whose Rank may be null
 * and whose Tag is any object. List builds one row per character of the names string and pairs it
 * with the rank at the same index.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QUANOVAN.Soldario.Util.ComponentModel;
using Xunit;

namespace TallaNix.Tests;

public class UtilComponentModelTests
{
    public class Row
    {
        public string Name { get; set; }
        public int? Rank { get; set; }
        public object Tag { get; set; }
    }

    static PropertyDescriptor Prop(string name) => TypeDescriptor.GetProperties(typeof(Row))[name];

    static BindingListEx<Row> List(string names, params int?[] ranks)
    {
        var list = new BindingListEx<Row>();
        for (var i = 0; i < names.Length; i++) list.Add(new Row { Name = names.Substring(i, 1), Rank = ranks[i] });
        return list;
    }

    static string Names(IEnumerable<Row> rows) => string.Concat(rows.Select(r => r.Name));

    [Fact]
    public void ApplySortPutsNullsFirstAscendingLastDescendingKeepsOrderAfterRemoveSortAndRaisesReset()
    {
        var list = List("cnab", 3, null, 1, 2);
        IBindingList bl = list;
        var events = new List<ListChangedType>();
        list.ListChanged += (s, e) => events.Add(e.ListChangedType);

        // The ranks are c=3, n=null, a=1, b=2: ascending puts the null first and gives nabc, and
        // the list raises Reset.
        bl.ApplySort(Prop("Rank"), ListSortDirection.Ascending);
        Assert.Equal("nabc", Names(list));
        Assert.True(bl.IsSorted);
        Assert.Equal(ListChangedType.Reset, events.Last());

        bl.ApplySort(Prop("Rank"), ListSortDirection.Descending);
        // Descending gives cban, with the null last.
        Assert.Equal("cban", Names(list));
        Assert.Equal(ListSortDirection.Descending, bl.SortDirection);

        bl.RemoveSort();
        Assert.False(bl.IsSorted);
        // Removing the sort leaves the items in their sorted order.
        Assert.Equal("cban", Names(list));

        var byTag = new PropComparer<Row>(Prop("Tag"), ListSortDirection.Ascending);
        // Tag values that are not comparable compare as equal, and so do two nulls.
        Assert.Equal(0, byTag.Compare(new Row { Tag = new object() }, new Row { Tag = new object() }));
        Assert.Equal(0, byTag.Compare(new Row(), new Row()));
    }

    [Fact]
    public void MoveUpAndDownSwapNeighboursRaiseItemMovedAndIgnoreEdgesAndStrangers()
    {
        var list = List("abc", 1, 2, 3);
        var moves = new List<string>();
        list.ListChanged += (s, e) =>
        {
            if (e.ListChangedType == ListChangedType.ItemMoved) moves.Add(e.OldIndex + ">" + e.NewIndex);
        };
        Row a = list[0], c = list[2];
        // c moves from index 2 to 1 (event 2>1), then a moves from 0 to 1 (event 0>1), giving cab.
        list.MoveUp(c);
        Assert.Equal("acb", Names(list));
        list.MoveDown(a);
        Assert.Equal("cab", Names(list));
        // Moving the first item up, the last item down, or rows that are not in the list changes
        // nothing and raises no event.
        list.MoveUp(c);
        list.MoveDown(list[2]);
        list.MoveUp(new Row());
        list.MoveDown(new Row());
        Assert.Equal("cab", Names(list));
        Assert.Equal(new[] { "2>1", "0>1" }, moves);
    }
}
