/*
 * Maps fixed integer keys to the text the pages use, such as messages, control ids, column names,
 * a date format and pieces of SQL, and keeps a separate set of boolean flags. Callers read them
 * through Get and GetFlag directly or through ProtectedText, which only forwards.
 */
using System.Collections.Generic;

namespace BridaNix
{
    #region StringTable - 页面用到的字符串表(SysInfo与MsgX共用，MsgX通过ProtectedText调用)。
    public static class StringTable
    {
        /// <summary>
        /// Some entries are pieces of one statement and only make sense when concatenated around a
        /// value, e.g. 15026 and 7944 enclose the announcement text, and 8890, 8956 and 8998
        /// surround the feedback, its time and the ID, so the quotes in one piece must match its
        /// partner. Entries 15158 and 15118 are also read by LicenseCheck.GetData as the license
        /// folder and file extension.
        /// </summary>
        private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
        {
            #region 共用
            { 198, "重复刷新页面，速度过快。<br />重复刷新页面是数据库访问频率加快，速度过快是前端点击过快。<br />请稍候再做请求。" },
            { 2256, "Power" },
            #endregion

            #region SysInfo
            { 3126, "text" },
            { 7944, "' where item='announcement'" },
            { 12366, "请选择注册文件" },
            { 15008, "TextAreaAnnouncement" },
            { 15026, "update additional set text='" },
            { 15100, "公告已保存" },
            { 15118, ".lic" },
            { 15138, "注册文件格式不正确，请选择.lic文件" },
            { 15158, "license/" },
            { 15172, "注册文件已上传" },
            { 15238, "select text from additional where item='announcement'" },
            { 15306, "已激活" },
            { 15316, "CompanyName" },
            { 15334, "未激活，试用期剩余" },
            { 15350, "天" },
            #endregion
            #region MsgX
            { 192, "'" },
            { 1880, "')" },
            { 1976, "ID" },
            { 2766, "CheckBoxSelect" },
            { 2798, "请选择要删除的留言" },
            { 2822, "DropDownListGo" },
            { 2854, "DropDownListPageSize" },
            { 2898, "CheckBoxSelectAll" },
            { 3200, "1" },
            { 3224, "0" },
            { 3300, "workNumber" },
            { 3324, "department" },
            { 3734, "yyyy-MM-dd HH:mm:ss" },
            { 7608, "Name" },
            { 7628, "staffDataTable" },
            { 7976, "ID=" },
            { 8070, "2" },
            { 8518, "3" },
            { 8524, "messageDataTable" },
            { 8562, " = '" },
            { 8574, "UPDATE message SET adminDeleted=1 WHERE ID=" },
            { 8666, "DELETE FROM message WHERE ID=" },
            { 8732, "LinkButtonView" },
            { 8764, "查看" },
            { 8772, "..." },
            { 8782, "&nbsp;" },
            { 8798, "messageTime" },
            { 8824, "message" },
            { 8842, "feedbackTime" },
            { 8870, "feedback" },
            { 8890, "UPDATE message SET feedback='" },
            { 8956, "', feedbackTime='" },
            { 8998, "' WHERE ID=" },
            { 9028, "SELECT MAX(ID) FROM message" },
            { 9086, "INSERT INTO message (ID, userID, messageTime, message) VALUES (" },
            { 9218, ", " },
            { 9226, ", '" },
            { 9236, "', '" },
            { 9248, "bootstrap.Modal.getOrCreateInstance(document.getElementById('PanelAddMessage')).hide();" },
            { 9322, "留言已保存" },
            { 9340, "SELECT ID, workNumber, Name, department, messageTime, message, feedbackTime, feedback FROM R_Message" },
            { 9768, " WHERE adminDeleted=0" },
            { 9816, " WHERE userID=" },
            { 9858, " AND (feedback IS NULL OR feedback='')" },
            { 9974, " AND feedback<>''" },
            { 10098, " ORDER BY ID DESC" },
            #endregion
        };

        /// <summary>
        /// These are read through GetFlag or ProtectedText.Check; none of these keys is also a key
        /// in the string table.
        /// </summary>
        private static readonly Dictionary<int, bool> flags = new Dictionary<int, bool>
        {
            #region SysInfo
            { 220, true },
            { 224, true },
            #endregion
            #region MsgX
            { 72, true },
            { 76, true },
            { 80, true },
            { 84, true },
            { 88, false },
            { 92, true },
            { 96, false },
            { 100, false },
            #endregion
        };

        public static string Get(int index)
        {
            // The indexer throws KeyNotFoundException for a key that is not listed, so a mistyped
            // key fails at the call instead of giving null or an empty string.
            return strings[index];
        }

        public static bool GetFlag(int index)
        {
            // An unlisted flag key throws the same way instead of reading as false.
            return flags[index];
        }
    }
    #endregion

    #region ProtectedText - StringTable的另一个名称。
    public static class ProtectedText
    {
        public static string Get(int index)
        {
            // Forwards unchanged, so an edit to a StringTable entry reaches callers of either
            // class.
            return StringTable.Get(index);
        }

        public static bool Check(int index)
        {
            return StringTable.GetFlag(index);
        }
    }
    #endregion
}
