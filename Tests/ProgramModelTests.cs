/*
 * Tests the configuration model through the running application. A sample model is built, saved to
 * a file, loaded back and dumped property by property for comparison. User adds and removes are
 * checked to set the modified flag and the asterisk in the main window title, while calls passing
 * false leave both clear. Selecting a schema or script is checked to refill the dependent grids. A
 * second class checks which tag kinds schemas, conditions and directives accept, and DPI scaling,
 * each test using a fresh AppInfrastructure that is disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using QUANOVAN.Soldario.TmsClient.HiLevel;
using QUANOVAN.Soldario.Util;
using TallaNix.Data;
using Xunit;

namespace TallaNix.Tests
{
    /// <summary>The configuration file (open, save as, round trip), the modified state, and the grids' refill cascade.</summary>
    public class ProgramModelTests : ProgramTest
    {
        /// <summary>
        /// The first two parts are fixed at 1 and 2, so only kind and point vary. For example,
        /// Tag(TagType.TS, 3) is presented as "#TC:1:2:3".
        /// </summary>
        static FullTagId Tag(TagType kind, int point) => new FullTagId(kind, 1, 2, point);

        /// <summary>Every persisted value of the model, item by item (names looked up from the server are left out).</summary>
        static string Dump(ServerModel model)
        {
            // Joins Name=value over every TypeDescriptor property except ObjectName, IsModified
            // and any IBindingList-typed property; child collections are dumped as their own lines
            // below. A FullTagId prints through ToStringCore(true), or as "" when empty, and a
            // null value prints "<null>".
            string Props(object o) => string.Join(" ", TypeDescriptor.GetProperties(o).Cast<PropertyDescriptor>()
                .Where(p => p.Name != "ObjectName" && p.Name != "IsModified" && !typeof(IBindingList).IsAssignableFrom(p.PropertyType))
                .Select(p => p.Name + "=" + (p.GetValue(o) is FullTagId t ? (t.IsEmpty() ? "" : t.ToStringCore(true)) : p.GetValue(o) ?? "<null>")));
            // Each schema gives one line, its conditions one space deeper, and each script one
            // space deeper with its conditions and directives two spaces deeper. Collection order
            // is kept, so any reordering on load makes two dumps differ.
            return string.Join("\n", model.SchemaCollection.SelectMany(s => new[] { "schema " + Props(s) }
                .Concat(s.ConditionCollection.Select(c => " condition " + Props(c)))
                .Concat(s.ScriptCollection.SelectMany(sc => new[] { " script " + Props(sc) }
                    .Concat(sc.ConditionCollection.Select(c => "  condition " + Props(c)))
                    .Concat(sc.DirectiveCollection.Select(d => "  directive " + Props(d)))))));
        }

        /// <summary>
        /// Sets every scalar of the first schema to a non-default value, uses fractional and
        /// negative condition values, three directive types and a script with no items, plus a
        /// second minimal schema. A round trip that dropped or defaulted any of these would change
        /// the dump.
        /// </summary>
        static ServerModel Sample() => Build(m =>
        {
            var schema = new Schema
            {
                DisplayName = "Ввод 1", ObservableValue = 1, TagId = Tag(TagType.TS, 3), DelayInMsForObservable = 1500,
                DelayInMsForConditions = 250, LogImportanceForSuccess = LogImportance.Warn1, LogImportanceForError = LogImportance.Emergency, IsDisabled = true,
            };
            schema.AddConditionCore(new Condition { OperationType = ConditionOperationType.TtMore, UsageType = ConditionUsageType.SuperCheck, Value = 12.25, TagId = Tag(TagType.TIT, 4), IsDisabled = true }, false);
            schema.AddConditionCore(new Condition { OperationType = ConditionOperationType.TsEq1, UsageType = ConditionUsageType.CheckOnExecute, TagId = Tag(TagType.TS, 5) }, false);
            var script = new Script { DisplayName = "Отключение" };
            script.AddConditionCore(new Condition { OperationType = ConditionOperationType.TtLess, Value = -0.1, TagId = Tag(TagType.TIT, 4) }, false);
            script.AddDirectiveCore(new Directive { DirectiveType = DirectiveType.SwitchOff, TagId = Tag(TagType.TS, 3), DelayInMs = 300 }, false);
            script.AddDirectiveCore(new Directive { DirectiveType = DirectiveType.TtAddFloat, TextValue = "0.5", TagId = Tag(TagType.TIT, 4) }, false);
            // The angle brackets, ampersand and quotes must survive saving and loading unchanged,
            // because the dump comparison is exact.
            script.AddDirectiveCore(new Directive { DirectiveType = DirectiveType.EventLog, TextValue = "Журнал: <ввод> & \"1\"" }, false);
            schema.AddScriptCore(script, false);
            schema.AddScriptCore(new Script { DisplayName = "Пустой" }, false);
            m.SchemaCollection.Add(schema);
            m.SchemaCollection.Add(new Schema { DisplayName = "Ввод 2", LogImportanceForError = LogImportance.Warn2 });
        });

        [Fact]
        public void SavedConfigurationLoadsBackWholeAndShowsTagNamesWhenConnected()
        {
            var model = Sample();
            var path = Save(model);

            // Nothing is connected yet, so the load cannot look up tag names and ObjectName stays
            // null.
            Infr.LoadFromFile(path);
            Assert.Equal(Dump(model), Dump(Infr.ServerModel));
            Assert.Null(Infr.ServerModel.SchemaCollection[0].ObjectName);
            // A load alone never marks the configuration modified.
            Assert.False(Infr.IsModified);

            // Saving the loaded model writes the same file.
            var again = Path.Combine(TempDir(), "again.xml");
            Infr.SaveModelAs(again);
            // Identical text means saving depends only on the model and not on how it was
            // obtained.
            Assert.Equal(File.ReadAllText(path), File.ReadAllText(again));

            // Connected (the configuration is not yet on the server), a loaded file shows the server's names.
            ServerRoot();
            // The server holds no configuration yet, so this connects and leaves an empty model;
            // the file load below keeps that connection.
            LoadFromServer("localhost", "TMS");
            Infr.LoadFromFile(path);
            var schema = Infr.ServerModel.SchemaCollection[0];
            var script = schema.ScriptCollection[0];
            // Names follow the tag: schema and first directive share TS:1:2:3 and get the same
            // name, and the three items on TIT:1:2:4 share another. The event log directive has no
            // tag, so it has no name.
            Assert.Equal(new[] { "Выключатель Q1", "Напряжение", "Разъединитель", "Напряжение", "Выключатель Q1", "Напряжение", null },
                new[] { schema.ObjectName, schema.ConditionCollection[0].ObjectName, schema.ConditionCollection[1].ObjectName,
                    script.ConditionCollection[0].ObjectName, script.DirectiveCollection[0].ObjectName,
                    script.DirectiveCollection[1].ObjectName, script.DirectiveCollection[2].ObjectName });
            // The grid cell shows the looked-up name, so the schema grid is bound to the freshly
            // loaded model.
            Assert.Equal("Выключатель Q1", Surface(Infr.SchemaGridController.View.gridControl).Rows[0].Cells["ObjectName"].Value);

            // A missing file is refused before anything changes.
            var loaded = Infr.ServerModel;
            var missing = Path.Combine(TempDir(), "missing.xml");
            // The message embeds the full path. The previous model instance and the connection
            // must both be left in place.
            var ex = Assert.Throws<GeneralException>(() => Infr.LoadFromFile(missing));
            Assert.Equal("Файл [" + missing + "] не найден.", ex.Message);
            Assert.Same(loaded, Infr.ServerModel);
            Assert.NotNull(Infr.ActualConnection);
        }

        [Fact]
        public void UserAddsAndRemovesMarkTheConfigurationModifiedButLoadingDoesNot()
        {
            // The saved file holds one schema with one item of every kind, as the expected counts
            // below show: each add makes two rows and each removal leaves none.
            var path = Save(Build(m => AddSchema(m, "A", 1, 1)));
            // These re-read the model on every call because each load replaces ServerModel, so a
            // captured reference would point to the discarded model.
            Schema Schema() => Infr.ServerModel.SchemaCollection[0];
            Script Script() => Schema().ScriptCollection[0];
            var schemas = Infr.SchemaGridController.View.bandedGridView1;
            // Each tuple holds a label for the failure message, the user action, the grid whose
            // row count is checked (null to skip) and the expected count. Removals through direct
            // model calls pass true as the user would.
            var actions = new List<(string, Action, DevExpress.XtraGrid.Views.Grid.GridView, int)>
            {
                ("add schema", () => ClickTool(Infr.SchemaGridController.View, "Добавить"), schemas, 2),
                ("add schema condition", () => ClickTool(Infr.SchemaConditionGridController.View, "Добавить"), Infr.SchemaConditionGridController.View.gridView1, 2),
                ("add script", () => ClickTool(Infr.ScriptGridController.View, "Добавить"), Infr.ScriptGridController.View.gridView1, 2),
                ("add script condition", () => ClickTool(Infr.ScriptConditionGridController.View, "Добавить"), Infr.ScriptConditionGridController.View.gridView1, 2),
                ("add directive", () => ClickTool(Infr.ScriptDirectiveGridController.View, "Добавить"), Infr.ScriptDirectiveGridController.View.gridView1, 2),
                ("remove schema (menu)", () => CellMenu(Infr.SchemaGridController.View.gridControl, "DisplayName", 0, "Удалить строку"), schemas, 0),
                ("remove schema condition", () => Schema().RemoveCondition(Schema().ConditionCollection[0], true), null, 0),
                ("remove script", () => Schema().RemoveScript(Script(), true), null, 0),
                ("remove script condition", () => Script().RemoveCondition(Script().ConditionCollection[0], true), null, 0),
                ("remove directive", () => Script().RemoveDirective(Script().DirectiveCollection[0], true), null, 0),
            };
            foreach (var (name, act, grid, rows) in actions)
            {
                // Reloading before every action makes each case start unmodified, so one action's
                // flag cannot leak into the next.
                Infr.LoadFromFile(path);
                Assert.False(Infr.IsModified);
                Assert.Equal("Редактор секций", Main.Text);
                act();
                Assert.True(Infr.IsModified, name);
                // The modified state is shown to the user only as the " *" suffix of the window
                // title.
                Assert.Equal("Редактор секций *", Main.Text);
                if (grid != null) Assert.Equal(rows, grid.DataRowCount);
            }

            // Loading code passes isUserAction false: nothing is marked.
            Infr.LoadFromFile(path);
            // The directive and condition are removed before their script, and Script() is read
            // before RemoveScript, since the accessor needs the script still present.
            Script().RemoveDirective(Script().DirectiveCollection[0], false);
            Script().RemoveCondition(Script().ConditionCollection[0], false);
            Schema().RemoveScript(Script(), false);
            Schema().RemoveCondition(Schema().ConditionCollection[0], false);
            Infr.ServerModel.RemoveSchema(Schema(), false);
            Assert.False(Infr.IsModified);
            Assert.Equal("Редактор секций", Main.Text);
        }

        [Fact]
        public void SelectingASchemaOrScriptRefillsTheDependentGrids()
        {
            // Builds schemas A, B and C. The expected strings below show their content: A has one
            // condition and two scripts; B has two conditions and two scripts whose second holds
            // three directives; C has one condition and no scripts.
            Infr.LoadFromFile(Save(Build(m => { AddSchema(m, "A", 1, 2, 1); AddSchema(m, "B", 2, 0, 3); AddSchema(m, "C", 1); })));
            var schemas = Infr.SchemaGridController;
            var scripts = Infr.ScriptGridController;
            // Lists the visible rows of the four dependent grids: schema conditions by Value,
            // scripts by DisplayName, script conditions by Value and directives by TextValue. An
            // empty grid shows as an empty segment between the " | " separators.
            string Shown() => string.Join(" | ", new[]
            {
                Rows(Infr.SchemaConditionGridController.View.gridView1).Cast<Condition>().Select(c => c.Value.ToString()),
                Rows(scripts.View.gridView1).Cast<Script>().Select(s => s.DisplayName),
                Rows(Infr.ScriptConditionGridController.View.gridView1).Cast<Condition>().Select(c => c.Value.ToString()),
                Rows(Infr.ScriptDirectiveGridController.View.gridView1).Cast<Directive>().Select(d => d.TextValue),
            }.Select(r => string.Join(",", r)));

            // Loading refills all grids at once (ApplyMainLayout): the first schema and its first script.
            Assert.Equal("A", schemas.CurrItem.DisplayName);
            // After a load, the first schema and its first script are current in every grid at
            // once.
            Assert.Equal("0 | A/0,A/1 | 100 | A00,A01", Shown());

            schemas.CurrItem = Infr.ServerModel.SchemaCollection[1];
            // A selection change refills the grids later rather than inside the setter, so the
            // test pumps messages until the text matches. B's first script becomes current; it has
            // one condition and no directives.
            PumpUntil("0,1 | B/0,B/1 | 100 | ", Shown);
            Assert.Same(Infr.ServerModel.SchemaCollection[1].ScriptCollection[0], scripts.CurrItem);

            scripts.CurrItem = Infr.ServerModel.SchemaCollection[1].ScriptCollection[1];
            PumpUntil("0,1 | B/0,B/1 | 101 | B10,B11,B12", Shown);

            // A schema without scripts leaves the script grids empty and their add buttons off;
            // the script grid's refill empties the grids that follow it at once.
            schemas.CurrItem = Infr.ServerModel.SchemaCollection[2];
            // WriteUi refills the script grid immediately and empties the script condition and
            // directive grids with it. The schema condition grid keeps B's two rows until the pump
            // shows C's single condition.
            scripts.WriteUi();
            Assert.Equal("0,1 |  |  | ", Shown());
            PumpUntil("0 |  |  | ", Shown);
            // A current schema allows adding scripts, but with no current script both script-level
            // add buttons are off.
            Assert.True(scripts.View.addBarLargeButtonItem.Enabled);
            Assert.False(Infr.ScriptConditionGridController.View.addBarLargeButtonItem.Enabled);
            Assert.False(Infr.ScriptDirectiveGridController.View.addBarLargeButtonItem.Enabled);
        }
    }

    /// <summary>Which tag kinds a schema, condition and directive take, and what a type change coerces; sizes scaled to the screen.</summary>
    [Collection("Program")]
    public class ProgramTagRuleTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own infrastructure,
        /// released by Dispose.
        /// </summary>
        readonly AppInfrastructure _infr = new AppInfrastructure();
        public void Dispose() => _infr.Dispose();

        static FullTagId Tag(TagType kind, int point) => new FullTagId(kind, 1, 2, point);

        [Fact]
        public void SizesScaleWithTheScreenDpiAndStayAsTheyAreWhileItIsUnset()
        {
            // While DpiX is unset, sizes pass through unchanged. At 96 the expected result fixes
            // the ratio at 0.8 (100 gives 80).
            Assert.Equal(100, _infr.ToScaledSize(100));
            _infr.DpiX = 96;
            Assert.Equal(80, _infr.ToScaledSize(100));
        }

        [Fact]
        public void SchemaTakesOnlyStatusTags()
        {
            // Each assignment of TIT, TII or Any is ignored, so the tag stays at point 3.
            var s = new Schema { TagId = Tag(TagType.TS, 3) };
            foreach (var kind in new[] { TagType.TIT, TagType.TII, TagType.Any })
                s.TagId = Tag(kind, 4);
            Assert.Equal("#TC:1:2:3", s.TagIdPresentation);
            // An Undefined kind is not rejected but coerced to a status tag; the text at 194 is
            // coerced the same way. Unparsable text at 196 clears the tag.
            s.TagId = Tag(TagType.Undefined, 6);
            Assert.Equal("#TC:1:2:6", s.TagIdPresentation);
            s.TagIdPresentation = "#TT1:2:9";
            Assert.Equal("#TC:1:2:9", s.TagIdPresentation);
            s.TagIdPresentation = "нет";
            Assert.Equal("", s.TagIdPresentation);
        }

        [Fact]
        public void ConditionTagMustFitItsOperationAndATypeChangeClearsOneThatNoLongerFits()
        {
            var c = new Condition { OperationType = ConditionOperationType.TsEq0 };
            // TsEq0 takes only status tags, so TIT and Any are rejected and the tag stays at its
            // empty initial value.
            c.TagId = Tag(TagType.TIT, 4);
            c.TagId = Tag(TagType.Any, 4);
            Assert.True(c.TagId.IsEmpty());
            c.TagId = Tag(TagType.TS, 3);
            c.OperationType = ConditionOperationType.TsEq1;
            Assert.Equal("#TC:1:2:3", c.TagIdPresentation);

            // Switching to a TT operation clears the status tag, which no longer fits, and then
            // refuses status tags. An Undefined tag is accepted and shown as TT. Text without a
            // prefix is read as a TT tag.
            c.OperationType = ConditionOperationType.TtMore;
            Assert.True(c.TagId.IsEmpty());
            c.TagId = Tag(TagType.TS, 3);
            Assert.True(c.TagId.IsEmpty());
            c.TagId = Tag(TagType.Undefined, 4);
            c.OperationType = ConditionOperationType.TtLess;
            Assert.Equal("#TT:1:2:4", c.TagIdPresentation);
            c.TagIdPresentation = "1:2:5";
            Assert.Equal("#TT:1:2:5", c.TagIdPresentation);
        }

        [Fact]
        public void DirectiveTypeChangeCoercesTagAndValue()
        {
            var d = new Directive { DirectiveType = DirectiveType.SwitchOn };
            var changed = new List<string>();
            d.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // SwitchOn takes only status tags and no text, so the TIT tag is rejected and any
            // TextValue becomes null.
            d.TagId = Tag(TagType.TIT, 4);
            Assert.True(d.TagId.IsEmpty());
            d.TagId = Tag(TagType.TS, 3);
            d.TextValue = "5";
            Assert.Null(d.TextValue);

            changed.Clear();
            d.DirectiveType = DirectiveType.TtEq;
            // A type change raises PropertyChanged with "" (all properties) first, then
            // DirectiveType, then TextValue. It clears the status tag and sets the value to "0".
            Assert.Equal(new[] { "", "DirectiveType", "TextValue" }, changed);
            Assert.True(d.TagId.IsEmpty());
            Assert.Equal("0", d.TextValue);
            d.TextValue = "12.5";
            Assert.Equal("12.5", d.TextValue);
            // Text that is not a number falls back to "0". For TtAddInt at 247, a fractional
            // number such as 7.5 also falls back to "0".
            d.TextValue = "abc";
            Assert.Equal("0", d.TextValue);
            d.TagIdPresentation = "1:2:4";
            Assert.Equal("#TT:1:2:4", d.TagIdPresentation);

            d.DirectiveType = DirectiveType.TtAddInt;
            d.TextValue = "7.5";
            Assert.Equal("0", d.TextValue);
            d.TextValue = "12";
            Assert.Equal("#TT:1:2:4|12", d.TagIdPresentation + "|" + d.TextValue);

            // EventLog takes no tag and free text; switching on to TsEq1 clears the text to null.
            d.DirectiveType = DirectiveType.EventLog;
            d.TextValue = "Сообщение";
            Assert.Equal("|Сообщение", d.TagIdPresentation + "|" + d.TextValue);
            d.DirectiveType = DirectiveType.TsEq1;
            Assert.Null(d.TextValue);
        }
    }
}
