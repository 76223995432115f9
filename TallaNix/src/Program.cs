/*
 * Starts the editor: it sends assembly resolution to the embedded loader, sets up WinForms and
 * runs the main window within the lifetime of one AppInfrastructure.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using QUANOVAN.Soldario.Util;
using TallaNix.Forms;

namespace TallaNix {
    public static class Program {
        [STAThread]
        public static void Main() {
            var loader = new EmbeddedAssemblyLoader();
            loader.Initialize(false);
            // Each assembly the runtime cannot find by itself is looked up in the loader by the
            // simple name taken from args.Name.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                loader.Load(EmbeddedAssemblyLoader.AssemblyNameToInternalKey(new AssemblyName(args.Name).Name));

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // An error of a command, such as a failed connection, is shown and the program goes on.
            Application.ThreadException += (sender, args) => XtraMessageBox.Show(ExceptionFns.ParseException(args.Exception, false));
            try {
                using (var infrastructure = new AppInfrastructure()) {
                    infrastructure.Initialize();
                    Application.Run(new MainForm());
                }
            } catch (Exception ex) {
                // Reached for errors from Initialize or from disposing the infrastructure, after
                // which the program ends; errors on the UI thread go to the ThreadException
                // handler instead.
                XtraMessageBox.Show(ExceptionFns.ParseException(ex));
            }
        }
    }
}
