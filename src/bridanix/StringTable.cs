using System.Collections.Generic;

namespace BridaNix
{
    #region StringTable - 页面用到的字符串表(SysInfo与MsgX共用，MsgX通过ProtectedText调用)。
    public static class StringTable
    {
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
        };

        private static readonly Dictionary<int, bool> flags = new Dictionary<int, bool>
        {
            #region SysInfo
            { 220, true },
            { 224, true },
            #endregion
        };

        public static string Get(int index)
        {
            return strings[index];
        }

        public static bool GetFlag(int index)
        {
            return flags[index];
        }
    }
    #endregion

    #region ProtectedText - StringTable的另一个名称。
    public static class ProtectedText
    {
        public static string Get(int index)
        {
            return StringTable.Get(index);
        }

        public static bool Check(int index)
        {
            return StringTable.GetFlag(index);
        }
    }
    #endregion
}
