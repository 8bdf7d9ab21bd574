/*
 * Sends a queue of files to a BHT over a serial port, one after another, as blocks framed by SOH
 * or STX and ETX that the receiver answers with ACK. A WinForms timer drives a state machine. S10
 * takes the next file and splits it into blocks, S11 and S12 send ENQ until an ACK comes, S13 and
 * S14 send each block and wait for its ACK, and S15 and S16 close the file with EOT and return to
 * S10. Each send stamps SendTime so the 3-second timeouts can be measured. Once the timer runs,
 * every finish (all sent, failed or aborted) goes through 送信終了, which stops the timer and closes
 * the port and the form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace YmSendFile
{
    using YmSendFileInfo;

    /// <summary>
    /// 通信フォーム
    /// 送信ｷｭｰのﾌｧｲﾙを順にBHT-protocolでBHTへ送信します。
    /// </summary>
    public class ComForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// NAK is not defined here because S14 treats any byte other than ACK as a refusal.
        /// </summary>
        private const byte SOH = 0x01, STX = 0x02, ETX = 0x03, EOT = 0x04;
        private const byte ENQ = 0x05, ACK = 0x06;

        private SerialPort ComPort;                 // 通信ポート
        private Queue<SendFileInfo> SoFInfoQu;      // 送信ｷｭｰ
        private Int32 FileTotal;                    // 送信ﾌｧｲﾙ数
        private SendFileInfo SoFInfo;               // 送信中のﾌｧｲﾙ
        private List<byte[]> Block;                 // 送信ﾌﾞﾛｯｸ(0:ﾍｯﾀﾞｰ, 1～:ﾃﾞｰﾀ)
        private Int32 BlockNo;                      // 送信中のﾌﾞﾛｯｸ番号
        /// <summary>
        /// One counter serves both retry loops: ENQs sent while waiting in S12, and failed tries of
        /// the current block in S14. It is reset to 0 before each new phase.
        /// </summary>
        private Int32 RetryCount;                   // ENQ送信回数／NAK回数
        /// <summary>
        /// Holds Environment.TickCount at the last send; differences stay correct across the
        /// counter's wraparound because int subtraction is unchecked by default.
        /// </summary>
        private Int32 SendTime;                     // 送信時刻(ms)
        /// <summary>
        /// Starting at S10 makes the first timer tick take the first file from the queue.
        /// </summary>
        private YmStat Stat = YmStat.S10;           // 送信状態

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label ファイル名Lbl;
        private System.Windows.Forms.Label ファイル数Lbl;
        private System.Windows.Forms.Label ブロック数Lbl;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button 中止Btn;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// ｺﾝｽﾄﾗｸﾀ
        /// </summary>
        /// <param name="port">通信ポート</param>
        /// <param name="speed">通信速度</param>
        /// <param name="qu">送信ﾌｧｲﾙ情報のｷｭｰ</param>
        public ComForm(String port, Int32 speed, Queue<SendFileInfo> qu)
        {
            InitializeComponent();

            this.ComPort = new SerialPort(port, speed, Parity.None, 8, StopBits.One);
            // Bounds how long one 受信 call blocks, which keeps each tick short while a wait state
            // has nothing to read.
            this.ComPort.ReadTimeout = 100;
            this.SoFInfoQu = qu;
            // Counted before any Dequeue so the label can show progress, e.g. with 3 files the
            // first shows "1 / 3" because the queue holds 2 after Dequeue.
            this.FileTotal = qu.Count;
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.ファイル名Lbl = new System.Windows.Forms.Label();
            this.ファイル数Lbl = new System.Windows.Forms.Label();
            this.ブロック数Lbl = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.中止Btn = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Text = "送信中";
            // 
            // ファイル名Lbl
            // 
            this.ファイル名Lbl.Location = new System.Drawing.Point(70, 12);
            this.ファイル名Lbl.Name = "ファイル名Lbl";
            this.ファイル名Lbl.Size = new System.Drawing.Size(130, 12);
            // 
            // ファイル数Lbl
            // 
            this.ファイル数Lbl.Location = new System.Drawing.Point(200, 12);
            this.ファイル数Lbl.Name = "ファイル数Lbl";
            this.ファイル数Lbl.Size = new System.Drawing.Size(88, 12);
            this.ファイル数Lbl.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 36);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(276, 20);
            // 
            // ブロック数Lbl
            // 
            this.ブロック数Lbl.Location = new System.Drawing.Point(12, 68);
            this.ブロック数Lbl.Name = "ブロック数Lbl";
            this.ブロック数Lbl.Size = new System.Drawing.Size(190, 12);
            // 
            // 中止Btn
            // 
            this.中止Btn.BackColor = System.Drawing.Color.Orange;
            this.中止Btn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.中止Btn.Location = new System.Drawing.Point(217, 62);
            this.中止Btn.Name = "中止Btn";
            this.中止Btn.Size = new System.Drawing.Size(71, 26);
            this.中止Btn.TabIndex = 0;
            this.中止Btn.Text = "中止";
            this.中止Btn.UseVisualStyleBackColor = false;
            this.中止Btn.Click += new System.EventHandler(this.中止Btn_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 10;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ComForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 110);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ファイル名Lbl);
            this.Controls.Add(this.ファイル数Lbl);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.ブロック数Lbl);
            this.Controls.Add(this.中止Btn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ComForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BHT送信";
            this.Load += new System.EventHandler(this.ComForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// ﾌｫｰﾑをﾛｰﾄﾞするときに発生するｲﾍﾞﾝﾄです。
        /// 通信ポートを開いて、送信を開始します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComForm_Load(object sender, System.EventArgs e)
        {
            try
            {
                this.ComPort.Open();
            }
            catch (Exception)
            {
                MessageBox.Show(
                    "通信ポート「" + this.ComPort.PortName + "」を開けません",
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The timer has not started, so no state runs and no EOT is sent.
                this.Close();
                return;
            }
            this.timer1.Start();
        }

        /// <summary>
        /// 「中止」ﾎﾞﾀﾝｸﾘｯｸ処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 中止Btn_Click(object sender, System.EventArgs e)
        {
            // Aborts with EOT and no message.
            送信終了(true, null, MessageBoxIcon.None);
        }

        /// <summary>
        /// 送信処理(状態が進まなくなるまで、最大100ms続けます)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            Int32 start = Environment.TickCount;
            YmStat stat;
            do
            {
                // The state is remembered before each step so the loop can tell whether the step
                // moved on.
                stat = this.Stat;
                // Steps run back to back while each one changes the state, e.g. S13 sends a block
                // and S14 reads its answer in the same tick. The loop stops when a wait state
                // stays put, when 送信終了 has stopped the timer, or after 100 ms, leaving the rest to
                // the next 10 ms tick.
                状態処理();
            } while (this.Stat != stat && this.timer1.Enabled
                && Environment.TickCount - start < 100);
        }

        /// <summary>
        /// 送信状態を1つ進めます。
        /// S10:次ﾌｧｲﾙ S11:ENQ送信 S12:ENQ応答待ち S13:ﾌﾞﾛｯｸ送信 S14:ﾌﾞﾛｯｸ応答待ち
        /// S15:EOT送信 S16:EOT応答待ち
        /// </summary>
        private void 状態処理()
        {
            Int32 answer;
            switch (this.Stat)
            {
                case YmStat.S10:
                    // An empty queue also ends here if the form was given no files at all; no EOT
                    // is sent because no file is open.
                    if (this.SoFInfoQu.Count < 1)
                    {
                        送信終了(false, "全ての送信ファイルを送信しました", MessageBoxIcon.Information);
                        break;
                    }
                    this.SoFInfo = this.SoFInfoQu.Dequeue();
                    // The whole file is read and framed before anything is sent, so the progress
                    // maximum (header plus data blocks) is known up front.
                    this.Block = ブロック作成(this.SoFInfo);
                    this.ファイル名Lbl.Text = this.SoFInfo.BhtFileName;
                    this.ファイル数Lbl.Text =
                        (this.FileTotal - this.SoFInfoQu.Count) + " / " + this.FileTotal;
                    this.BlockNo = 0;
                    this.progressBar1.Maximum = this.Block.Count;
                    進捗表示();
                    this.RetryCount = 0;
                    this.Stat = YmStat.S11;
                    break;
                case YmStat.S11:
                    送信(new byte[] { ENQ });
                    // The counter includes this ENQ, so the 10th ENQ that times out fails the
                    // file: silence costs about 10 × 3 s = 30 s.
                    this.RetryCount++;
                    this.Stat = YmStat.S12;
                    break;
                case YmStat.S12:
                    // ACK以外は無視して、3秒毎に10回までENQを送る
                    if (受信() == ACK)
                    {
                        this.RetryCount = 0;
                        this.Stat = YmStat.S13;
                    }
                    else if (時間切れ())
                    {
                        if (this.RetryCount < 10) this.Stat = YmStat.S11;
                        else 送信失敗("BHTから応答がありません");
                    }
                    break;
                case YmStat.S13:
                    // BlockNo advances only on ACK, so a retry resends the same block.
                    送信(this.Block[this.BlockNo]);
                    this.Stat = YmStat.S14;
                    break;
                case YmStat.S14:
                    // NAK、3秒応答無しは同じﾌﾞﾛｯｸを再送(連続10回で失敗)
                    answer = 受信();
                    if (answer == ACK)
                    {
                        this.BlockNo++;
                        進捗表示();
                        this.RetryCount = 0;
                        // After the ACK for the last block, BlockNo equals Block.Count and the
                        // file is closed with EOT.
                        this.Stat = (this.BlockNo < this.Block.Count) ? YmStat.S13 : YmStat.S15;
                    }
                    else if (answer >= 0 || 時間切れ())
                    {
                        // A timeout or any non-ACK byte counts as a failure. Because the counter
                        // restarts after every ACK, the limit is 10 failures in a row for one
                        // block: the first send plus 9 resends. answer is -1 only when the last
                        // failure was silence, which picks the message.
                        this.RetryCount++;
                        if (this.RetryCount < 10) this.Stat = YmStat.S13;
                        else 送信失敗((answer < 0) ? "BHTから応答がありません" : "NAKを10回受信しました");
                    }
                    break;
                case YmStat.S15:
                    送信(new byte[] { EOT });
                    this.Stat = YmStat.S16;
                    break;
                case YmStat.S16:
                    // Bytes other than ACK are ignored until 3 s after the EOT.
                    if (受信() == ACK) this.Stat = YmStat.S10;
                    else if (時間切れ())
                    {
                        送信失敗("BHTから応答がありません");
                    }
                    break;
            }
        }

        /// <summary>
        /// 送信ﾌｧｲﾙをﾍｯﾀﾞｰﾌﾞﾛｯｸとﾃﾞｰﾀﾌﾞﾛｯｸに分けます。
        /// </summary>
        /// <param name="info">送信ﾌｧｲﾙ情報</param>
        /// <returns>送信ﾌﾞﾛｯｸ(0:ﾍｯﾀﾞｰ, 1～:ﾃﾞｰﾀ)</returns>
        private List<byte[]> ブロック作成(SendFileInfo info)
        {
            byte[] data;
            // FileShare.ReadWrite lets the file be read while another program holds it open for
            // reading or writing.
            using (FileStream file = new FileStream(
                info.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                data = new byte[file.Length];
                file.Read(data, 0, data.Length);
            }
            List<byte[]> block = new List<byte[]>();
            // The name is padded with spaces to 12 characters; a longer name is kept whole.
            String heading = info.BhtFileName.PadRight(12);
            if (info.FldCount > 0)
            {
                //	ﾃﾞｰﾀﾌｧｲﾙ：1ﾚｺｰﾄﾞ(CR+LFを除く)を1ﾃｷｽﾄ
                heading += info.RecCount.ToString("D5") + info.FldCount.ToString("D2");
                // Each comma-separated length is appended as 2 digits. For 3 records and "8,10,5"
                // the heading becomes the 12-character name + "00003" + "03" + "08" + "10" + "05".
                // FldCount is taken from info, not counted from Field.
                foreach (String length in info.Field.Split(new Char[] { ',' }))
                {
                    heading += Convert.ToInt32(length).ToString("D2");
                }
                for (Int32 i = 0; i < info.RecCount; i++)
                {
                    byte[] text = new byte[info.RecSize - 2];
                    // Record i starts at i * RecSize and its last two bytes (CR+LF) are dropped,
                    // so with RecSize 25 each text is 23 bytes. Array.Copy throws if the file
                    // holds fewer than RecCount full records.
                    Array.Copy(data, i * info.RecSize, text, 0, text.Length);
                    block.Add(ブロック(STX, text));
                }
            }
            else
            {
                //	ﾌﾟﾛｸﾞﾗﾑﾌｧｲﾙ(.PD4)は128ﾊﾞｲﾄ、ﾌｫﾝﾄﾌｧｲﾙ(.FN3)は130ﾊﾞｲﾄ毎、最後は'0'で埋める
                Int32 size = (info.BhtFileExt == ".FN3") ? 130 : 128;
                // A 170-byte file gives two 128-byte texts, the second holding 42 data bytes and
                // 86 '0' bytes. An empty file gives no data blocks and a count of "00000".
                for (Int32 i = 0; i < data.Length; i += size)
                {
                    byte[] text = new byte[size];
                    for (Int32 j = 0; j < size; j++)
                    {
                        text[j] = (i + j < data.Length) ? data[i + j] : (byte)'0';
                    }
                    block.Add(ブロック(STX, text));
                }
                // The block count is known only after splitting, which is why the header is built
                // last and inserted at index 0.
                heading += block.Count.ToString("D5");
            }
            block.Insert(0, ブロック(SOH, Encoding.ASCII.GetBytes(heading)));
            return block;
        }

        /// <summary>
        /// 先頭文字＋ﾃｷｽﾄ＋ETXのﾌﾞﾛｯｸを作ります。
        /// </summary>
        private static byte[] ブロック(byte head, byte[] text)
        {
            // A 128-byte text gives a 130-byte block: head, text, ETX. Nothing is escaped, so a
            // text may itself contain ETX.
            byte[] block = new byte[text.Length + 2];
            block[0] = head;
            text.CopyTo(block, 1);
            block[block.Length - 1] = ETX;
            return block;
        }

        /// <summary>
        /// 送信して、送信時刻を記憶します。
        /// </summary>
        private void 送信(byte[] buffer)
        {
            this.ComPort.Write(buffer, 0, buffer.Length);
            this.SendTime = Environment.TickCount;
        }

        /// <summary>
        /// 送信から3秒経っても応答が無いか
        /// </summary>
        private Boolean 時間切れ()
        {
            return Environment.TickCount - this.SendTime >= 3000;
        }

        /// <summary>
        /// 1ﾊﾞｲﾄ受信します。
        /// </summary>
        /// <returns>受信ﾊﾞｲﾄ(無ければ-1)</returns>
        private Int32 受信()
        {
            try
            {
                // Waits up to ReadTimeout (100 ms) for a byte.
                return this.ComPort.ReadByte();
            }
            catch (TimeoutException)
            {
                // -1 keeps "nothing received" apart from every byte value 0–255, which S14 uses to
                // choose its failure message.
                return -1;
            }
        }

        /// <summary>
        /// 進捗(送信済ﾌﾞﾛｯｸ数)を表示します。
        /// </summary>
        private void 進捗表示()
        {
            // BlockNo stops at Block.Count, which is the Maximum set in S10, so Value stays in
            // range.
            this.progressBar1.Value = this.BlockNo;
            this.ブロック数Lbl.Text = this.BlockNo + " / " + this.Block.Count;
        }

        /// <summary>
        /// 送信失敗(EOTを送って終了)
        /// </summary>
        /// <param name="reason">失敗理由</param>
        private void 送信失敗(String reason)
        {
            // SoFInfo is set in S10, and failures arise only in S12, S14 and S16, after a file has
            // been taken.
            送信終了(true,
                "「" + this.SoFInfo.BhtFileName + "」の送信に失敗しました（" + reason + "）",
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// 送信終了：通信ポートを閉じて、ﾒｯｾｰｼﾞを表示し、ﾌｫｰﾑを閉じます。
        /// </summary>
        /// <param name="eot">EOTを送るか</param>
        /// <param name="message">ﾒｯｾｰｼﾞ(nullは表示無し)</param>
        /// <param name="icon">ﾒｯｾｰｼﾞのｱｲｺﾝ</param>
        private void 送信終了(Boolean eot, String message, MessageBoxIcon icon)
        {
            // The timer is stopped first so no tick runs while MessageBox pumps messages, and so
            // the loop in timer1_Tick sees Enabled false. The EOT is written before the port is
            // closed.
            this.timer1.Stop();
            if (eot) 送信(new byte[] { EOT });
            this.ComPort.Close();
            if (message != null)
            {
                MessageBox.Show(message, this.Text, MessageBoxButtons.OK, icon);
            }
            this.Close();
        }
    }
}
