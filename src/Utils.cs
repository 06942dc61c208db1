/*
 * Collects page helpers for an ASP.NET WebForms site: startup-script registration for plain pages
 * and for UpdatePanel partial postbacks, plus department-tree walks over a DataTable and over
 * TreeView nodes. It also reads a template table through Data.Inquiry with instruction rows
 * prepended, computes HMAC-SHA1 signatures and compacts a date-time string. GetDepartmentList
 * recurses through parentid links and is reused by DepartmentIsInEditorDepartment. The TreeNode
 * helpers search or flatten controls already built on the page. The class holds no fields, so
 * instances carry no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Data;

namespace BridaNix
{
    public class Utils
    {
        #region WebMessageBox1(Page page, string values) - 窗口服务(后台无更新面板时用更新面板时用WebMessageBox2);
        public void WebMessageBox1(Page page, string values)
        {
            // The script is keyed by page type and a fixed key. ClientScriptManager ignores a
            // second registration with the same type and key, so only the first alert per request
            // appears.
            page.ClientScript.RegisterStartupScript(page.GetType(), "打开新窗口", "<script>alert('" + values + "')</script>");
        }
        #endregion

        #region WebMessageBox2(UpdatePanel up, string values) - 窗口服务
        public void WebMessageBox2(UpdatePanel updatePanel, string values)
        {
            // ScriptManager registration lets the alert also run after an UpdatePanel partial
            // postback. The last argument makes ScriptManager add the script tags.
            ScriptManager.RegisterStartupScript(updatePanel, updatePanel.GetType(), "打开新窗口", "alert('" + values + "')", true);
        }
        #endregion

        #region ScriptExecute1(System.Web.UI.Page page, string values) - 无更新面板
        public void ScriptExecute1(Page page, string values)
        {
            // Unlike WebMessageBox1, the caller's text is emitted as raw JavaScript. It uses a
            // separate key, so it does not clash with an alert on the same page.
            page.ClientScript.RegisterStartupScript(page.GetType(), "执行脚本", "<script type='text/javascript'> " + values + "</script>");
        }
        #endregion

        #region ScriptExecute2(System.Web.UI.UpdatePanel updatePanel, string values) - 有更新面板
        public void ScriptExecute2(UpdatePanel updatePanel, string values)
        {
            ScriptManager.RegisterStartupScript(updatePanel, updatePanel.GetType(), "执行脚本", values, true);
        }
        #endregion


        #region GetDepartmentList(string department, DataTable dtDepartment) - 从部门中得到以此部门开始及此部门以下的实体综合部门列表。
        /// <summary>
        /// 从部门中得到以此部门开始及此部门以下的实体综合部门列表。
        /// </summary>
        /// <param name="department">给定的部门</param>
        /// <param name="dtDepartment">传入的部门表</param>
        /// <returns>以此部门开始及此部门以下的实体综合部门列表。</returns>
        public List<string> GetDepartmentList(string department, DataTable dtDepartment)
        {
            List<string> department1List;
            string parentDepartment;
            DataView dvDepartment = new DataView(dtDepartment);

            department1List = new List<string>();
            department1List.Add(department);
            // The department must exist by name in the table, because Select returning no row
            // makes the [0] index throw. Its sdid becomes the parent key that its children carry
            // in parentid.
            parentDepartment = dtDepartment.Select("name='" + department + "'")[0]["sdid"].ToString();
            dvDepartment.RowFilter = "parentid=" + parentDepartment;
            // Each child is expanded recursively before the next one, giving a depth-first list
            // that starts with the given department. Example: A (sdid 1), B (parentid 1, sdid 2)
            // and C (parentid 2) yield A, B, C. A cycle in parentid links would recurse without
            // end.
            foreach (var subDepartmentList in dvDepartment.Cast<DataRowView>().Select(drvDepartment => GetDepartmentList(drvDepartment["name"].ToString(), dtDepartment)))
            {
                department1List.AddRange(subDepartmentList);
            }
            return department1List;
        }
        #endregion

        #region ListItemCollection GetDepartmentListItemCollection(TreeNode treeNode) - 把一定层级树的数据转成listitem。以便加入综合部门框下拉列表。
        public ListItemCollection GetDepartmentListItemCollection(TreeNode treeNode)
        {
            ListItemCollection li = new ListItemCollection();
            // The node itself comes first, then each child's own flattened list in turn, so the
            // items follow pre-order tree order.
            li.Add(new ListItem(treeNode.Text, treeNode.Value));
            ListItemCollection li2;
            for (int i = 0; i < treeNode.ChildNodes.Count; i++)
            {
                li2 = GetDepartmentListItemCollection(treeNode.ChildNodes[i]);
                for (int j = 0; j < li2.Count; j++)
                {
                    li.Add(li2[j]);
                }
            }
            return li;
        }
        #endregion

        #region 判断当前部门是不是给定部门的所有下级。DepartmentIsInEditorDepartment(string department, string editorDepartment, DataTable dtDepartment)
        /// <summary>
        /// 判断当前部门是不是给定部门的所有下级。
        /// </summary>
        /// <param name="department">当前部门</param>
        /// <param name="editorDepartment">给定部门</param>
        /// <param name="dtDepartment">部门表</param>
        /// <returns>是否包含</returns>
        public bool DepartmentIsInEditorDepartment(string department, string editorDepartment, DataTable dtDepartment)
        {
            List<string> editorDepartmentList;
            editorDepartmentList = GetDepartmentList(editorDepartment, dtDepartment);
            // The editor department's own name is in the list, so a department counts as inside
            // itself as well as inside any ancestor.
            return editorDepartmentList.Any(t => t == department);
        }
        #endregion

        #region 树形视图中查找所有节点名称中含有给定值的节点 - FindNodeByNodeText(string nodeText, IEnumerable nodeCollection)
        /// <summary>
        /// 索引节点数组中含有该值的节点
        /// </summary>
        /// <param name="nodeText">要搜索的值</param>
        /// <param name="nodeCollection">节点数组</param>
        /// <returns>含有该值的第一个匹配节点</returns>
        public TreeNode FindNodeByNodeText(string nodeText, IEnumerable nodeCollection)
        {
            TreeNode treeNode1;
            foreach (TreeNode treeNode2 in nodeCollection)
            {
                // The match is exact text equality, checked on a node before its children, so the
                // first hit in depth-first order wins. Null means no node in the whole subtree
                // matched.
                if (treeNode2.Text == nodeText)
                    return treeNode2;
                treeNode1 = FindNodeByNodeText(nodeText, treeNode2.ChildNodes);
                if (treeNode1 != null)
                    return treeNode1;
            }
            return null;
        } 
        #endregion

        #region 从树节点找节点集合中的(-1)成员。FindPreviousNode(TreeNode currentNode, TreeNodeCollection nodeCollection)
        /// <summary>
        /// 从给定节点集合中查找当前节点的前一个节点。
        /// </summary>
        /// <param name="currentNode">当前节点</param>
        /// <param name="nodeCollection">给定节点集合</param>
        /// <returns>查找到的节点</returns>
        public TreeNode FindPreviousNode(TreeNode currentNode, TreeNodeCollection nodeCollection)
        {
            for (int i = 0; i < nodeCollection.Count; i++)
            {
                // Nodes are compared by reference. Null comes back when the node is first in the
                // collection or absent from it.
                if (nodeCollection[i] == currentNode && i > 0)
                {
                    return nodeCollection[i - 1];
                }
            }
            return null;
        } 
        #endregion

        #region 从树节点找节点集合中的(+1)成员。 FindNextNode(TreeNode currentNode, TreeNodeCollection nodeCollection)
        /// <summary>
        /// 从给定节点集合中查找当前节点的后一个节点。
        /// </summary>
        /// <param name="currentNode">当前节点</param>
        /// <param name="nodeCollection">给定节点集合</param>
        /// <returns>查找到的节点</returns>
        public TreeNode FindNextNode(TreeNode currentNode, TreeNodeCollection nodeCollection)
        {
            for (int i = 0; i < nodeCollection.Count; i++)
            {
                // Null comes back when the node is last in the collection or not in it.
                if (nodeCollection[i] == currentNode && i < nodeCollection.Count - 1)
                {
                    return nodeCollection[i + 1];
                }
            }
            return null;
        } 
        #endregion

        #region 得到下载模板.GetDownloadTemplateTable(string templateName)
        public DataTable GetDownloadTemplateTable(string templateName)
        {
            string strCommand;
            DataTable excelTable;
            // The table name is the template name prefixed with an underscore. Rows are sorted by
            // Xh, which must also accept the text rows set below.
            strCommand = "SELECT * FROM [_" + templateName + "] ORDER BY Xh";
            excelTable = new Data().Inquiry(strCommand).Tables[0];
            // NewRow only creates a row with the table's schema, with every column except Xh left
            // at its default. The rows are attached by InsertAt below.
            DataRow dr1 = excelTable.NewRow();
            dr1.BeginEdit();
            dr1["Xh"] = "表头所有列源自该模板产生相应列，相应列头，除本行外工作表的所有行均被下载，";
            dr1.EndEdit();
            DataRow dr2 = excelTable.NewRow();
            dr2.BeginEdit();
            dr2["Xh"] = "除表头外的所有行均被下载";
            dr2.EndEdit();
            DataRow dr3 = excelTable.NewRow();
            dr3.BeginEdit();
            dr3["Xh"] = "单一表格专用工作表名称是Sheet1";
            dr3.EndEdit();
            DataRow dr4 = excelTable.NewRow();
            dr4.BeginEdit();
            dr4["Xh"] = "兼容表格专用工作表名称来自该表被查询的办公室工号的人员姓名";
            dr4.EndEdit();
            DataRow dr5 = excelTable.NewRow();
            dr5.BeginEdit();
            dr5["Xh"] = "#1130;#923;#760;#788;#190";
            dr5.EndEdit();
            // Inserting at positions 0 to 4 in turn puts the five instruction rows above all
            // template rows, in the order they were created.
            excelTable.Rows.InsertAt(dr1, 0);
            excelTable.Rows.InsertAt(dr2, 1);
            excelTable.Rows.InsertAt(dr3, 2);
            excelTable.Rows.InsertAt(dr4, 3);
            excelTable.Rows.InsertAt(dr5, 4);
            return excelTable;
        }
        #endregion

        #region 根据签名字符串算出签名。GetSign(string source, string secret)
        /// <summary>
        /// 根据签名字符串算出签名。
        /// </summary>
        /// <param name="source">加密数据</param>
        /// <param name="secret">密钥</param>
        /// <returns>签名</returns>
        public string GetSign(string source, string secret)
        {
            Byte[] keyBytes = Encoding.GetEncoding("UTF-8").GetBytes(secret);
            using (HMACSHA1 myHmacsha1 = new HMACSHA1(keyBytes))
            {
                // The return value of ComputeHash is ignored because the Hash property holds the
                // same 20-byte HMAC-SHA1 result. Base64 turns it into a 28-character string.
                myHmacsha1.ComputeHash(Encoding.GetEncoding("UTF-8").GetBytes(source));
                Byte[] hash = myHmacsha1.Hash;
                return Convert.ToBase64String(hash);
            }
        } 
        #endregion

        #region GetSign(string source) - 已设计好密钥的最简函数调用。
        /// <summary>
        /// 已设计好密钥的最简函数调用。
        /// </summary>
        /// <param name="source">加密数据</param>
        /// <returns>签名</returns>
        public string GetSign(string source)
        {
            // Every call uses one fixed key, so signatures from this overload match only others
            // made with the same key.
            return GetSign(source, "YOUR_SIGN_SECRET");
        }
        #endregion

        #region 日期[0000-00-00 00:00]转[00000000000000]。GetTimeString(string dataTime)
        /// <summary>
        /// 日期[0000-00-00 00:00]转[00000000000000]。
        /// </summary>
        /// <param name="dataTime"></param>
        /// <returns></returns>
        public string GetTimeString(string dataTime)
        {
            // Removals run from the highest index down, so earlier removals do not shift later
            // positions. For example, "yyyy-MM-dd HH:mm:ss" loses the characters at 16, 13, 10, 7
            // and 4 and becomes "yyyyMMddHHmmss". Input shorter than 17 characters throws
            // ArgumentOutOfRangeException.
            return dataTime.Remove(16, 1).Remove(13, 1).Remove(10, 1).Remove(7, 1).Remove(4, 1);
        }
        #endregion
    }
}
