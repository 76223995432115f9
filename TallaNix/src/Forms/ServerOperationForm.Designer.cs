namespace TallaNix.Forms
{
	partial class ServerOperationForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
			this.serverLocationTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.label = new DevExpress.XtraEditors.LabelControl();
			this.doButton = new DevExpress.XtraEditors.SimpleButton();
			this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			this.passwordTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.userTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
			this.serverNameTextEdit = new DevExpress.XtraEditors.TextEdit();
			((System.ComponentModel.ISupportInitialize)(this.serverLocationTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
			this.groupControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.passwordTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.userTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.serverNameTextEdit.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(12, 217);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(450, 30);
			this.cancelButton.TabIndex = 49;
			this.cancelButton.TabStop = false;
			this.cancelButton.Text = "Отмена";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// serverLocationTextEdit
			// 
			this.serverLocationTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.serverLocationTextEdit.Location = new System.Drawing.Point(172, 41);
			this.serverLocationTextEdit.Name = "serverLocationTextEdit";
			this.serverLocationTextEdit.Size = new System.Drawing.Size(263, 22);
			this.serverLocationTextEdit.TabIndex = 1;
			// 
			// label
			// 
			this.label.Location = new System.Drawing.Point(37, 44);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(99, 16);
			this.label.TabIndex = 50;
			this.label.Text = "Имя компьютера";
			// 
			// doButton
			// 
			this.doButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.doButton.Location = new System.Drawing.Point(12, 181);
			this.doButton.Name = "doButton";
			this.doButton.Size = new System.Drawing.Size(450, 30);
			this.doButton.TabIndex = 5;
			this.doButton.Text = "Выполнить";
			this.doButton.Click += new System.EventHandler(this.doButton_Click);
			// 
			// groupControl1
			// 
			this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupControl1.Controls.Add(this.labelControl2);
			this.groupControl1.Controls.Add(this.passwordTextEdit);
			this.groupControl1.Controls.Add(this.labelControl1);
			this.groupControl1.Controls.Add(this.userTextEdit);
			this.groupControl1.Controls.Add(this.labelControl3);
			this.groupControl1.Controls.Add(this.label);
			this.groupControl1.Controls.Add(this.serverNameTextEdit);
			this.groupControl1.Controls.Add(this.serverLocationTextEdit);
			this.groupControl1.Location = new System.Drawing.Point(12, 12);
			this.groupControl1.Name = "groupControl1";
			this.groupControl1.Size = new System.Drawing.Size(450, 161);
			this.groupControl1.TabIndex = 51;
			this.groupControl1.Text = "Параметры подключения к  серверу";
			// 
			// labelControl2
			// 
			this.labelControl2.Location = new System.Drawing.Point(37, 128);
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size(43, 16);
			this.labelControl2.TabIndex = 54;
			this.labelControl2.Text = "Пароль";
			// 
			// passwordTextEdit
			// 
			this.passwordTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.passwordTextEdit.Location = new System.Drawing.Point(172, 125);
			this.passwordTextEdit.Name = "passwordTextEdit";
			this.passwordTextEdit.Properties.UseSystemPasswordChar = true;
			this.passwordTextEdit.Size = new System.Drawing.Size(263, 22);
			this.passwordTextEdit.TabIndex = 4;
			// 
			// labelControl1
			// 
			this.labelControl1.Location = new System.Drawing.Point(37, 100);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(83, 16);
			this.labelControl1.TabIndex = 52;
			this.labelControl1.Text = "Пользователь";
			// 
			// userTextEdit
			// 
			this.userTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.userTextEdit.Location = new System.Drawing.Point(172, 97);
			this.userTextEdit.Name = "userTextEdit";
			this.userTextEdit.Size = new System.Drawing.Size(263, 22);
			this.userTextEdit.TabIndex = 3;
			// 
			// labelControl3
			// 
			this.labelControl3.Location = new System.Drawing.Point(37, 72);
			this.labelControl3.Name = "labelControl3";
			this.labelControl3.Size = new System.Drawing.Size(75, 16);
			this.labelControl3.TabIndex = 50;
			this.labelControl3.Text = "Имя сервера";
			// 
			// serverNameTextEdit
			// 
			this.serverNameTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.serverNameTextEdit.Location = new System.Drawing.Point(172, 69);
			this.serverNameTextEdit.Name = "serverNameTextEdit";
			this.serverNameTextEdit.Size = new System.Drawing.Size(263, 22);
			this.serverNameTextEdit.TabIndex = 2;
			// 
			// ServerOperationForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(474, 258);
			this.Controls.Add(this.groupControl1);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.doButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ServerOperationForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "X";
			((System.ComponentModel.ISupportInitialize)(this.serverLocationTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
			this.groupControl1.ResumeLayout(false);
			this.groupControl1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.passwordTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.userTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.serverNameTextEdit.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private DevExpress.XtraEditors.SimpleButton cancelButton;
		private DevExpress.XtraEditors.TextEdit serverLocationTextEdit;
		private DevExpress.XtraEditors.LabelControl label;
		private DevExpress.XtraEditors.SimpleButton doButton;
		private DevExpress.XtraEditors.GroupControl groupControl1;
		private DevExpress.XtraEditors.LabelControl labelControl2;
		private DevExpress.XtraEditors.TextEdit passwordTextEdit;
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private DevExpress.XtraEditors.TextEdit userTextEdit;
		private DevExpress.XtraEditors.LabelControl labelControl3;
		private DevExpress.XtraEditors.TextEdit serverNameTextEdit;
	}
}
