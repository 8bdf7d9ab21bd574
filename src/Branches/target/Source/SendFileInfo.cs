using System;

namespace YmSendFileInfo
{
    /// <summary>
    /// 送信ﾌｧｲﾙ情報(送信ｷｭｰの1件分)
    /// </summary>
    public class SendFileInfo
    {
        public String FilePath;         // 送信ﾌｧｲﾙ(ﾌﾙﾊﾟｽ)
        public String BhtFileName;      // BHTﾌｧｲﾙ名
        public String BhtFileExt;       // BHTﾌｧｲﾙ拡張子
        public Int32 FileSize;          // ﾌｧｲﾙｻｲｽﾞ
        public String Field;            // ﾌｨｰﾙﾄﾞ情報(ﾌｨｰﾙﾄﾞ長をｶﾝﾏ区切り)
        public Int32 FldCount;          // ﾌｨｰﾙﾄﾞ数
        public Int32 RecSize;           // ﾚｺｰﾄﾞ長(CR+LF含む)
        public Int32 RecCount;          // ﾚｺｰﾄﾞ数
    }
}
