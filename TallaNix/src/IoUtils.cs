/*
 * Reads and writes settings.xml under AppDataPath and saves the schema grid layout beside it. The
 * settings file holds the server location, server name and user name as attributes of a connection
 * element under the root. Both methods reach their paths and values through
 * AppInfrastructure.Instance, so AppDataPath must already be set.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraVerticalGrid.Rows;
using QUANOVAN.Soldario.Util.Xml;

namespace TallaNix {
    public static class IoUtils {
        public static void ReadSettings() {
            var ai   = AppInfrastructure.Instance;
            var path = ai.SettingsFilePath;
            // A missing file, an empty document or an absent connection element leaves the current
            // values untouched.
            if (!File.Exists(path)) return;
            XmlDocument document;
            XmlElement  root;
            using (var stream = File.OpenRead(path)) {
                document = new XmlDocument();
                // With no resolver, external entities and DTD references in the file are not
                // fetched.
                document.XmlResolver = null;
                document.Load(stream);
                stream.Close();
            }
            root = document.DocumentElement;
            if (root == null) return;
            var connectionNode = root.SelectSingleNode("connection");
            if (connectionNode != null) {
                ai.TmsLocation = XmlFns.ReadAttribute(connectionNode, "serverlocation");
                ai.TmsName     = XmlFns.ReadAttribute(connectionNode, "servername");
                ai.CfsUserName = XmlFns.ReadAttribute(connectionNode, "user");
            }
        }

        public static void WriteSettings() {
            var ai = AppInfrastructure.Instance;

            AppInfrastructure.CreateDirectoryIfNotExists(ai.AppDataPath);

            var filePath    = ai.SettingsFilePath;
            var tempFilePath = filePath + ".tmp";

            // The settings are written to a .tmp file first and then swapped in, so a write that
            // throws leaves the previous settings.xml in place.
            if (WriteSettingsCore(tempFilePath)) {
                if (File.Exists(filePath)) File.Replace(tempFilePath, filePath, null);
                else File.Move(tempFilePath, filePath);
            }
            // The layout is saved only if the schema grid controller has already been created.
            if (ai.SchemaGridController != null) {
                var path = Path.Combine(ai.AppDataPath, ai.SchemaGridSettingsFileName);
                ai.SchemaGridController.View.bandedGridView1.SaveLayoutToXml(path);
            }
        }

        private static bool WriteSettingsCore(string filePath) {
            var ai = AppInfrastructure.Instance;
            var settings = new XmlWriterSettings { Indent = true, IndentChars = " " };
            // XmlWriter.Create opens the file, so the finally block closes it even if a write
            // throws; that exception then skips the swap in WriteSettings.
            var xw = XmlWriter.Create(filePath, settings);
            try {
                xw.WriteStartElement("root");   // write the Root element
                xw.WriteStartElement("connection");
                xw.WriteAttributeString("user", ai.CfsUserName);
                xw.WriteAttributeString("serverlocation", ai.TmsLocation);
                xw.WriteAttributeString("servername", ai.TmsName);
                xw.WriteEndElement();
                xw.WriteEndElement();
            } finally {
                xw.Close();
            }
            return true;
        }
    }
}
