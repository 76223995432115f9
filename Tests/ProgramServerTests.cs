using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TallaNix.Tests
{
    /// <summary>Load from / send to the server through ServerOperationForm (tms stand-in), and the settings.</summary>
    public class ProgramServerTests : ProgramTest
    {
        [Fact]
        public void DownloadAndUploadGoThroughTheServerDialog()
        {
            var serverDir = ServerRoot();
            var before = Infr.ServerModel;

            // No connection: the error names location\name, the dialog stays open (then cancelled), nothing changes.
            var d = LoadFromServer("nowhere", "TMS");
            Assert.Equal(new[] { @"Нет соединения с сервером nowhere\TMS" }, d.Errors);
            Assert.Same(before, Infr.ServerModel);
            Assert.Null(Infr.ActualConnection);
            Assert.Null(Infr.TmsLocation);

            // Not yet on the server: the message, an empty model, the connection and the entered fields kept.
            d = LoadFromServer("localhost", "TMS");
            Assert.Equal(new[] { "Данной конфигурации пока еще нет на сервере" }, d.Messages);
            Assert.Empty(d.Errors);
            Assert.NotSame(before, Infr.ServerModel);
            Assert.Empty(Infr.ServerModel.SchemaCollection);
            Assert.NotNull(Infr.ActualConnection);
            Assert.Equal(("localhost", "TMS", "ivanov", "secret"), (Infr.TmsLocation, Infr.TmsName, Infr.CfsUserName, Infr.CfsUserPass));

            // Upload: the dialog comes filled with the last fields; "Выполнено", the file is on the server, flags cleared.
            ClickTool(Infr.SchemaGridController.View, "Добавить");
            var schema = Infr.ServerModel.SchemaCollection.Single();
            schema.DisplayName = "Ввод";
            schema.TagIdPresentation = "1:2:3";
            string shownLocation = null;
            using (d = new Dialogs(f =>
            {
                shownLocation = f.Controls.Find("serverLocationTextEdit", true).Single().Controls[0].Text;
                Dialogs.Click(f, "doButton");
            }))
                ClickTool(Main, "Сохранить и отправить на сервер");
            Assert.Equal("localhost", shownLocation);
            Assert.Equal(new[] { "Выполнено" }, d.Messages);
            Assert.Empty(d.Errors);
            Assert.True(File.Exists(Path.Combine(serverDir, "_if_sect_ctl.cfg")));
            Assert.False(Infr.IsModified);
            Assert.False(schema.IsModified);
            Assert.Equal("Редактор секций", Main.Text);

            // Download: the configuration comes back with the server's tag names.
            d = LoadFromServer("localhost", "TMS");
            Assert.Empty(d.Messages.Concat(d.Errors));
            var loaded = Infr.ServerModel.SchemaCollection.Single();
            Assert.NotSame(schema, loaded);
            Assert.Equal(("Ввод", "#TC:1:2:3", "Выключатель Q1"), (loaded.DisplayName, loaded.TagIdPresentation, loaded.ObjectName));
            Assert.False(Infr.IsModified);

            // A failed upload shows the error and keeps the dirty flags.
            ClickTool(Infr.SchemaGridController.View, "Добавить");
            using (d = new Dialogs(f =>
            {
                Dialogs.Fill(f, "serverNameTextEdit", "NOSUCH");
                Dialogs.Click(f, "doButton");
            }))
                ClickTool(Main, "Сохранить и отправить на сервер");
            Assert.Equal(new[] { @"Нет соединения с сервером localhost\NOSUCH" }, d.Errors);
            Assert.Equal("TMS", Infr.TmsName);
            Assert.True(Infr.IsModified, "dirty flag cleared by a failed upload");
            Assert.True(Infr.ServerModel.SchemaCollection[1].IsModified);
            Assert.Equal("Редактор секций *", Main.Text);
        }

        [Fact]
        public void ConnectionFieldsButNotThePasswordAndTheSchemaGridLayoutSurviveARestart()
        {
            Infr.TmsLocation = "host1";
            Infr.TmsName = "SRV";
            Infr.CfsUserName = "ivanov";
            Infr.CfsUserPass = "secret";
            // The user widens the name column of the schema grid.
            Surface(Infr.SchemaGridController.View.gridControl).Columns["DisplayName"].Width = 155;
            Stop();
            Assert.DoesNotContain("secret", File.ReadAllText(Infr.SettingsFilePath));

            Start();
            Assert.Equal(("host1", "SRV", "ivanov", null), (Infr.TmsLocation, Infr.TmsName, Infr.CfsUserName, Infr.CfsUserPass));
            Assert.Equal(155, Infr.SchemaGridController.View.bandedGridView1.Columns.Single(c => c.Name == "DisplayName").Width);

            // The next exit replaces the settings written before.
            Infr.TmsName = "SRV2";
            Infr.CfsUserName = "petrov";
            Stop();
            Start();
            Assert.Equal(("host1", "SRV2", "petrov"), (Infr.TmsLocation, Infr.TmsName, Infr.CfsUserName));
        }
    }
}
