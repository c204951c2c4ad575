using System;
using System.Runtime.InteropServices;

namespace Cognex.NetworkServer.Monitor
{
    public partial class Notification
    {
        [DllImport("user32")]
        internal static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label _lblTitle;

        private System.Windows.Forms.Label _lblMessage;
        private System.Windows.Forms.TableLayoutPanel _tableMain;
        private System.Windows.Forms.PictureBox _cnsIcon;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label _lblClose;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Notification));
            this._lblTitle = new System.Windows.Forms.Label();
            this._lblMessage = new System.Windows.Forms.Label();
            this._tableMain = new System.Windows.Forms.TableLayoutPanel();
            this._cnsIcon = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._lblClose = new System.Windows.Forms.Label();
            this._tableMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._cnsIcon)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblTitle
            // 
            this._lblTitle.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._lblTitle.AutoSize = true;
            this._lblTitle.Font = new System.Drawing.Font("Segoe UI Semibold", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblTitle.ForeColor = System.Drawing.Color.White;
            this._lblTitle.Location = new System.Drawing.Point(28, 0);
            this._lblTitle.Margin = new System.Windows.Forms.Padding(0);
            this._lblTitle.Name = "_lblTitle";
            this._lblTitle.Size = new System.Drawing.Size(75, 20);
            this._lblTitle.TabIndex = 1;
            this._lblTitle.Text = "Title Here";
            this._lblTitle.Click += new System.EventHandler(this.OnClick);
            // 
            // _lblMessage
            // 
            this._lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._lblMessage.AutoSize = true;
            this._lblMessage.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblMessage.ForeColor = System.Drawing.Color.Silver;
            this._lblMessage.Location = new System.Drawing.Point(28, 20);
            this._lblMessage.Margin = new System.Windows.Forms.Padding(0);
            this._lblMessage.MaximumSize = new System.Drawing.Size(300, 0);
            this._lblMessage.Name = "_lblMessage";
            this._lblMessage.Size = new System.Drawing.Size(300, 40);
            this._lblMessage.TabIndex = 2;
            this._lblMessage.Text = "Text Here";
            this._lblMessage.Click += new System.EventHandler(this.OnClick);
            // 
            // _tableMain
            // 
            this._tableMain.AutoSize = true;
            this._tableMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._tableMain.BackColor = System.Drawing.Color.Transparent;
            this._tableMain.ColumnCount = 2;
            this._tableMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableMain.Controls.Add(this._lblMessage, 1, 1);
            this._tableMain.Controls.Add(this._lblTitle, 1, 0);
            this._tableMain.Controls.Add(this._cnsIcon, 0, 0);
            this._tableMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tableMain.Location = new System.Drawing.Point(15, 20);
            this._tableMain.Margin = new System.Windows.Forms.Padding(0);
            this._tableMain.Name = "_tableMain";
            this._tableMain.RowCount = 2;
            this._tableMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._tableMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._tableMain.Size = new System.Drawing.Size(330, 60);
            this._tableMain.TabIndex = 3;
            this._tableMain.Click += new System.EventHandler(this.OnClick);
            // 
            // _cnsIcon
            // 
            this._cnsIcon.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._cnsIcon.Image = Properties.Resources.CNSconfig32png;
            this._cnsIcon.Location = new System.Drawing.Point(0, 2);
            this._cnsIcon.Margin = new System.Windows.Forms.Padding(0, 0, 12, 0);
            this._cnsIcon.Name = "_cnsIcon";
            this._cnsIcon.Size = new System.Drawing.Size(16, 16);
            this._cnsIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this._cnsIcon.TabIndex = 3;
            this._cnsIcon.TabStop = false;
            this._cnsIcon.Click += new System.EventHandler(this.OnClick);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 15F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this._tableMain, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this._lblClose, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(365, 100);
            this.tableLayoutPanel1.TabIndex = 4;
            this.tableLayoutPanel1.Click += new System.EventHandler(this.OnClick);
            // 
            // _lblClose
            // 
            this._lblClose.AutoSize = true;
            this._lblClose.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lblClose.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblClose.ForeColor = System.Drawing.Color.DimGray;
            this._lblClose.Location = new System.Drawing.Point(345, 3);
            this._lblClose.Margin = new System.Windows.Forms.Padding(0, 3, 3, 0);
            this._lblClose.Name = "_lblClose";
            this._lblClose.Size = new System.Drawing.Size(17, 17);
            this._lblClose.TabIndex = 4;
            this._lblClose.Text = "×";
            this._lblClose.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._lblClose.Click += new System.EventHandler(this.OnClick);
            // 
            // Notification
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(24)))), ((int)(((byte)(24)))), ((int)(((byte)(24)))));
            this.ClientSize = new System.Drawing.Size(365, 100);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(365, 365);
            this.MinimumSize = new System.Drawing.Size(365, 100);
            this.Name = "Notification";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Notification";
            this.Click += new System.EventHandler(this.OnClick);
            this._tableMain.ResumeLayout(false);
            this._tableMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._cnsIcon)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
