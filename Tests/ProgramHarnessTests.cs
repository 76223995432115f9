using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TallaNix.Data;
using TallaNix.Forms;
using Xunit;

namespace TallaNix.Tests
{
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection { }

    /// <summary>
    /// The program as Program.Main joins it: AppInfrastructure + Initialize, then MainForm shown so
    /// that OnLoad wires the five controllers. Each test owns its form on the test thread and pumps
    /// it with DoEvents. The application-data folder is put back as it was on Dispose.
    /// </summary>
    [Collection("Program")]
    public abstract class ProgramTest : IDisposable
    {
        static readonly string DataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "InterfaceQUANOVAN");
        readonly Dictionary<string, byte[]> _saved;
        readonly bool _existed = Directory.Exists(DataDir);
        readonly List<string> _tempDirs = new List<string>();
        readonly Dialogs _guard;
        protected AppInfrastructure Infr;
        protected MainForm Main;

        protected ProgramTest()
        {
            // Every test starts as a first run: the folder's files are kept here and put back on Dispose.
            _saved = _existed ? Directory.GetFiles(DataDir, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.ReadAllBytes) : null;
            if (_existed) foreach (var f in _saved.Keys) File.Delete(f);
            _guard = new Dialogs();
            Start();
        }

        /// <summary>Starts the program (again, after Stop): settings are read, the grids wired.</summary>
        protected void Start()
        {
            Infr = new AppInfrastructure();
            Infr.Initialize();
            Main = new MainForm();
            Main.Show();
            Pump();
        }

        /// <summary>Closes the main window as the user does (settings are written) and disposes the infrastructure.</summary>
        protected void Stop()
        {
            if (Main == null) return;
            Main.Close();
            Main.Dispose();
            Main = null;
            Infr.Dispose();
            Pump(50);
        }

        public virtual void Dispose()
        {
            try
            {
                Stop();
                Assert.True(_guard.DialogCount + _guard.Messages.Count == 0, "unexpected dialog or message: " + string.Join("; ", _guard.Messages));
            }
            finally
            {
                _guard.Dispose();
                AppInfrastructure.InModelLoading = false;
                foreach (var dir in _tempDirs) try { Directory.Delete(dir, true); } catch (IOException) { }
                if (!_existed) { if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true); }
                else
                {
                    foreach (var f in Directory.GetFiles(DataDir, "*", SearchOption.AllDirectories))
                        if (!_saved.ContainsKey(f)) File.Delete(f);
                    foreach (var kv in _saved) File.WriteAllBytes(kv.Key, kv.Value);
                }
            }
        }

        protected string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "tallanix_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            _tempDirs.Add(dir);
            return dir;
        }

        /// <summary>Pumps messages for at least ms, then until nothing is pending (lagged notifications run after 200 ms).</summary>
        protected static void Pump(int ms = 400)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(5); }
            Application.DoEvents();
        }

        /// <summary>Pumps until actual() gives expected (at most 5 s), then asserts it.</summary>
        protected static void PumpUntil<T>(T expected, Func<T> actual)
        {
            var sw = Stopwatch.StartNew();
            while (!Equals(expected, actual()) && sw.ElapsedMilliseconds < 5000) { Application.DoEvents(); Thread.Sleep(5); }
            Assert.Equal(expected, actual());
        }

        // ---- model building: a configuration file written by ServerModel.Serialize ----

        protected static readonly string[] SampleObjects =
        {
            "TS  1:2:3 1 0 Выключатель Q1",
            "TS  1:2:5 0 0 Разъединитель",
            "TIT 1:2:4 12.5 кВ 0 Напряжение",
        };

        /// <summary>Builds a model while loading is on (values stored as is, nothing marked modified).</summary>
        protected static ServerModel Build(Action<ServerModel> fill)
        {
            var model = new ServerModel();
            model.Initialize();
            AppInfrastructure.InModelLoading = true;
            try { fill(model); }
            finally { AppInfrastructure.InModelLoading = false; }
            return model;
        }

        protected string Save(ServerModel model)
        {
            var path = Path.Combine(TempDir(), "conf.xml");
            model.Serialize(path);
            return path;
        }

        /// <summary>A schema with n conditions (values 0..), and one script per directive count (conditions 100.., directives named schema+script+index).</summary>
        protected static Schema AddSchema(ServerModel model, string name, int conditions = 0, params int[] directivesPerScript)
        {
            var schema = new Schema { DisplayName = name };
            for (var i = 0; i < conditions; i++) schema.AddConditionCore(new Condition { Value = i }, false);
            for (var s = 0; s < directivesPerScript.Length; s++)
            {
                var script = new Script { DisplayName = name + "/" + s };
                script.AddConditionCore(new Condition { Value = 100 + s }, false);
                for (var d = 0; d < directivesPerScript[s]; d++)
                    script.AddDirectiveCore(new Directive { DirectiveType = DirectiveType.EventLog, TextValue = name + s + d }, false);
                schema.AddScriptCore(script, false);
            }
            model.SchemaCollection.Add(schema);
            return schema;
        }

        protected static object[] Rows(DevExpress.XtraGrid.Views.Grid.GridView view) =>
            Enumerable.Range(0, view.DataRowCount).Select(view.GetRow).ToArray();

        /// <summary>A server folder localhost\TMS with the sample objects, as TMS_STUB_ROOT.</summary>
        protected string ServerRoot()
        {
            var root = TempDir();
            var dir = Path.Combine(root, "localhost", "TM_SERVER", "TMS");
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "objects.txt"), SampleObjects);
            Environment.SetEnvironmentVariable("TMS_STUB_ROOT", root);
            return dir;
        }

        /// <summary>"Загрузить с сервера" from the toolbar, the dialog filled with location and name.</summary>
        protected Dialogs LoadFromServer(string location, string name)
        {
            using (var d = new Dialogs(f =>
            {
                Dialogs.Fill(f, "serverLocationTextEdit", location);
                Dialogs.Fill(f, "serverNameTextEdit", name);
                Dialogs.Fill(f, "userTextEdit", "ivanov");
                Dialogs.Fill(f, "passwordTextEdit", "secret");
                Dialogs.Click(f, "doButton");
            }))
            {
                ClickTool(Main, "Загрузить с сервера");
                Assert.Equal(1, d.DialogCount);
                return d;
            }
        }

        // ---- driving the UI as a user does ----

        static readonly MethodInfo OnMouseDownM = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly MethodInfo OnMouseMoveM = typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly MethodInfo OnMouseUpM = typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic);

        protected static DataGridView Surface(Control grid) => grid.Controls.OfType<DataGridView>().Single();

        static MouseEventArgs At(DataGridView s, string column, int row, MouseButtons button)
        {
            var col = column == null ? 1 : s.Columns[column].Index;
            var r = s.GetCellDisplayRectangle(col, row, false);
            Assert.False(r.IsEmpty, "cell not shown: " + column + " " + row);
            return new MouseEventArgs(button, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
        }

        /// <summary>Left-drag over the cells of one column from row `from` to row `to`.</summary>
        protected static void DragCells(Control grid, string column, int from, int to)
        {
            var s = Surface(grid);
            OnMouseDownM.Invoke(s, new object[] { At(s, column, from, MouseButtons.Left) });
            OnMouseMoveM.Invoke(s, new object[] { At(s, column, to, MouseButtons.Left) });
            OnMouseUpM.Invoke(s, new object[] { At(s, column, to, MouseButtons.Left) });
            Application.DoEvents();
        }

        protected static void MouseClick(Control grid, string column, int row, MouseButtons button)
        {
            var s = Surface(grid);
            var e = At(s, column, row, button);
            OnMouseDownM.Invoke(s, new object[] { e });
            OnMouseUpM.Invoke(s, new object[] { e });
            Application.DoEvents();
        }

        /// <summary>Clicks the toolbar button of that caption under root.</summary>
        protected static void ClickTool(Control root, string caption)
        {
            var item = All(root).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Text == caption);
            Assert.True(item.Enabled, caption + " is disabled");
            item.PerformClick();
            Application.DoEvents();
        }

        protected static IEnumerable<Control> All(Control root) =>
            new[] { root }.Concat(root.Controls.Cast<Control>().SelectMany(All));

        /// <summary>Right-clicks a cell, returns the captions of the menu shown and clicks the item starting with pick.</summary>
        protected static string[] CellMenu(Control grid, string column, int row, string pick)
        {
            MouseClick(grid, column, row, MouseButtons.Right);
            var menu = OpenContextMenu();
            Assert.NotNull(menu);
            var items = menu.Items.OfType<ToolStripMenuItem>().ToList();
            var item = pick == null ? null : items.Single(i => i.Text.StartsWith(pick));
            item?.PerformClick();
            menu.Close();
            Application.DoEvents();
            return items.Select(i => i.Text).ToArray();
        }

        /// <summary>The context menus shown right now (Mono keeps every ToolStrip in ToolStripManager.toolstrips).</summary>
        protected static ContextMenuStrip OpenContextMenu()
        {
            var list = (System.Collections.IList)typeof(ToolStrip).Assembly.GetType("System.Windows.Forms.ToolStripManager")
                .GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return list.Cast<object>().Select(o => (o as WeakReference)?.Target ?? o).OfType<ContextMenuStrip>()
                .LastOrDefault(m => m.Visible && !m.IsDisposed);
        }
    }

    /// <summary>
    /// Handles the modal forms a call opens (the latest instance is the active one; every test keeps
    /// one with no handlers as a guard): each new dialog gets the next handler (or is cancelled),
    /// each message box is recorded and closed. Handlers run posted to the dialog, so the message
    /// boxes they open are handled too; an exception they raise is recorded (the user would see it
    /// in the dialog) and the dialog is then cancelled.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 40 };
        readonly HashSet<Form> _seen = new HashSet<Form>();
        readonly Queue<Action<Form>> _handlers;
        public readonly List<string> Messages = new List<string>();
        public readonly List<string> Errors = new List<string>();
        public int DialogCount;
        static Dialogs _active;
        readonly Dialogs _previous;

        public Dialogs(params Action<Form>[] handlers)
        {
            _previous = _active;
            _active = this;
            _handlers = new Queue<Action<Form>>(handlers);
            _timer.Tick += (s, e) => Tick();
            _timer.Start();
        }

        void Tick()
        {
            if (_active != this) return;
            foreach (var f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Visible || !f.Modal || !f.IsHandleCreated || !_seen.Add(f)) continue;
                if (f.GetType().Name == "MessageBoxForm")
                {
                    var text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as string;
                    Messages.Add(text ?? f.Text);
                    f.BeginInvoke((Action)(() => f.DialogResult = DialogResult.OK));
                    continue;
                }
                DialogCount++;
                var handler = _handlers.Count > 0 ? _handlers.Dequeue() : null;
                f.BeginInvoke((Action)(() =>
                {
                    try { handler?.Invoke(f); }
                    catch (Exception ex) { Errors.Add((ex is TargetInvocationException ? ex.InnerException : ex).Message); }
                    if (f.Visible && f.DialogResult == DialogResult.None) f.DialogResult = DialogResult.Cancel;
                }));
            }
        }

        public static void Click(Form f, string button) => ((Button)f.Controls.Find(button, true).Single()).PerformClick();

        /// <summary>Types the text into the editor's box.</summary>
        public static void Fill(Form f, string editor, string text) =>
            ((DevExpress.XtraEditors.BaseEdit)f.Controls.Find(editor, true).Single()).Controls.OfType<TextBox>().Single().Text = text;

        public void Dispose()
        {
            _active = _previous;
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
