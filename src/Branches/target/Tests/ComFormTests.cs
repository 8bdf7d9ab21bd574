/*
 * Drives the real main screen through the helpers in 画面操作 to send files over /dev/ttyUSB0, whose
 * far end stores received files in the BHT_DIR folder, then compares them with the originals.
 * Other tests check the messages for a missing file, bad field information and a port that cannot
 * be opened. A socat line with no listener checks that the port is open while sending, checked
 * through /proc/self/fd, and closed after the failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace YmSendFile.Tests
{
    /// <summary>送信：stubs/bht のBHT代替(/dev/ttyUSB0 の先)へ送ります。</summary>
    public class ComFormTests : 画面操作
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "ymsendfile-tests");
        /// <summary>
        /// Folder where the receiving end writes each file; the tests assume the variable is set.
        /// </summary>
        private static readonly string BhtDir = Environment.GetEnvironmentVariable("BHT_DIR");

        public ComFormTests()
        {
            Directory.CreateDirectory(Folder);
        }

        /// <summary>通信ﾎﾟｰﾄを選んで「送信」し、最後のﾒｯｾｰｼﾞの文言を返します。</summary>
        private static string 送信(string port, Action<Form> 送信中 = null)
        {
            string message = null;
            起動(main =>
            {
                部品<ComboBox>(main, "通信ﾎﾟｰﾄCB").Text = port;
                // The click opens forms that the test cannot answer inline, so responders are set
                // up beforehand and the timers answer them inside the forms' own message loops.
                if (送信中 != null) 応答(f => f.Name == "ComForm", 送信中);
                確認(text => message = text, DialogResult.OK);
                部品<Button>(main, "送信Btn").PerformClick();
            });
            return message;
        }

        [Fact]
        public void 送信はデータファイルとプログラムファイルとフォントファイルをBHTへ送る()
        {
            string dat = Path.Combine(Folder, "MASTER.DAT"), pd4 = Path.Combine(Folder, "PROG.PD4");
            string fn3 = Path.Combine(Folder, "KANJI.FN3");
            // Each record is 8 + 10 + 5 = 23 characters plus CR LF, matching the field list
            // "8,10,5".
            File.WriteAllText(dat, "A0000001Item One  00100\r\nA0000002Item Two  00200\r\nA0000003Item Three00300\r\n");
            // 20 lines make 170 bytes. A PD4 file splits into two 128-byte texts (256 bytes after
            // '0' padding), and an FN3 file into two 130-byte texts (260 bytes).
            string program = string.Concat(Enumerable.Range(0, 20).Select(i => "LINE " + i + "\r\n"));
            File.WriteAllText(pd4, program);
            File.WriteAllText(fn3, program);
            // Old copies are removed so files from an earlier run cannot pass the asserts.
            foreach (string name in new[] { "MASTER.DAT", "PROG.PD4", "KANJI.FN3" }) File.Delete(Path.Combine(BhtDir, name));
            一覧作成(new[] { dat, "MASTER.DAT", "8,10,5" }, new[] { pd4, "PROG.PD4", "" }, new[] { fn3, "KANJI.FN3", "" });

            // 送信ﾌｧｲﾙを他のﾌﾟﾛｸﾞﾗﾑが開いていても送る
            using (new FileStream(dat, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal("全ての送信ファイルを送信しました", 送信("/dev/ttyUSB0"));
            }

            // The receiving end writes CR LF after each data text, so the stored file should equal
            // the original byte for byte.
            Assert.Equal(File.ReadAllBytes(dat), File.ReadAllBytes(Path.Combine(BhtDir, "MASTER.DAT")));
            Assert.Equal(program.PadRight(256, '0'), File.ReadAllText(Path.Combine(BhtDir, "PROG.PD4")));
            Assert.Equal(program.PadRight(260, '0'), File.ReadAllText(Path.Combine(BhtDir, "KANJI.FN3")));
        }

        [Fact]
        public void 送信ファイルが無いかフィールド情報が正しくなければエラーを出して送信しない()
        {
            string missing = Path.Combine(Folder, "NONE.DAT");
            一覧作成(new[] { missing, "NONE.DAT", "8" });

            Assert.Equal("送信ファイル「" + missing + "」がありません",
                送信("/dev/ttyUSB0", comForm => Assert.Fail("ComForm が開きました")));

            // The test assembly is an existing file, listed as a .DAT with empty field
            // information.
            string dat = typeof(MainForm).Assembly.Location;
            一覧作成(new[] { dat, "A.DAT", "" });

            Assert.Equal("送信ファイル「" + dat + "」のフィールド情報が正しくありません",
                送信("/dev/ttyUSB0", comForm => Assert.Fail("ComForm が開きました")));
        }

        [Fact]
        public void 通信ポートを開けなければエラーを出して閉じる()
        {
            一覧作成(new[] { typeof(MainForm).Assembly.Location, "A.PD4", "" });

            Assert.Equal("通信ポート「/dev/ymsendfile-none」を開けません", 送信("/dev/ymsendfile-none"));
        }

        [Fact]
        public void BHTが応答しなければ失敗を知らせて通信ポートを閉じる()
        {
            string line = Path.Combine(Folder, "silent");
            // socat joins two ptys and nothing reads the far end, so every ENQ goes unanswered.
            Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + line + " pty,raw,echo=0,link=" + line + "-far");
            try
            {
                // Waits up to 5 s (50 × 100 ms) for socat to create the link.
                for (int i = 0; i < 50 && !File.Exists(line); i++) System.Threading.Thread.Sleep(100);
                一覧作成(new[] { typeof(MainForm).Assembly.Location, "A.PD4", "" });
                bool openWhileSending = false;

                // The failure comes after 10 ENQs × 3 s ≈ 30 s, inside the 90 s that 起動 allows.
                string message = 送信(line, comForm => openWhileSending = 開いている(line));

                Assert.True(openWhileSending);
                Assert.Equal("「A.PD4」の送信に失敗しました（BHTから応答がありません）", message);
                Assert.False(開いている(line));
            }
            finally
            {
                socat.Kill();
            }
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static string リンク先(string path)
        {
            byte[] buffer = new byte[256];
            int length = readlink(path, buffer, buffer.Length);
            // readlink returns the byte count, or -1 when the path is not a link; the path itself
            // is then used, so plain device paths compare too.
            return length < 0 ? path : Encoding.UTF8.GetString(buffer, 0, length);
        }

        /// <summary>このﾌﾟﾛｾｽが通信ﾎﾟｰﾄを開いているか</summary>
        private static bool 開いている(string port)
        {
            string device = リンク先(port);
            // Each entry in /proc/self/fd links to what that descriptor has open, so a match means
            // this process holds the port.
            return Directory.GetFiles("/proc/self/fd").Any(fd => リンク先(fd) == device);
        }
    }
}
