/*
 * Tests the main screen: the list is loaded from the XML file, then added to, changed and deleted
 * through its dialogs and saved back, and the port and speed are kept in the registry under Key
 * and restored on the next start. Each test starts the application with 起動, answers dialogs with
 * 応答 and 確認, and checks the saved file with 保存された一覧は. The base class puts the user's own values
 * back afterwards.
 */
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace YmSendFile.Tests
{
    /// <summary>一覧の表示・追加・変更・削除と、通信ﾎﾟｰﾄ・通信速度の記憶</summary>
    public class MainFormTests : 画面操作
    {
        [Fact]
        public void 起動すると保存された一覧と通信ポートを表示し_読めない一覧は上書きせずに終わる()
        {
            // The stored port must be a name the system lists, so the last listed name is used.
            string port = SerialPort.GetPortNames().Last();
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(Key))
            {
                regKey.SetValue("Port", port);
                // Stored as a DWord; the screen is expected to show it as the text "115200".
                regKey.SetValue("Speed", 115200, RegistryValueKind.DWord);
            }
            一覧作成(new[] { "/tmp/a.dat", "A.DAT", "8,10" }, new[] { "/tmp/b.pd4", "B.PD4", "" });

            起動(main =>
            {
                DataGridView grid = 部品<DataGridView>(main, "dataGridView1");
                Assert.Equal(2, grid.RowCount);
                Assert.Equal("A.DAT", grid.Rows[0].Cells[1].Value);
                Assert.Equal("/tmp/b.pd4", grid.Rows[1].Cells[0].Value);
                Assert.Equal(port, 部品<ComboBox>(main, "通信ﾎﾟｰﾄCB").Text);
                Assert.Equal("115200", 部品<ComboBox>(main, "通信ｽﾋﾟｰﾄﾞCB").Text);
            });

            // 途中で切れた送信ファイル情報.xml
            string broken = File.ReadAllText(XmlFile).Substring(0, 150);
            File.WriteAllText(XmlFile, broken);
            string message = null;
            // Only the message box is answered; 起動 closes the main form afterwards.
            起動(main => 確認(text => message = text, DialogResult.OK));
            Assert.Equal("送信ファイル情報「" + XmlFile + "」を読み込めません", message);
            Assert.Equal(broken, File.ReadAllText(XmlFile));
        }

        [Fact]
        public void 追加はOKで行を加えて保存し_BHTファイル名が空なら加えない()
        {
            起動(main =>
            {
                応答(f => f.Name == "送信ﾌｧｲﾙ設定", dialog =>
                {
                    Assert.Equal("", 部品<TextBox>(dialog, "送信ファイルTB").Text);
                    部品<TextBox>(dialog, "送信ファイルTB").Text = "/tmp/m.dat";
                    部品<TextBox>(dialog, "BHTファイル名TB").Text = "M.DAT";
                    部品<TextBox>(dialog, "フィールド情報TB").Text = "8,10,5";
                    部品<Button>(dialog, "OKBtn").PerformClick();
                });
                部品<Button>(main, "追加Btn").PerformClick();

                // 右ｸﾘｯｸﾒﾆｭｰの追加：BHTﾌｧｲﾙ名無し
                応答(f => f.Name == "送信ﾌｧｲﾙ設定", dialog =>
                {
                    部品<TextBox>(dialog, "送信ファイルTB").Text = "/tmp/n.dat";
                    部品<Button>(dialog, "OKBtn").PerformClick();
                });
                部品<DataGridView>(main, "dataGridView1").ContextMenuStrip.Items["追加"].PerformClick();

                // One row shows that the entry without a BHT file name was not added.
                Assert.Equal(1, 部品<DataGridView>(main, "dataGridView1").RowCount);
            });
            保存された一覧は(new[] { "/tmp/m.dat", "M.DAT", "8,10,5" });
        }

        [Fact]
        public void 変更は並べ替えた一覧でも選択行を画面に出しOKで上書きして保存する()
        {
            一覧作成(new[] { "/tmp/a.dat", "A.DAT", "8" }, new[] { "/tmp/b.dat", "B.DAT", "4,4" });

            起動(main =>
            {
                DataGridView grid = 部品<DataGridView>(main, "dataGridView1");
                // Sorted descending by BHT file name, row 0 is B.DAT although it is second in the
                // file; the dialog must still show that row's values.
                grid.Sort(grid.Columns[1], ListSortDirection.Descending);
                grid.CurrentCell = grid.Rows[0].Cells[0];
                応答(f => f.Name == "送信ﾌｧｲﾙ設定", dialog =>
                {
                    Assert.Equal("/tmp/b.dat", 部品<TextBox>(dialog, "送信ファイルTB").Text);
                    Assert.Equal("4,4", 部品<TextBox>(dialog, "フィールド情報TB").Text);
                    部品<TextBox>(dialog, "BHTファイル名TB").Text = "C.DAT";
                    部品<Button>(dialog, "OKBtn").PerformClick();
                });
                部品<Button>(main, "変更Btn").PerformClick();
            });
            // File order is kept; only the B row's name changes, to C.DAT.
            保存された一覧は(new[] { "/tmp/a.dat", "A.DAT", "8" }, new[] { "/tmp/b.dat", "C.DAT", "4,4" });
        }

        [Fact]
        public void 削除は並べ替えた一覧でも確認にいいえなら残しはいなら選択行を削除して保存する()
        {
            一覧作成(new[] { "/tmp/a.dat", "A.DAT", "8" }, new[] { "/tmp/b.dat", "B.DAT", "4,4" });

            起動(main =>
            {
                DataGridView grid = 部品<DataGridView>(main, "dataGridView1");
                grid.Sort(grid.Columns[1], ListSortDirection.Descending);
                grid.CurrentCell = grid.Rows[0].Cells[0];
                // Answering No must keep both rows.
                確認(text => Assert.Equal("指定レコードを削除してもいいですか？", text), DialogResult.No);
                部品<Button>(main, "削除Btn").PerformClick();
                Assert.Equal(2, grid.RowCount);

                // A new confirmation responder is needed because the previous one was used up.
                確認(text => { }, DialogResult.Yes);
                部品<Button>(main, "削除Btn").PerformClick();
            });
            保存された一覧は(new[] { "/tmp/a.dat", "A.DAT", "8" });
        }

        [Fact]
        public void 終了で通信ポートと通信速度を記憶し次の起動で戻す()
        {
            string port = SerialPort.GetPortNames().Last();
            起動(main =>
            {
                ComboBox portCB = 部品<ComboBox>(main, "通信ﾎﾟｰﾄCB");
                // The last item is expected to be the same name as port above.
                portCB.SelectedIndex = portCB.Items.Count - 1;
                部品<ComboBox>(main, "通信ｽﾋﾟｰﾄﾞCB").SelectedIndex = 1;
                部品<Button>(main, "終了Btn").PerformClick();
            });
            起動(main =>
            {
                Assert.Equal(port, 部品<ComboBox>(main, "通信ﾎﾟｰﾄCB").Text);
                // The speed list's item at index 1 is expected to read "115200".
                Assert.Equal("115200", 部品<ComboBox>(main, "通信ｽﾋﾟｰﾄﾞCB").Text);
            });
        }
    }
}
