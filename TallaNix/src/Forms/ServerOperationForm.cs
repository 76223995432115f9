/*
 * Shows a modal dialog for server connection settings, prefilled from the application
 * infrastructure. On confirmation it either downloads the configuration file from the server into
 * the local exchange file or uploads that file to the server. The static Download and Upload
 * methods create the form and call ExecuteCore, which sets the captions and runs ShowDialog. The
 * do button runs the chosen operation, saves the entered settings back to the infrastructure and
 * closes with OK. A download hands its open connection to the caller, while an upload always
 * closes its own.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using QUANOVAN.Soldario.TmsClient.Misc;
using QUANOVAN.Soldario.TmsClient.Wraps;
using QUANOVAN.Soldario.Util;

namespace TallaNix.Forms
{
	public partial class ServerOperationForm : XtraForm
	{
		#region Static

		public static bool Download(out TmsConnection connection, out bool isEmpty)
		{
			using (var frm = new ServerOperationForm())
			{
				var res = frm.ExecuteCore(OpType.Download);

				// Setup out parameters
				//
				connection = frm._tmsConnection;
				// These are read before the form is disposed; after a cancel, connection stays
				// null and isEmpty stays false.
				isEmpty = frm._isEmpty;

				return res;
			}
		}

		public static bool Upload()
		{
			using (var frm = new ServerOperationForm())
			{
				return frm.ExecuteCore(OpType.Upload);
			}
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Fields

		public enum OpType { Download, Upload }
		private OpType _opType;

		private AppInfrastructure _infr;
		private TmsConnection _tmsConnection;

		private bool _isEmpty;

		#endregion

		// ----------------------------------------------------------------------
		#region Construction

		private ServerOperationForm()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		#endregion
		// ----------------------------------------------------------------------
		#region Execution

		private bool ExecuteCore(OpType opType)
		{
			_infr = AppInfrastructure.Instance;
			_opType = opType;

			// Modify view
			//
			if (_opType == OpType.Download)
			{
				Text = "Загрузить данные с сервера";
				doButton.Text = "Загрузить данные с сервера";
			}
			else
			{
				Text = "Отправить данные серверу";
				doButton.Text = "Отправить данные серверу";
			}

			serverLocationTextEdit.EditValue = _infr.TmsLocation;
			serverNameTextEdit.EditValue = _infr.TmsName;
			userTextEdit.EditValue = _infr.CfsUserName;
			passwordTextEdit.EditValue = _infr.CfsUserPass;

			// The Cancel button and Esc end the dialog with Cancel, so only a completed do-button
			// click returns true.
			serverLocationTextEdit.Select();

			// Go
			//
			return ShowDialog() == DialogResult.OK;
		}

		#endregion
		// ----------------------------------------------------------------------
		#region View event handlers

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void doButton_Click(object sender, EventArgs e)
		{
			var serverLocation = serverLocationTextEdit.EditValue as string;
			var serverName = serverNameTextEdit.EditValue as string;
			var userName = userTextEdit.EditValue as string;
			var userPass = passwordTextEdit.EditValue as string;

			if (_opType == OpType.Download)
			{
				DoDownload(serverLocation, serverName, userName, userPass);
			}
			else
			{
				DoUpload(serverLocation, serverName, userName, userPass);
			}

			// Settings are saved only when the operation returned without throwing. A failed fetch
			// during a download does not throw, so it still saves the settings and closes with OK.
			_infr.TmsLocation = serverLocation;
			_infr.TmsName = serverName;
			_infr.CfsUserName = userName;
			_infr.CfsUserPass = userPass;

			DialogResult = DialogResult.OK;

		}

		#endregion

		// ----------------------------------------------------------------------
		#region Server operations

		private void DoDownload(string serverLocation, string serverName, string userName, string userPass)
		{
			if (string.IsNullOrEmpty(serverName))
			{
				// The default applies only to the connection and the remote path; the empty name
				// that was entered is what gets saved back.
				serverName = "TMS";
			}

			var conn = ServerFns.CreateConnection(serverLocation, serverName, userName, userPass);
			try
			{
				var cfsHandle = Tmconn.tmcGetCfsHandle(conn.Cid);
				AppInfrastructure.CreateDirectoryIfNotExists(_infr.AppDataPath);

				// Download
				//
				uint error;
				string errorResult;
				var remoteFilePath = _infr.GetServerConfFilePath(serverName);
				_isEmpty = false;
				if (!CfShare.TryGetFile(cfsHandle, remoteFilePath, _infr.ExchangeFilePath, 3000, out error, out errorResult))
				{
					_isEmpty = true;

					// Error code 2 gets a short notice, and other codes get a detailed box with
					// the remote path, code and text. In both cases the connection is kept, and
					// isEmpty tells the caller the fetch failed.
					if (error == 2)
					{
						XtraMessageBox.Show("Данной конфигурации пока еще нет на сервере");
					}
					else
					{
						XtraMessageBox.Show(this, string.Format(
							"CfShare.TryGetFile {0}" + Environment.NewLine +
							"error {1}" + Environment.NewLine +
							"{2}",
							remoteFilePath,
							error,
							errorResult
							),
							"Внимание",
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
					}
				}

				_tmsConnection = conn;
			}
			catch (Exception)
			{
				// The connection is closed only on failure; on success the caller owns it.
				conn.Close();
				throw;
			}
		}

		private void DoUpload(string serverLocation, string serverName, string userName, string userPass)
		{
			if (string.IsNullOrEmpty(serverName))
			{
				serverName = "TMS";
			}

			var conn = ServerFns.CreateConnection(serverLocation, serverName, userName, userPass);
			try
			{
				var cfsHandle = Tmconn.tmcGetCfsHandle(conn.Cid);

				// Upload
				//
				uint error;
				string errorResult;
				var remoteFilePath = _infr.GetServerConfFilePath(serverName);
				if (!CfShare.TryPutFile(cfsHandle, remoteFilePath, _infr.ExchangeFilePath, 3000, out error, out errorResult))
				{
					// The exception leaves the click handler, so the settings are not saved and
					// DialogResult is not set to OK. The finally block still closes the
					// connection.
					throw new GeneralException(string.Format(
						"CfShare.TryPutFile {0}" + Environment.NewLine +
						"error {1}" + Environment.NewLine +
						"{2}",
						remoteFilePath,
						error,
						errorResult));
				}

				XtraMessageBox.Show(this, "Выполнено");
			}

				// Finally
				//
			finally
			{
				conn.Close();
			}
		}

		#endregion
	}
}
