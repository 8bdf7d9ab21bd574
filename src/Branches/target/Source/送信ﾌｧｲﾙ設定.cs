/*
 * A dialog that edits a three-element string array owned by the caller: index 0 is the send file
 * path, 1 the BHT file name, 2 the field info. The constructor copies the three elements into text
 * boxes. "参照" fills the path from a file dialog opened in the exe folder. OK writes the texts back
 * into that same array and closes; cancel closes and leaves the array untouched.
 */
using System;
using System.Windows.Forms;

namespace YmSendFile
{
    /// <summary>
    /// 送信ﾌｧｲﾙ設定画面
    /// 送信ﾌｧｲﾙ名、BHTﾌｧｲﾙ名、ﾌｨｰﾙﾄﾞ情報を入力します。
    /// </summary>
    public class 送信ﾌｧｲﾙ設定 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the caller's array itself, not a copy, so writes here are how edits reach the
        /// caller.
        /// </summary>
        private string[] Field;                     // ﾌｨｰﾙﾄﾞ情報(呼出し元と共有)
        private string ExeFolder;                   // 実行ﾌｧｲﾙﾌｫﾙﾀﾞ

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox 送信ファイルTB;
        private System.Windows.Forms.TextBox BHTファイル名TB;
        private System.Windows.Forms.TextBox フィールド情報TB;
        private System.Windows.Forms.Button 参照Btn;
        private System.Windows.Forms.Button OKBtn;
        private System.Windows.Forms.Button キャンセルBtn;

        /// <summary>
        /// ｺﾝｽﾄﾗｸﾀ
        /// </summary>
        /// <param name="field">送信ﾌｧｲﾙ名、BHTﾌｧｲﾙ名、ﾌｨｰﾙﾄﾞ情報(OKで書き戻す)</param>
        /// <param name="exeFolder">実行ﾌｧｲﾙﾌｫﾙﾀﾞ</param>
        public 送信ﾌｧｲﾙ設定(string[] field, string exeFolder)
        {
            InitializeComponent();

            this.Field = field;
            this.ExeFolder = exeFolder;
            // The array needs at least three elements, or indexing throws
            // IndexOutOfRangeException.
            this.送信ファイルTB.Text = field[0];
            this.BHTファイル名TB.Text = field[1];
            this.フィールド情報TB.Text = field[2];
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.送信ファイルTB = new System.Windows.Forms.TextBox();
            this.BHTファイル名TB = new System.Windows.Forms.TextBox();
            this.フィールド情報TB = new System.Windows.Forms.TextBox();
            this.参照Btn = new System.Windows.Forms.Button();
            this.OKBtn = new System.Windows.Forms.Button();
            this.キャンセルBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 12);
            this.label1.Name = "label1";
            this.label1.Text = "送信ファイル";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 40);
            this.label2.Name = "label2";
            this.label2.Text = "BHTファイル名";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 68);
            this.label3.Name = "label3";
            this.label3.Text = "フィールド情報";
            // 
            // 送信ファイルTB
            // 
            this.送信ファイルTB.Location = new System.Drawing.Point(96, 9);
            this.送信ファイルTB.Name = "送信ファイルTB";
            this.送信ファイルTB.Size = new System.Drawing.Size(254, 19);
            this.送信ファイルTB.TabIndex = 0;
            // 
            // 参照Btn
            // 
            this.参照Btn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.参照Btn.Location = new System.Drawing.Point(356, 7);
            this.参照Btn.Name = "参照Btn";
            this.参照Btn.Size = new System.Drawing.Size(50, 23);
            this.参照Btn.TabIndex = 1;
            this.参照Btn.Text = "参照";
            this.参照Btn.UseVisualStyleBackColor = true;
            this.参照Btn.Click += new System.EventHandler(this.参照Btn_Click);
            // 
            // BHTファイル名TB
            // 
            this.BHTファイル名TB.Location = new System.Drawing.Point(96, 37);
            this.BHTファイル名TB.Name = "BHTファイル名TB";
            this.BHTファイル名TB.Size = new System.Drawing.Size(110, 19);
            this.BHTファイル名TB.TabIndex = 2;
            // 
            // フィールド情報TB
            // 
            this.フィールド情報TB.Location = new System.Drawing.Point(96, 65);
            this.フィールド情報TB.Name = "フィールド情報TB";
            this.フィールド情報TB.Size = new System.Drawing.Size(180, 19);
            this.フィールド情報TB.TabIndex = 3;
            // 
            // OKBtn
            // 
            this.OKBtn.BackColor = System.Drawing.Color.LightSkyBlue;
            this.OKBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.OKBtn.Location = new System.Drawing.Point(256, 96);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.Size = new System.Drawing.Size(71, 26);
            this.OKBtn.TabIndex = 4;
            this.OKBtn.Text = "OK";
            this.OKBtn.UseVisualStyleBackColor = false;
            this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
            // 
            // キャンセルBtn
            // 
            this.キャンセルBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.キャンセルBtn.Location = new System.Drawing.Point(335, 96);
            this.キャンセルBtn.Name = "キャンセルBtn";
            this.キャンセルBtn.Size = new System.Drawing.Size(71, 26);
            this.キャンセルBtn.TabIndex = 5;
            this.キャンセルBtn.Text = "キャンセル";
            this.キャンセルBtn.UseVisualStyleBackColor = true;
            this.キャンセルBtn.Click += new System.EventHandler(this.キャンセルBtn_Click);
            // 
            // 送信ﾌｧｲﾙ設定
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(414, 130);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.送信ファイルTB);
            this.Controls.Add(this.参照Btn);
            this.Controls.Add(this.BHTファイル名TB);
            this.Controls.Add(this.フィールド情報TB);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.キャンセルBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "送信ﾌｧｲﾙ設定";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "送信ﾌｧｲﾙ設定";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// 「参照」ﾎﾞﾀﾝｸﾘｯｸ処理
        /// ﾌｧｲﾙを開くﾀﾞｲｱﾛｸﾞで選択したﾌｧｲﾙを送信ﾌｧｲﾙにします。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 参照Btn_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = this.ExeFolder;
            // If the file dialog is cancelled, the path text keeps its previous value.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.送信ファイルTB.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// 「OK」ﾎﾞﾀﾝｸﾘｯｸ処理
        /// 入力内容をﾌｨｰﾙﾄﾞ情報に書き戻して、画面を閉じます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKBtn_Click(object sender, System.EventArgs e)
        {
            this.Field[0] = this.送信ファイルTB.Text;
            this.Field[1] = this.BHTファイル名TB.Text;
            this.Field[2] = this.フィールド情報TB.Text;
            // No DialogResult is set, so the changed array contents are the only sign that OK was
            // pressed.
            this.Close();
        }

        /// <summary>
        /// 「キャンセル」ﾎﾞﾀﾝｸﾘｯｸ処理
        /// ﾌｨｰﾙﾄﾞ情報はそのままで、画面を閉じます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void キャンセルBtn_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
