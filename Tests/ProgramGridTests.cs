/*
 * These tests drive the loaded schema grid as a user would. A drag over cells opens the bulk
 * editor, and its dialogs are answered through Dialogs handlers. A right click opens the cell
 * menu, and an item is picked by caption. PropertyGridBuilder is tested on its own vertical grid.
 * Each step checks the schema names or values the model holds afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraVerticalGrid;
using TallaNix.Data;
using TallaNix.UI.Services;
using Xunit;

namespace TallaNix.Tests
{
    /// <summary>Bulk edit (GridMenuForm), the cell context menu, PropertyGridBuilder.</summary>
    public class ProgramGridTests : ProgramTest
    {
        /// <summary>
        /// Writes a configuration with count schemas named with the numbers 1..count and loads it
        /// through the infrastructure. Returns the schema view's grid control, which DragCells and
        /// CellMenu act on.
        /// </summary>
        Control LoadSchemas(int count)
        {
            Infr.LoadFromFile(Save(Build(m =>
            {
                for (var i = 1; i <= count; i++) AddSchema(m, "Схема " + i);
            })));
            Pump(50);
            return Infr.SchemaGridController.View.gridControl;
        }

        /// <summary>
        /// A schema with no name shows as "-", so a cleared cell can be seen in the joined list.
        /// </summary>
        string Names() => string.Join(",", Infr.ServerModel.SchemaCollection.Select(s => s.DisplayName ?? "-"));

        [Fact]
        public void SelectingCellsOfOneColumnOpensTheBulkEditor()
        {
            var grid = LoadSchemas(4);

            // +1 numbering from the sample, written from the topmost selected row down (dragged upwards here).
            string sample = null;
            using (var d = new Dialogs(f =>
            {
                sample = f.Controls.Find("firstTextEdit", true).Single().Controls[0].Text;
                Dialogs.Fill(f, "firstTextEdit", "Узел7а");
                Dialogs.Click(f, "toListButton");
            }))
            {
                // The drag runs upward from row 3 to row 1. Rows 1..3 are selected, and the sample
                // still comes from row 1, the topmost.
                DragCells(grid, "DisplayName", 3, 1);
                Assert.Equal(1, d.DialogCount);
                Assert.Empty(d.Errors);
            }
            Assert.Equal("Схема 2", sample);
            // The sample's number 7 is kept with its suffix and counts up by one per row: row 1
            // gets 7, row 2 gets 8, row 3 gets 9. Row 0 lies outside the selection and keeps its
            // name.
            Assert.Equal("Схема 1,Узел7а,Узел8а,Узел9а", Names());

            // All cells to the sample value, converted to the column's type.
            using (new Dialogs(f => { Dialogs.Fill(f, "firstTextEdit", "250"); Dialogs.Click(f, "toValueButton"); }))
                DragCells(grid, "DelayInMsForObservable", 0, 2);
            // "250" typed as text reaches the integer property as 250 on rows 0..2; row 3 keeps
            // its default 0.
            Assert.Equal(new[] { 250, 250, 250, 0 }, Infr.ServerModel.SchemaCollection.Select(s => s.DelayInMsForObservable));

            // Clear.
            using (new Dialogs(f => Dialogs.Click(f, "toNullButton")))
                DragCells(grid, "DisplayName", 0, 1);
            Assert.Equal("-,-,Узел8а,Узел9а", Names());

            // A sample without a number cannot be counted on: the user is asked, nothing is written.
            using (var d = new Dialogs(f => { Dialogs.Fill(f, "firstTextEdit", "Узел"); Dialogs.Click(f, "toListButton"); }))
            {
                // The only message recorded is the question, and no dialog handler writes
                // anything, so the names are the same as before.
                DragCells(grid, "DisplayName", 2, 3);
                Assert.Equal(new[] { "Образцовое значение?" }, d.Messages);
            }
            Assert.Equal("-,-,Узел8а,Узел9а", Names());
        }

        [Fact]
        public void CellMenuCopiesNumbersAndClearsAColumn()
        {
            var grid = LoadSchemas(4);

            // One row: the value goes to every row below it.
            var menu = CellMenu(grid, "DisplayName", 1, "Продублировать значение до конца списка = Схема 2");
            // With one row selected the menu offers only the copy-down command and row commands.
            // The value of row 1 goes to rows 2 and 3.
            Assert.Equal(new[] { "Продублировать значение до конца списка = Схема 2", "Добавить строку", "Удалить строку" }, menu);
            Assert.Equal("Схема 1,Схема 2,Схема 2,Схема 2", Names());

            // Selected rows 1..3 (the bulk editor that the selection opens is cancelled).
            using (new Dialogs())
                DragCells(grid, "DisplayName", 1, 3);
            // An empty Dialogs cancels the bulk editor that the drag opens, so rows 1..3 stay
            // selected while the menu runs.
            menu = CellMenu(grid, "DisplayName", 1, "Текущая колонка, выделенные строки: Размножить с нарастанием +1");
            Assert.Equal(new[]
            {
                "Текущая колонка, выделенные строки: Размножить значение = Схема 2",
                "Текущая колонка, выделенные строки: Размножить с нарастанием +1",
                "Текущая колонка, выделенные строки: Очистить значения",
                "Удалить выделенные строки",
            }, menu);
            // Counting up from "Схема 2" over rows 1..3 gives 2, 3 and 4.
            Assert.Equal("Схема 1,Схема 2,Схема 3,Схема 4", Names());

            // The clicked cell's value goes to the selected rows.
            CellMenu(grid, "DisplayName", 3, "Текущая колонка, выделенные строки: Размножить значение = Схема 4");
            Assert.Equal("Схема 1,Схема 4,Схема 4,Схема 4", Names());
            CellMenu(grid, "DisplayName", 2, "Текущая колонка, выделенные строки: Очистить значения");
            Assert.Equal("Схема 1,-,-,-", Names());

            // A read-only column has no value commands; the selected rows can still be deleted.
            Assert.False(Infr.IsModified);
            // ObjectName accepts no value commands, so the menu holds only the deletion. It
            // removes rows 1..3 and is the step after which IsModified reads true.
            Assert.Equal(new[] { "Удалить выделенные строки" }, CellMenu(grid, "ObjectName", 2, "Удалить выделенные строки"));
            Assert.Equal("Схема 1", Names());
            Assert.True(Infr.IsModified);
        }

        /// <summary>
        /// A setter that throws for values below zero, so the grid's refusal of a failing edit can
        /// be tested.
        /// </summary>
        class Strict
        {
            int _value;
            public int Value { get => _value; set => _value = value >= 0 ? value : throw new ArgumentException("Не меньше нуля"); }
        }

        [Fact]
        public void PropertyGridRowsFollowTheSchemaAndWriteEditsBack()
        {
            // The rows are bound to these objects through property names, with unbound column
            // types for the non-string ones.
            var schema = new Schema { DisplayName = "Ввод", DelayInMsForObservable = 100 };
            var strict = new Strict { Value = 5 };
            using (var form = new Form { ClientSize = new System.Drawing.Size(400, 300) })
            {
                var grid = new VGridControl { Dock = DockStyle.Fill };
                form.Controls.Add(grid);
                form.Show();
                var builder = new PropertyGridBuilder();
                builder.Initialize(grid);
                var errors = new List<string>();
                grid.ValidatingEditor += (s, e) => { if (!e.Valid) errors.Add(e.ErrorText); };
                builder.AddCategoryRow("Схема");
                var name = builder.AddDynamicRow("Наименование", schema, "DisplayName");
                var delay = builder.AddDynamicRow("Задержка", schema, "DelayInMsForObservable", UnboundColumnType.Integer);
                var tag = builder.AddDynamicRow("К:КП:Об", schema, "TagIdPresentation");
                var disabled = builder.AddDynamicRow("Отключена", schema, "IsDisabled", UnboundColumnType.Boolean);
                var value = builder.AddDynamicRow("Значение", strict, "Value", UnboundColumnType.Integer);
                Pump(50);
                // Reads what each row shows, in the order the rows were added after the category
                // row.
                object[] Shown() => new[] { name, delay, tag, disabled, value }.Select(r => r.Properties.Value).ToArray();
                Assert.Equal(new object[] { "Ввод", 100, "", false, 5 }, Shown());

                // The schema's notifications (one property, or the whole object) refresh the rows.
                schema.IsDisabled = true;
                schema.TagIdPresentation = "1:2:3";
                // The tag row shows the "#TC:" form of the text it was given, and the empty tag
                // shows as "". Both changes appear without Refresh.
                Assert.Equal(new object[] { "Ввод", 100, "#TC:1:2:3", true, 5 }, Shown());
                schema.DisplayName = "Ввод 2";
                // Refresh re-reads every row, which picks up the new name.
                builder.Refresh();
                Assert.Equal("Ввод 2", name.Properties.Value);

                // An edit in the grid is written to the schema; a setter's exception refuses it with its message.
                void Edit(int line, string text)
                {
                    MouseClick(grid, null, line, MouseButtons.Left);
                    grid.ActiveEditor.Controls.OfType<TextBox>().Single().Text = text;
                    grid.CloseEditor();
                }
                Edit(2, "250");
                Assert.Equal((250, 250), (schema.DelayInMsForObservable, delay.Properties.Value));
                // The setter rejects -1. ValidatingEditor reports its message, and both the object
                // and the row keep 5.
                Edit(5, "-1");
                Assert.Equal(new[] { "Не меньше нуля" }, errors);
                Assert.Equal((5, 5), (strict.Value, value.Properties.Value));

                // Cleared rows no longer follow the schema; rows added afterwards are shown.
                builder.Clear();
                schema.IsDisabled = false;
                Assert.Equal(true, disabled.Properties.Value);
                Assert.Same(grid, builder.AddDynamicRow("Наименование", schema, "DisplayName").Grid);
            }
        }
    }
}
