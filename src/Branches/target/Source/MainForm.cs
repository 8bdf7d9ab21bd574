/*
 * Main window of a tool that keeps a list of files to send in an XML file in the executable folder
 * and passes them, with a chosen communication port and speed, to a transfer form. Load fills the
 * port and speed combos from the constructor values and binds a DataSet read from that file to the
 * grid. Add, change and delete go through an editing dialog or a confirmation and then rewrite the
 * whole XML file. Send builds a queue of SendFileInfo entries with sizes and record counts and
 * opens ComForm with it. Closing stores port and speed in the registry.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace YmSendFile
{
    using YmSendFileInfo;

    /// <summary>
    /// メインフォーム
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Registry subkey under HKEY_CURRENT_USER that receives Port and Speed when the form
        /// closes.
        /// </summary>
        private string CSubKey;                     // 当アプリケーションのRegistryKey
        /// <summary>
        /// Names shown in the port combo; Load reads every entry whenever Port is non-empty.
        /// </summary>
        private string[] SPort;                     // 使用可能な通信ポートのリスト
        /// <summary>
        /// Port to preselect at load; later the send and close handlers use the combo text instead.
        /// </summary>
        private string Port;                        // 通信ポートCB
        /// <summary>
        /// Baud value handed to ComForm and saved at close; the speed combo handler sets it to
        /// 460800 or 115200.
        /// </summary>
        private int Speed;                          // 通信速度
        /// <summary>
        /// Folder holding the XML list and used to resolve send-file names without a directory;
        /// also passed to the editing dialog.
        /// </summary>
        private string ExeFolder;

        /// <summary>
        /// Holds the one table read from XmlFile and written back to it.
        /// </summary>
        private DataSet DSet;                       // データセット
        /// <summary>
        /// Table 0 of DSet; its columns are always addressed by position 0, 1 and 2.
        /// </summary>
        private DataTable DTable;                   // データテーブル
        /// <summary>
        /// Full path of the list file, set in Load and rewritten after each add, change and delete.
        /// </summary>
        private string XmlFile;                     // XMLﾌｧｲﾙ
        /// <summary>
        /// Buffer shared with the editing dialog: send file at index 0, BHT file name at 1,
        /// comma-separated field widths at 2.
        /// </summary>
        private string[] Field = new string[3];     // ﾌｨｰﾙﾄﾞ情報取得

        private System.Windows.Forms.Button 終了Btn;
        private System.Windows.Forms.Button 送信Btn;
        private System.Windows.Forms.Button 追加Btn;
        private System.Windows.Forms.Button 変更Btn;
        private System.Windows.Forms.Button 削除Btn;
        private System.Windows.Forms.ContextMenuStrip 編集ﾒﾆｭｰ;
        private System.Windows.Forms.ToolStripMenuItem 追加;
        private System.Windows.Forms.ToolStripMenuItem 変更;
        private System.Windows.Forms.ToolStripMenuItem 削除;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox 通信ｽﾋﾟｰﾄﾞCB;
        private System.Windows.Forms.ComboBox 通信ﾎﾟｰﾄCB;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// ｺﾝｽﾄﾗｸﾀ
        /// </summary>
        /// <param name="k">当アプリケーションのRegistryKey</param>
        /// <param name="pa">使用可能な通信ポートのリスト</param>
        /// <param name="cp">通信ポート</param>
        /// <param name="s">通信速度</param>
        /// <param name="ef">実行ﾌｧｲﾙﾌｫﾙﾀﾞ</param>
        public MainForm(String k, String[] pa, String cp, Int32 s, String ef)
        {
            // Controls are created before anything else; the stored values are read only when Load
            // runs.
            InitializeComponent();

            this.CSubKey = k;
            this.SPort = pa;
            this.Port = cp;
            this.Speed = s;
            this.ExeFolder = ef;
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only the container's components are released here; child controls are disposed by
            // base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions all controls. The context-menu items reuse the button click
        /// handlers, and the speed combo holds 460800 then 115200, an order that Load and the speed
        /// handler rely on when mapping index to speed.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.終了Btn = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.削除Btn = new System.Windows.Forms.Button();
            this.変更Btn = new System.Windows.Forms.Button();
            this.追加Btn = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.通信ﾎﾟｰﾄCB = new System.Windows.Forms.ComboBox();
            this.通信ｽﾋﾟｰﾄﾞCB = new System.Windows.Forms.ComboBox();
            this.送信Btn = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.編集ﾒﾆｭｰ = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.追加 = new System.Windows.Forms.ToolStripMenuItem();
            this.変更 = new System.Windows.Forms.ToolStripMenuItem();
            this.削除 = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.編集ﾒﾆｭｰ.SuspendLayout();
            this.SuspendLayout();
            // 
            // 終了Btn
            // 
            this.終了Btn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.終了Btn.Location = new System.Drawing.Point(4, 218);
            this.終了Btn.Name = "終了Btn";
            this.終了Btn.Size = new System.Drawing.Size(71, 26);
            this.終了Btn.TabIndex = 0;
            this.終了Btn.Text = "終了";
            this.終了Btn.UseVisualStyleBackColor = true;
            this.終了Btn.Click += new System.EventHandler(this.終了Btn_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.削除Btn);
            this.groupBox1.Controls.Add(this.変更Btn);
            this.groupBox1.Controls.Add(this.追加Btn);
            this.groupBox1.Location = new System.Drawing.Point(388, 30);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(78, 131);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "設定ﾌｧｲﾙ";
            // 
            // 削除Btn
            // 
            this.削除Btn.BackColor = System.Drawing.Color.LightSkyBlue;
            this.削除Btn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.削除Btn.Location = new System.Drawing.Point(7, 82);
            this.削除Btn.Name = "削除Btn";
            this.削除Btn.Size = new System.Drawing.Size(50, 26);
            this.削除Btn.TabIndex = 6;
            this.削除Btn.Text = "削除";
            this.削除Btn.UseVisualStyleBackColor = false;
            this.削除Btn.Click += new System.EventHandler(this.削除Btn_Click);
            // 
            // 変更Btn
            // 
            this.変更Btn.BackColor = System.Drawing.Color.LightSkyBlue;
            this.変更Btn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.変更Btn.Location = new System.Drawing.Point(7, 50);
            this.変更Btn.Name = "変更Btn";
            this.変更Btn.Size = new System.Drawing.Size(50, 26);
            this.変更Btn.TabIndex = 5;
            this.変更Btn.Text = "変更";
            this.変更Btn.UseVisualStyleBackColor = false;
            this.変更Btn.Click += new System.EventHandler(this.変更Btn_Click);
            // 
            // 追加Btn
            // 
            this.追加Btn.BackColor = System.Drawing.Color.LightSkyBlue;
            this.追加Btn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.追加Btn.Location = new System.Drawing.Point(7, 18);
            this.追加Btn.Name = "追加Btn";
            this.追加Btn.Size = new System.Drawing.Size(50, 26);
            this.追加Btn.TabIndex = 4;
            this.追加Btn.Tag = "";
            this.追加Btn.Text = "追加";
            this.追加Btn.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.追加Btn.UseVisualStyleBackColor = false;
            this.追加Btn.Click += new System.EventHandler(this.追加Btn_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.通信ﾎﾟｰﾄCB);
            this.groupBox2.Controls.Add(this.通信ｽﾋﾟｰﾄﾞCB);
            this.groupBox2.Controls.Add(this.送信Btn);
            this.groupBox2.Location = new System.Drawing.Point(92, 217);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(363, 27);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(134, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 12);
            this.label2.TabIndex = 9;
            this.label2.Text = "通信ｽﾋﾟｰﾄﾞ";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 12);
            this.label1.TabIndex = 8;
            this.label1.Text = "通信ﾎﾟｰﾄ";
            // 
            // 通信ﾎﾟｰﾄCB
            // 
            this.通信ﾎﾟｰﾄCB.Cursor = System.Windows.Forms.Cursors.Hand;
            this.通信ﾎﾟｰﾄCB.FormattingEnabled = true;
            this.通信ﾎﾟｰﾄCB.Location = new System.Drawing.Point(58, 0);
            this.通信ﾎﾟｰﾄCB.Name = "通信ﾎﾟｰﾄCB";
            this.通信ﾎﾟｰﾄCB.Size = new System.Drawing.Size(69, 20);
            this.通信ﾎﾟｰﾄCB.TabIndex = 7;
            this.通信ﾎﾟｰﾄCB.SelectedIndexChanged += new System.EventHandler(this.通信ﾎﾟｰﾄCB_SelectedIndexChanged);
            this.通信ﾎﾟｰﾄCB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            // 
            // 通信ｽﾋﾟｰﾄﾞCB
            // 
            this.通信ｽﾋﾟｰﾄﾞCB.Cursor = System.Windows.Forms.Cursors.Hand;
            this.通信ｽﾋﾟｰﾄﾞCB.FormattingEnabled = true;
            this.通信ｽﾋﾟｰﾄﾞCB.Items.AddRange(new object[] {
            "460800",
            "115200"});
            this.通信ｽﾋﾟｰﾄﾞCB.Location = new System.Drawing.Point(198, 0);
            this.通信ｽﾋﾟｰﾄﾞCB.Name = "通信ｽﾋﾟｰﾄﾞCB";
            this.通信ｽﾋﾟｰﾄﾞCB.Size = new System.Drawing.Size(69, 20);
            this.通信ｽﾋﾟｰﾄﾞCB.TabIndex = 6;
            this.通信ｽﾋﾟｰﾄﾞCB.SelectedIndexChanged += new System.EventHandler(this.通信ｽﾋﾟｰﾄﾞCB_SelectedIndexChanged);
            this.通信ｽﾋﾟｰﾄﾞCB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            // 
            // 送信Btn
            // 
            this.送信Btn.BackColor = System.Drawing.Color.Orange;
            this.送信Btn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.送信Btn.Location = new System.Drawing.Point(288, 0);
            this.送信Btn.Name = "送信Btn";
            this.送信Btn.Size = new System.Drawing.Size(71, 26);
            this.送信Btn.TabIndex = 5;
            this.送信Btn.Text = "送信";
            this.送信Btn.UseVisualStyleBackColor = false;
            this.送信Btn.Click += new System.EventHandler(this.送信Btn_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.LightGreen;
            this.panel1.Controls.Add(this.label3);
            this.panel1.Location = new System.Drawing.Point(0, 191);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(452, 21);
            this.panel1.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.LightBlue;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(452, 21);
            this.label3.TabIndex = 0;
            this.label3.Text = "サンプル株式会社  http://www.maker.example/";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToResizeColumns = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightGreen;
            this.dataGridView1.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridView1.ContextMenuStrip = this.編集ﾒﾆｭｰ;
            this.dataGridView1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridView1.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowHeadersWidth = 100;
            this.dataGridView1.RowTemplate.Height = 21;
            this.dataGridView1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.ShowEditingIcon = false;
            this.dataGridView1.Size = new System.Drawing.Size(386, 190);
            this.dataGridView1.TabIndex = 0;
            // 
            // 編集ﾒﾆｭｰ
            // 
            this.編集ﾒﾆｭｰ.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.追加,
            this.変更,
            this.削除});
            this.編集ﾒﾆｭｰ.Name = "contextMenuStrip1";
            this.編集ﾒﾆｭｰ.Size = new System.Drawing.Size(101, 70);
            // 
            // 追加
            // 
            this.追加.Name = "追加";
            this.追加.Size = new System.Drawing.Size(100, 22);
            this.追加.Text = "追加";
            this.追加.Click += new System.EventHandler(this.追加Btn_Click);
            // 
            // 変更
            // 
            this.変更.Name = "変更";
            this.変更.Size = new System.Drawing.Size(100, 22);
            this.変更.Text = "変更";
            this.変更.Click += new System.EventHandler(this.変更Btn_Click);
            // 
            // 削除
            // 
            this.削除.Name = "削除";
            this.削除.Size = new System.Drawing.Size(100, 22);
            this.削除.Text = "削除";
            this.削除.Click += new System.EventHandler(this.削除Btn_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(452, 246);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.終了Btn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "設定ファイル一括送信プログラム Ver 0.9.0";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.編集ﾒﾆｭｰ.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// ﾌｫｰﾑをﾛｰﾄﾞするときに発生するｲﾍﾞﾝﾄです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            //	通信ﾎﾟｰﾄの設定
            this.通信ﾎﾟｰﾄCB.Items.Clear();
            // Without a saved port both combos stay unselected and Speed keeps the constructor
            // value.
            if (!String.IsNullOrEmpty(this.Port))
            {
                Int32 i;
                Int32 SelectIndex = 0;  // 該当ｱｲﾃﾑ番号
                // If no entry equals Port, SelectIndex remains 0 and the first port is chosen;
                // with duplicates the last match wins.
                for (i = 0; i < this.SPort.Length; i++)
                {
                    this.通信ﾎﾟｰﾄCB.Items.Add(this.SPort[i]);
                    if (this.Port.Equals(this.SPort[i])) SelectIndex = i;
                }
                // Assigning an index raises SelectedIndexChanged. For ports that just moves focus,
                // but the speed assignment that follows also rewrites Speed, so a stored 9600 ends
                // up as 460800.
                this.通信ﾎﾟｰﾄCB.SelectedIndex = SelectIndex;

                //	通信速度の設定
                this.通信ｽﾋﾟｰﾄﾞCB.SelectedIndex =
                    (this.Speed != 115200) ? 0 : 1;
            }

            //	データテーブルの設定
            DSet = new DataSet();
            // Path.Combine adds a separator only when ExeFolder does not already end with one.
            XmlFile = Path.Combine(this.ExeFolder, "送信ファイル情報.xml");
            // A missing file is fine: an empty three-column table is created below.
            if (File.Exists(XmlFile)) {
                try
                {
                    DSet.ReadXml(XmlFile);
                }
                catch (Exception)
                {
                    MessageBox.Show(
                        "送信ファイル情報「" + XmlFile + "」を読み込めません",
                        this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Closing inside Load ends the form before DTable is set; the return skips the
                    // grid setup.
                    this.Close();
                    return;
                }
            }
            // Happens on a first run or when the XML holds no table; the column names are the
            // element names used when saving.
            if (DSet.Tables.Count < 1)
            {
                DSet.Tables.Add();
                DTable = DSet.Tables[0];
                DTable.Columns.Add("送信ファイル");
                DTable.Columns.Add("BHTファイル名");
                DTable.Columns.Add("フィールド情報");
            }
            else
            {
                DTable = DSet.Tables[0];
            }
            // These control the namespace and prefix that WriteXml writes into the file.
            DSet.Namespace = "送信ファイル情報";
            DSet.Prefix = "BhtData";
            // Binding creates one grid column per table column, and each grid row exposes its
            // DataRowView as DataBoundItem.
            dataGridView1.DataSource = DTable;

            // Widths are applied only with three or more columns, since a file with fewer still
            // loads.
            if (dataGridView1.ColumnCount > 2) {
                dataGridView1.Columns[0].Width = 152;
                dataGridView1.Columns[1].Width = 110;
                dataGridView1.Columns[2].Width = 120;
            }
            // Focus returns to the grid here and after most actions so it does not linger on a
            // combo.
            dataGridView1.Focus();
        }

        /// <summary>
        /// 「終了」ﾎﾞﾀﾝﾌｫｰﾑｸﾛｰｽﾞ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 終了Btn_Click(object sender, System.EventArgs e)
        {
            // Closing raises FormClosed, which saves port and speed.
            this.Close();
        }

        /// <summary>
        /// ﾌｫｰﾑがｸﾛｰｽﾞされると発生するｲﾍﾞﾝﾄです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // All failures in this handler are swallowed, so closing never shows an error.
            RegistryKey regKey = null;
            try {
                // Opened for writing; if absent the key is created, and if that fails too nothing
                // is saved.
                regKey =
                    Registry.CurrentUser.OpenSubKey(this.CSubKey, true);
                if (regKey == null) {
                    try
                    {
                        regKey = Registry.CurrentUser.CreateSubKey(this.CSubKey);
                    }
                    catch (Exception) { }
                    if (regKey == null) return;
                }
                // The port comes from the combo text rather than the Port field, so this session's
                // choice is kept; Speed is saved as a DWORD.
                try
                {
                    //	通信ﾎﾟｰﾄの"Port"に記憶
                    regKey.SetValue(
                        "Port", this.通信ﾎﾟｰﾄCB.Text, RegistryValueKind.String);
                    //	通信速度の"Speed"に記憶
                    regKey.SetValue(
                        "Speed", this.Speed, RegistryValueKind.DWord);
                }
                catch (Exception) { }
                // Runs even if SetValue failed, because that exception is caught above.
                regKey.Close();
            } catch (Exception) { } 
        }

        #region 送信ﾌｧｲﾙ設定 buttonｸﾘｯｸｲﾍﾞﾝﾄ

        /// <summary>
        /// 「追加」ﾎﾞﾀﾝｸﾘｯｸ処理
        /// 送信ﾌｧｲﾙ設定画面を表示し、送信ﾌｧｲﾙ名、BHTﾌｧｲﾙ名、ﾌｨｰﾙﾄﾞ情報を入力して、
        /// 「OK」ﾎﾞﾀﾝを押下すると、ﾃｰﾌﾞﾙ情報にﾚｺｰﾄﾞを追加します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 追加Btn_Click(object sender, System.EventArgs e)
        {
            // Reset so that a dialog closed without input leaves both names empty and adds no row.
            Field[0] = "";
            Field[1] = "";
            Field[2] = "";

            // ﾌｫｰﾑを無効、送信ﾌｧｲﾙ設定画面表示(modal)
            this.Enabled = false;
            // Arrays are references, so the values the dialog leaves in Field are visible here
            // once the modal call returns.
            new 送信ﾌｧｲﾙ設定(Field, this.ExeFolder).ShowDialog();
            // Both names are required; field info may be blank, which the send step rejects for
            // record-based files.
            if (Field[0] != "" && Field[1] != "") {
                // 送信ﾌｧｲﾙ名，BHTﾌｧｲﾙ名が入力されたら
                DataRow row = DTable.NewRow();
                row[0] = Field[0];
                row[1] = Field[1];
                row[2] = Field[2];
                DTable.Rows.Add(row);
            }
            //	ﾌｫｰﾑ有効
            this.Enabled = true;

            // The file is rewritten each time, even when nothing was added.
            if (File.Exists(XmlFile)) File.Delete(XmlFile);
            DSet.WriteXml(XmlFile);

            dataGridView1.Focus();
        }

        /// <summary>
        /// 「変更」ﾎﾞﾀﾝｸﾘｯｸ処理
        /// 送信ﾌｧｲﾙ設定画面を表示し、送信ﾌｧｲﾙ名、BHTﾌｧｲﾙ名、ﾌｨｰﾙﾄﾞ情報を入力(変更)して、
        /// 「OK」ﾎﾞﾀﾝを押下すると、ﾃｰﾌﾞﾙ情報にﾚｺｰﾄﾞを上書きします。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 変更Btn_Click(object sender, System.EventArgs e)
        {
            // On an empty table the click does nothing.
            if (DTable.Rows.Count >= 1) {
                // Finding the DataRow through the bound item, not the grid index, keeps the match
                // right when grid and table order differ.
                Int32 rowIndex = DTable.Rows.IndexOf(((DataRowView)dataGridView1.CurrentRow.DataBoundItem).Row);
                Field[0] = DTable.Rows[rowIndex].ItemArray[0].ToString();
                Field[1] = DTable.Rows[rowIndex].ItemArray[1].ToString();
                Field[2] = DTable.Rows[rowIndex].ItemArray[2].ToString();

                //	ﾌｫｰﾑを無効、送信ﾌｧｲﾙ設定画面表示(modal)
                this.Enabled = false;
                new 送信ﾌｧｲﾙ設定(Field, this.ExeFolder).ShowDialog();
                // If the dialog leaves a name empty the row is unchanged, which is how cancelling
                // works here.
                if (Field[0] != "" && Field[1] != "") {
                    // 送信ﾌｧｲﾙ名，BHTﾌｧｲﾙ名が入力されたら
                    DataRow row = DTable.Rows[rowIndex];
                    row[0] = Field[0];
                    row[1] = Field[1];
                    row[2] = Field[2];
                }
                //	ﾌｫｰﾑ有効
                this.Enabled = true;

                // The old file is removed and a complete new one written.
                if (File.Exists(XmlFile)) File.Delete(XmlFile);
                DSet.WriteXml(XmlFile);

                dataGridView1.Focus();
            }
        }

        /// <summary>
        /// 「削除」ﾎﾞﾀﾝｸﾘｯｸ処理
        /// ﾃｰﾌﾞﾙ情報の指定ﾚｺｰﾄﾞを削除します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 削除Btn_Click(object sender, System.EventArgs e)
        {
            // Both counts are checked so an empty list ignores the click.
            if (DTable.Rows.Count >= 1 && dataGridView1.RowCount >= 1)
            {
                Int32 rowIndex = DTable.Rows.IndexOf(((DataRowView)dataGridView1.CurrentRow.DataBoundItem).Row);
                // IndexOf yields -1 for a row not in the table, and nothing is done.
                if (rowIndex >= 0) {
                    if (MessageBox.Show(
                        "指定レコードを削除してもいいですか？", "レコード削除",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;
                    try {
                        DataRow row = DTable.Rows[rowIndex];
                        // Delete only marks the row; AcceptChanges takes it out of Rows, so later
                        // ItemArray reads never hit a deleted row, whose values cannot be read.
                        row.Delete();
                        DTable.AcceptChanges();
                        // Whatever row is now current in the grid gets selected so a row stays
                        // highlighted.
                        rowIndex = dataGridView1.CurrentRow.Index;
                        if (rowIndex >= 0 && dataGridView1.RowCount > 0) {
                            dataGridView1.Rows[rowIndex].Selected = true;
                        }
                    } catch (Exception) { }

                    // Saved even when the removal threw.
                    if (File.Exists(XmlFile)) File.Delete(XmlFile);
                    DSet.WriteXml(XmlFile);

                    dataGridView1.Focus();
                }
            }
        }
        #endregion

        /// <summary>
        /// 「送信」ﾎﾞﾀﾝｸﾘｯｸ処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 送信Btn_Click(object sender, System.EventArgs e)
        {
            // Nothing is sent for an empty list.
            if (DTable.Rows.Count >= 1) {
                FileStream isFile = null;
                SendFileInfo SoFInfo;
                Queue<SendFileInfo> SoFInfoQu = new Queue<SendFileInfo>();
                Int32 RecSize;
                string[] field;
                // Becomes 1 when a row fails a check; the loop stops there and nothing is sent.
                int errBreak = 0;
                // Extensions found in this string are treated as whole files without record
                // counting.
                string exFileType = ".PD4.FN3";
                for (Int32 RecNum = 0; RecNum < DTable.Rows.Count; RecNum++) {
                    // A fresh object per row, since each is queued by reference.
                    SoFInfo = new SendFileInfo();
                    SoFInfo.FilePath = DTable.Rows[RecNum].ItemArray[0].ToString();
                    // A name like "data.txt" has no directory part and is looked up in ExeFolder.
                    if (String.IsNullOrEmpty(Path.GetDirectoryName(SoFInfo.FilePath))) {
                        // フルパスが無ければ実行ﾌｧｲﾙﾌｫﾙﾀﾞから取得する
                        SoFInfo.FilePath = Path.Combine(this.ExeFolder, SoFInfo.FilePath);
                    }
                    SoFInfo.BhtFileName = DTable.Rows[RecNum].ItemArray[1].ToString();
                    // The extension includes its dot, such as ".DAT", and is empty for a name
                    // without one.
                    SoFInfo.BhtFileExt = Path.GetExtension(SoFInfo.BhtFileName);
                    try {
                        // Opened only to read the length; FileShare.ReadWrite allows opening while
                        // another process has it open for writing.
                        isFile = new FileStream(
                            SoFInfo.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    } catch (Exception) {
                        // Any failure to open, not only a missing file, is shown with this
                        // message.
                        MessageBox.Show(
                            "送信ファイル「" + SoFInfo.FilePath + "」がありません",
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        errBreak = 1;
                        break;
                    }
                    // Files above 10,000,000 bytes are refused, which also keeps the length inside
                    // Int32 range for the cast.
                    if (isFile.Length > 10000000) {
                        isFile.Close();
                        MessageBox.Show(
                            "送信ファイル「" + SoFInfo.FilePath + "」が大き過ぎます",
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        errBreak = 1;
                        break;
                    }
                    SoFInfo.FileSize = (int)isFile.Length;
                    isFile.Close();
                    // Padding to four characters matches only whole extensions: ".PD4" at 0,
                    // ".FN3" at 4, while ".PD" becomes ".PD " and misses. The search is
                    // case-sensitive, so ".pd4" and names without an extension take the
                    // record-based path.
                    if (exFileType.IndexOf(SoFInfo.BhtFileExt.PadRight(4)) < 0) {
                        SoFInfo.Field = DTable.Rows[RecNum].ItemArray[2].ToString();
                        // Field info is a comma-separated list of widths; an empty string gives a
                        // single empty entry.
                        field = SoFInfo.Field.Split(new Char[] { ',' });
                        SoFInfo.FldCount = field.Length;
                        RecSize = 0;
                        // Convert.ToInt32 throws on empty or non-numeric parts, so "10,,5" or
                        // blank field info reaches the catch.
                        try {
                            for (Int32 FldNum = 0;
                                    FldNum < SoFInfo.FldCount; FldNum++) {
                                RecSize = Convert.ToInt32(field[FldNum]) + RecSize;
                            }
                        } catch (Exception) {
                            MessageBox.Show(
                                "送信ファイル「" + SoFInfo.FilePath + "」のフィールド情報が正しくありません",
                                this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            errBreak = 1;
                            break;
                        }
                        // Example: "10,20,5" gives 35, plus 2 for CR and LF, so 37 bytes per
                        // record.
                        SoFInfo.RecSize = RecSize + 2;  //	CR+LF=2
                        // Integer division: 750 bytes at 37 per record gives 20, leaving 10 bytes
                        // uncounted.
                        SoFInfo.RecCount = SoFInfo.FileSize / SoFInfo.RecSize;
                    } else {
                        // Whole-file types have no record layout, so every record value is zero.
                        SoFInfo.Field = "";
                        SoFInfo.FldCount = 0;
                        SoFInfo.RecSize = 0;
                        SoFInfo.RecCount = 0;
                    }
                    // Entries are queued in table order, the order ComForm receives them in.
                    SoFInfoQu.Enqueue(SoFInfo);
                }
                // The message has already been shown; nothing is sent.
                if (errBreak == 1) {
                    dataGridView1.Focus();
                    return ;
                }

                //	ﾌｫｰﾑを無効(modal)
                this.Enabled = false;
                // Port comes from the combo text, speed from the field kept in step with the speed
                // combo; this form stays disabled while ComForm is open.
                new ComForm(this.通信ﾎﾟｰﾄCB.Text, this.Speed, SoFInfoQu).ShowDialog();
                //	ﾌｫｰﾑ有効
                this.Enabled = true;
                dataGridView1.Focus();
            }
        }
        #region chg_combo_selectedIndex
        /// <summary>各ﾌﾟﾙﾀﾞｳﾝの変更(KeyPress押下取消)
        /// </summary>
        private void KeyPress0(object sender, KeyPressEventArgs e)
        {
            // Clearing KeyChar drops typed characters, so the combos change only by picking an
            // item.
            e.KeyChar = '\0';	//	押下ｷｰを取り消す

            dataGridView1.Focus();
        }
        #endregion

        /// <summary>通信ﾎﾟｰﾄCBの値の変更
        /// </summary>
        private void 通信ﾎﾟｰﾄCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The chosen port is not stored here; send and close read the combo text directly.
            dataGridView1.Focus();
        }
        /// <summary>通信ｽﾋﾟｰﾄﾞCBの値の変更
        /// </summary>
        private void 通信ｽﾋﾟｰﾄﾞCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 maps to 460800 and every other index, including -1, to 115200, following the
            // item order in InitializeComponent.
            if (this.通信ｽﾋﾟｰﾄﾞCB.SelectedIndex == 0)
            {
                this.Speed = 460800;
            }
            else
            {
                this.Speed = 115200;
            }
            dataGridView1.Focus();
        }
    }

    /// <summary>
    /// Twelve members in declaration order, giving S10 the value 0 and S21 the value 11.
    /// </summary>
    enum YmStat
    {
        S10, S11, S12, S13, S14, S15, S16, S17, S18, S19, S20, S21
    }
}
