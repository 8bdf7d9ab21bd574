/*
 * Starts the app: reads the serial port and speed last saved under the current user's registry
 * key, picks a port from those currently available, and opens the main form. The form is given the
 * key path, the port list, the chosen port, the speed and the startup folder.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.Win32;

namespace YmSendFile
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            String k = @"Software\YmSendFile";              // 当アプリケーションのRegistryKey
            String[] pa = SerialPort.GetPortNames();        // 使用可能な通信ポートのリスト
            String cp = "";                                 // 通信ポート
            Int32 s = 460800;                               // 通信速度

            //	前回の通信ﾎﾟｰﾄ、通信速度を取得
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(k);
            // On a first run the key is absent, so the port stays empty and the speed stays at
            // 460800.
            if (regKey != null)
            {
                cp = regKey.GetValue("Port", "").ToString();
                s = Convert.ToInt32(regKey.GetValue("Speed", 460800));
                regKey.Close();
            }
            // With no ports present, any saved port is dropped. If nothing was saved, the first
            // listed port is used. A saved port is not checked against the list.
            if (pa.Length < 1) cp = "";
            else if (String.IsNullOrEmpty(cp)) cp = pa[0];

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(k, pa, cp, s, Application.StartupPath));
        }
    }
}
