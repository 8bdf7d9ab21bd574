/*
 * Base class for screen tests. It saves and removes the user's registry values and the XML list
 * before each test, and restores them in Dispose. 起動 runs the application's entry point on an STA
 * thread. 応答 and 確認 poll open forms with 200 ms WinForms timers and act on the first match.
 * Exceptions from those callbacks are kept in 失敗 and rethrown on the test thread. The assembly
 * attribute turns off parallel runs because all tests share the registry key, the file and 失敗.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace YmSendFile.Tests
{
    /// <summary>
    /// Main から起動した画面を、利用者と同じようにﾎﾞﾀﾝで操作します。
    /// 利用者のﾚｼﾞｽﾄﾘ値と送信ファイル情報.xmlは、各ﾃｽﾄの後で元に戻します。
    /// </summary>
    public abstract class 画面操作 : IDisposable
    {
        protected const string Key = @"Software\YmSendFile";
        protected static readonly string XmlFile = Path.Combine(Application.StartupPath, "送信ファイル情報.xml");
        /// <summary>
        /// Values as read, null when absent, so Dispose can tell whether to restore or delete them.
        /// </summary>
        private readonly object Port, Speed;
        private readonly byte[] Xml;
        /// <summary>
        /// Static because callbacks on the UI thread store the first exception here for 起動 to
        /// rethrow.
        /// </summary>
        private static Exception 失敗;

        protected 画面操作()
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(Key))
            {
                Port = regKey.GetValue("Port");
                Speed = regKey.GetValue("Speed");
            }
            if (File.Exists(XmlFile))
            {
                Xml = File.ReadAllBytes(XmlFile);
                // Deleted so a test sees no list unless it writes one.
                File.Delete(XmlFile);
            }
        }

        public void Dispose()
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(Key))
            {
                // With false, DeleteValue does not throw when the value is missing.
                if (Port == null) regKey.DeleteValue("Port", false); else regKey.SetValue("Port", Port);
                if (Speed == null) regKey.DeleteValue("Speed", false); else regKey.SetValue("Speed", Speed);
            }
            if (Xml != null) File.WriteAllBytes(XmlFile, Xml);
            else if (File.Exists(XmlFile)) File.Delete(XmlFile);
        }

        /// <summary>Main を起動し、表示された MainForm を操作してから閉じます。</summary>
        protected static void 起動(Action<Form> 操作)
        {
            // Cleared so a failure from an earlier test is not rethrown.
            失敗 = null;
            Thread thread = new Thread(() =>
            {
                // The timer is created on this thread and ticks once the entry point runs a
                // message loop here.
                応答(f => f.Name == "MainForm" && !f.IsDisposed, main =>
                {
                    操作(main);
                    main.Close();
                });
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
            });
            // WinForms forms and dialogs need an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(90)), "画面が閉じません");
            // Capture keeps the original stack trace when rethrowing.
            if (失敗 != null) ExceptionDispatchInfo.Capture(失敗).Throw();
        }

        /// <summary>条件に合うﾌｫｰﾑが開いたら操作します(ﾓｰﾀﾞﾙ画面、ﾒｯｾｰｼﾞﾎﾞｯｸｽへの応答)。</summary>
        protected static void 応答(Func<Form, bool> 条件, Action<Form> 操作)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (!条件(form)) continue;
                    // Disposed before acting so it fires once and cannot re-enter while 操作 opens
                    // further modal forms.
                    timer.Dispose();
                    try { 操作(form); }
                    catch (Exception ex) { if (失敗 == null) 失敗 = ex; form.Close(); }
                    return;
                }
            };
            timer.Start();
        }

        /// <summary>ﾒｯｾｰｼﾞﾎﾞｯｸｽが開いたら、その文言を渡して answer で閉じます。</summary>
        protected static void 確認(Action<string> 操作, DialogResult answer)
        {
            応答(f => f.GetType().Name == "MessageBoxForm", box =>
            {
                // Setting DialogResult on the modal box closes it with that answer; its text is
                // then read from the private field msgbox_text by reflection.
                box.DialogResult = answer;
                操作((string)box.GetType().GetField("msgbox_text",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
            });
        }

        protected static T 部品<T>(Control parent, string name) where T : Control
        {
            // Find also searches nested controls; [0] throws when no control has that name.
            return (T)parent.Controls.Find(name, true)[0];
        }

        protected static void 一覧作成(params string[][] rows)
        {
            DataTable table = new DataTable("Table1");
            table.Columns.Add("送信ファイル");
            table.Columns.Add("BHTファイル名");
            table.Columns.Add("フィールド情報");
            foreach (string[] row in rows) table.Rows.Add(row);
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(table);
            // Writes a table named Table1 with three columns, one row per string array.
            dataSet.WriteXml(XmlFile);
        }

        protected static void 保存された一覧は(params string[][] rows)
        {
            DataSet dataSet = new DataSet();
            dataSet.ReadXml(XmlFile);
            // Rows are compared in file order, each as an array of strings.
            Assert.Equal(rows, dataSet.Tables[0].Rows.Cast<DataRow>()
                .Select(row => row.ItemArray.Select(item => item.ToString()).ToArray()));
        }
    }
}
