/*
 * Maintains a tree of templates and, for the selected template, a grid of its wesfield test-point
 * rows. Page_Load builds the tree from joined template and setValue rows, selects the first
 * template and caches its rows in ViewState["Data"], which most grid handlers rebind from instead
 * of querying again. Each grid change is written to the database with concatenated SQL, with text
 * quoted through EscapeSql and ids passed through ToSqlInteger, and the cached table is then
 * patched so the grid matches without a reload. Tree handlers add, rename, delete and reorder
 * templates; reordering swaps two tmplOrder values and rebuilds the whole tree. Templates are
 * matched to their wesfield rows by the node's text, not by prjID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace BridaNix
{
    public partial class Tmpl : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            // On postback the tree nodes and the cached table already survive in view state, so
            // running the build again would add every node a second time.
            if (IsPostBack) return;

            Auth auth = new Auth();
            // A null table ends the load here, leaving the tree and grid unbuilt.
            DataTable dt = auth.GetValidatedStaffTable();
            if (dt == null)
            {
                return;
            }
            // Only the first row's flag is read, and the cast needs the column to hold an Int32.
            int flag = (int)dt.Rows[0]["flag"];
            if (flag != 1)
            {
                // For any flag other than 1, a script sets the textUsrFlag element in the opener's
                // parent document to '1'.
                Response.Write("<script>opener.parent.document.getElementById('textUsrFlag').value='1';</script>");
            }

            // Starting at parentId 0 makes rows with parentID 0 the roots; the query orders rows
            // by tmplOrder, and the unsorted DataView in LoadTreeView keeps that order among
            // siblings.
            LoadTreeView(0, null, new Data().Inquiry("select s.prjID,s.itemName,t.parentID from template t, setValue s where t.prjID=s.prjID and s.gpsID='gtemplateConfigValue' order by t.tmplOrder").Tables[0]);
            // The first root acts as a fixed container; the templates a user picks are its child
            // nodes.
            TreeViewTemplate.Nodes[0].SelectAction = TreeNodeSelectAction.None;
            // With no templates nothing is selected and the grid stays unbound.
            if (TreeViewTemplate.Nodes[0].ChildNodes.Count == 0) return;
            // Selecting in code does not raise SelectedNodeChanged, so the grid is loaded
            // explicitly just below.
            TreeViewTemplate.Nodes[0].ChildNodes[0].Select();
            // 显示模板中监测点信息
            ViewState["Data"] = GetGtemplateTable(TreeViewTemplate.SelectedNode.Text);
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();
        }



        /// <summary>
        /// Each selection queries the database again and replaces the cached table, which discards
        /// any earlier filter.
        /// </summary>
        protected void TreeViewTemplate_SelectedNodeChanged(object sender, EventArgs e)
        {
            ViewState["Data"] = GetGtemplateTable(TreeViewTemplate.SelectedNode.Text);
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();
        }




        protected void ButtonQuery_Click(object sender, EventArgs e)
        {

            // The table is re-read first so a new filter applies to all rows rather than to the
            // last filtered result; a quote typed as a'b becomes the filter value 'a''b'.
            ViewState["Data"] = GetGtemplateTable(TreeViewTemplate.SelectedNode.Text);
            ((DataTable)ViewState["Data"]).DefaultView.RowFilter = DropDownListQuery.SelectedValue + "='" + TextBoxQuery.Text.Replace("'", "''") + "'";
            // ToTable copies only the matching rows, so the cache, and every later add, edit and
            // page change, works on the filtered set.
            ViewState["Data"] = (ViewState["Data"] as DataTable).DefaultView.ToTable();
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();

        }

        protected void ButtonAddWesField_Click(object sender, EventArgs e)
        {

            // The blank row goes into a copy, so the cache stays unchanged and a cancel only has
            // to rebind from it.
            DataTable dt = ((DataTable)ViewState["Data"]).Copy();
            // The new row's empty 检测点ID is how ButtonDelete_Click and
            // GridViewWesField_PageIndexChanging recognise an unsaved row.
            dt.Rows.Add(dt.NewRow());
            GridViewWesField.DataSource = dt;
            GridViewWesField.DataBind();
            // The first bind fixes PageCount with the extra row counted, so the last page is the
            // one holding it.
            GridViewWesField.PageIndex = GridViewWesField.PageCount - 1;
            // Rebinding after moving the page makes Rows hold the rows of that last page.
            GridViewWesField.DataSource = dt;
            GridViewWesField.DataBind();
            // The blank row is appended at the end, so it is the last row shown on the last page.
            int index = GridViewWesField.Rows.Count - 1;
            GridViewWesField.EditIndex = index;
            GridViewWesField.DataSource = dt;
            // The third bind renders that row with edit TextBoxes.
            GridViewWesField.DataBind();
            // Cell 5 holds the command links; swapping them routes the save to
            // LinkButtonAddOk_Click instead of GridViewWesField_RowUpdating.
            GridViewWesField.Rows[index].Cells[5].FindControl("LinkButtonEdit").Visible = false;
            GridViewWesField.Rows[index].Cells[5].FindControl("LinkButtonDelete").Visible = false;
            GridViewWesField.Rows[index].Cells[5].FindControl("LinkButtonAddOk").Visible = true;
            GridViewWesField.Rows[index].Cells[5].FindControl("LinkButtonAddCancel").Visible = true;

        }

        protected void LinkButtonAddOk_Click(object sender, EventArgs e)
        {

            DataTable dt = new Data().Inquiry("select max(gtID) as ID from wesfield").Tables[0];
            // An empty table yields DBNull, whose text is "", so numbering starts at 1; a current
            // maximum of 41 gives 42.
            int index = dt.Rows[0][0].ToString() == "" ? 1 : (int)dt.Rows[0][0] + 1; //设置索引为数据库中最大索引值+1
            string tmplID = TreeViewTemplate.SelectedNode.Text; //获取模板编号
            // ToSqlInteger throws if the node value is not an integer, before any insert runs.
            string prjID = ToSqlInteger(TreeViewTemplate.SelectedValue); //获取模板对应的监测项编号
            // EditIndex counts rows within the current page, which matches how Rows is indexed.
            int editIndex = GridViewWesField.EditIndex; // 检测点编辑行
            // In edit mode a bound field's first control is its generated TextBox.
            string testPoint = ((TextBox)(GridViewWesField.Rows[editIndex].Cells[2].Controls[0])).Text; //检测点名称
            if (!CheckNewTestPoint(testPoint, tmplID)) return; //检查数据库中是否存在同编号同名称的检测点
            int testType = ((CheckBox)(GridViewWesField.Rows[editIndex].Cells[3].FindControl("CheckBoxType"))).Checked ? 1 : 0; //检测点类型
            int testSort;
            try
            {
                // int.Parse rejects empty, non-numeric or out-of-range text; the catch shows the
                // parser's message and nothing is written.
                testSort = int.Parse(((TextBox)(GridViewWesField.Rows[editIndex].Cells[4].Controls[0])).Text); //检测点排序
            }
            catch (Exception ex)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "排序号不封合要求：" + ex.Message);
                return;
            }
            //更新数据库
            string gsql = "insert into wesfield(检测点ID,tmplID,检测点名称,是否考核项目,顺序号) values(" + index + ",'" + EscapeSql(tmplID) + "','" + EscapeSql(testPoint) + "'," + testType + "," + testSort + ")";
            // The inserted row stores the node's text as tmplID, which GetGtemplateTable later
            // matches on.
            new Data().Edit(gsql);
            // num in the template row counts its test points and is raised by one per insert.
            string csql = "update template set num=num+1 where prjID=" + prjID + " and " + index + ">0";
            new Data().Edit(csql);
            // 显示模板中监测点信息
            DataRow dr = ((DataTable)ViewState["Data"]).NewRow();
            // The row is built from the cached table's schema and appended at the end, so it shows
            // out of 顺序号 order until the table is next read from the database.
            dr.BeginEdit();
            dr["检测点ID"] = index;
            dr["tmplID"] = tmplID;
            dr["检测点名称"] = testPoint;
            dr["是否考核项目"] = testType;
            dr["顺序号"] = testSort;
            dr.EndEdit();
            ((DataTable)ViewState["Data"]).Rows.Add(dr);
            // Binding to the cache drops the blank copy made by ButtonAddWesField_Click, since the
            // cache now holds the saved row instead.
            GridViewWesField.EditIndex = -1;
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();

        }

        protected void LinkButtonAddCancel_Click(object sender, EventArgs e)
        {

            // The blank row existed only in the copy, so rebinding from the cache removes it.
            GridViewWesField.EditIndex = -1;
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();

        }

        protected void ButtonDelete_Click(object sender, EventArgs e)
        {

            string prjID = ToSqlInteger(TreeViewTemplate.SelectedValue);

            // flag turns true for any checked row, even an unsaved one that is then skipped, so
            // the warning shows only when nothing is ticked.
            bool flag = false;
            for (int i = 0; i < GridViewWesField.Rows.Count; i++)
            {
                // Only rows on the current page are visited; ticks on other pages are not kept.
                CheckBox chk = (CheckBox)GridViewWesField.Rows[i].FindControl("check");
                if (chk.Checked)
                {
                    flag = true;
                    // DataKeys is indexed like Rows, by position within the current page.
                    string gtID = GridViewWesField.DataKeys[i]["检测点ID"].ToString();

                    if (string.Empty == gtID) continue; //新增行未提交
                    gtID = ToSqlInteger(gtID);
                    new Data().Edit("delete wesfield where gtID=" + gtID);
                    // The count is lowered once per deleted row and never below zero.
                    new Data().Edit("update template set num=num-1 where prjID=" + prjID + " and num>0 and " + gtID + ">0");
                    ((DataTable)ViewState["Data"]).Rows.Remove(((DataTable)ViewState["Data"]).Select("检测点ID=" + gtID)[0]);
                }

            }
            // The warning returns before rebinding; when boxes were ticked the rebind at the end
            // shows the patched cache.
            if (flag == false)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "没有选择监测点！");
                return;
            }

            // 显示模板中监测点信息
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();

        }


        protected void ButtonDownloadTemplate_Click(object sender, EventArgs e)
        {

            // The template is identified by node text, the same key wesfield rows carry.
            string tmplID = TreeViewTemplate.SelectedNode.Text;
            new Data().WesField2Excel(new Utils().GetDownloadTemplateTable(tmplID), "WgWesFieldData");

        }


        protected void GridViewWesField_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // A new EditIndex only shows after the grid is rebound, here from the cache.
            GridViewWesField.EditIndex = e.NewEditIndex;
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();
        }

        protected void GridViewWesField_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {

            string testPoint = ((TextBox)(GridViewWesField.Rows[e.RowIndex].Cells[2].Controls[0])).Text; //检测点名称
            // The key comes from DataKeys rather than a cell, so it is the stored id even while
            // the row's cells are being edited.
            string gtIndex = ToSqlInteger(GridViewWesField.DataKeys[e.RowIndex]["检测点ID"].ToString());  //检测点ID
            string tmplID = GridViewWesField.DataKeys[e.RowIndex]["tmplID"].ToString();  //模板编号
            // The duplicate check leaves out this row's own id, so keeping the same name passes.
            if (!CheckEditedTestPoint(testPoint, tmplID, gtIndex)) return; //检查数据库中是否存在同编号同名称的检测点
            int testType = ((CheckBox)(GridViewWesField.Rows[e.RowIndex].Cells[3].FindControl("CheckBoxType"))).Checked ? 1 : 0; //检测点类型
            int testSort;
            try
            {
                // As when adding, text that does not parse aborts the update with the parser's
                // message.
                testSort = int.Parse(((TextBox)(GridViewWesField.Rows[e.RowIndex].Cells[4].Controls[0])).Text); //检测点排序
            }
            catch (Exception ex)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "排序号不封合要求：" + ex.Message);
                return;

            }
            // Only name, 是否考核项目 and 顺序号 change; 检测点ID and tmplID stay as they were.
            string sql = "update wesfield set 检测点名称 = '" + EscapeSql(testPoint) + "',是否考核项目 =" + testType + ",顺序号 = " + testSort + " where 检测点ID = " + gtIndex;
            new Data().Edit(sql);
            // The cached row with the same id is patched in place, so the grid updates without a
            // query; Select with an expression such as 检测点ID=42 finds it.
            DataRow dr = ((DataTable)ViewState["Data"]).Select("检测点ID=" + gtIndex)[0];
            dr.BeginEdit();
            dr["检测点名称"] = testPoint;
            dr["是否考核项目"] = testType;
            dr["顺序号"] = testSort;
            dr.EndEdit();
            GridViewWesField.EditIndex = -1;
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();

        }

        protected void GridViewWesField_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Leaving edit mode takes a rebind from the cache to restore the read-only row.
            GridViewWesField.EditIndex = -1;
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();
        }

        protected void CheckBoxSelectAll_CheckedChanged(object sender, EventArgs e)
        {

            // The header box's state is copied to every row box on the current page.
            CheckBox chkAllCheckBox = (CheckBox)GridViewWesField.HeaderRow.FindControl("checkall");
            for (int i = 0; i < GridViewWesField.Rows.Count; i++)
            {
                CheckBox chk = (CheckBox)GridViewWesField.Rows[i].FindControl("check");
                chk.Checked = chkAllCheckBox.Checked;
            }

        }

        protected void CheckBoxSelect_CheckedChanged(object sender, EventArgs e)
        {

            // The header box ends up checked only when every row on the page is checked; with no
            // rows flag stays true and it is checked.
            CheckBox chkAllCheckBox = (CheckBox)GridViewWesField.HeaderRow.FindControl("checkall");
            bool flag = true;
            for (int i = 0; i < GridViewWesField.Rows.Count; i++)
            {
                CheckBox chk = (CheckBox)GridViewWesField.Rows[i].FindControl("check");
                flag &= chk.Checked;
            }
            chkAllCheckBox.Checked = flag;

        }


        protected void GridViewWesField_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {

            int index = GridViewWesField.EditIndex;
            // While an unsaved blank row is in edit mode, a move to the last page is ignored.
            if (index != -1 && index < GridViewWesField.DataKeys.Count && GridViewWesField.DataKeys[index]["检测点ID"].ToString() == "" && e.NewPageIndex == (GridViewWesField.PageCount - 1))
                return;
            // Page numbers outside 0 to PageCount-1 are ignored.
            if (e.NewPageIndex < 0 || e.NewPageIndex >= GridViewWesField.PageCount)
                return;
            GridViewWesField.PageIndex = e.NewPageIndex;
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();

        }

        protected void DropDownListGo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list holds pages 1 to PageCount in order, so SelectedIndex is the zero-based
            // page; choosing "3" gives index 2.
            DropDownList ddl = (DropDownList)GridViewWesField.BottomPagerRow.FindControl("DropDownListPageIndex");
            GridViewWesField.PageIndex = ddl.SelectedIndex;
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();

        }

        protected void DropDownListPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddl = (DropDownList)GridViewWesField.BottomPagerRow.FindControl("DropDownListPageSize");
            // PageIndex is left as it was when the page size changes.
            GridViewWesField.PageSize = int.Parse(ddl.SelectedValue);
            GridViewWesField.DataSource = ViewState["Data"];
            GridViewWesField.DataBind();

        }

        protected void GridViewWesField_DataBound(object sender, EventArgs e)
        {

            // With paging off or no pager row created there is nothing to fill.
            if (GridViewWesField.BottomPagerRow == null) return;
            // GridView hides the pager row when there is only one page; forcing it visible keeps
            // the page-size list reachable.
            GridViewWesField.BottomPagerRow.Visible = true;
            DropDownList ddl = (DropDownList)GridViewWesField.BottomPagerRow.FindControl("DropDownListPageIndex");
            // The pager row is created anew on each bind, so the page list is refilled every time
            // and marks the current page.
            for (int i = 0; i < GridViewWesField.PageCount; i++)
            {

                int intPageNumber = i + 1;
                ListItem lstItem = new ListItem(intPageNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (i == GridViewWesField.PageIndex)
                    lstItem.Selected = true;
                ddl.Items.Add(lstItem);
            }
            DropDownList ddlPageSize = (DropDownList)GridViewWesField.BottomPagerRow.FindControl("DropDownListPageSize");
            // Setting SelectedValue throws unless the current PageSize is one of the list's
            // values.
            ddlPageSize.SelectedValue = GridViewWesField.PageSize.ToString(System.Globalization.CultureInfo.InvariantCulture);

        }

        protected void GridViewWesField_RowDataBound(object sender, GridViewRowEventArgs e)
        {

            // Only rows in edit mode, plain or alternate, get widened boxes.
            if (e.Row.RowState != (DataControlRowState.Alternate | DataControlRowState.Edit) && e.Row.RowState != DataControlRowState.Edit)
                return;
            for (int i = 0; i < e.Row.Cells.Count; i++)
            {
                // Cells without child controls cannot hold a generated TextBox, so they are
                // skipped.
                if (e.Row.Cells[i].Controls.Count == 0) continue;
                TextBox txt = e.Row.Cells[i].Controls[0] as TextBox;
                if (txt != null)
                {
                    // Column 2 holds the point name and column 4 the order number, matching the
                    // cells read when saving.
                    switch (i)
                    {
                        case 2:
                            txt.Width = Unit.Pixel(190);
                            break;
                        case 4:
                            txt.Width = Unit.Pixel(90);
                            break;
                        default:
                            break;
                    }
                }

            }

        }

        protected void LinkButtonAddTemplate_Click(object sender, EventArgs e)
        {
            // The message from an earlier attempt is hidden so the dialog opens without it.
            addTemplateMessage.Style.Add("visibility", "hidden");
        }

        protected void LinkButtonEditNode_Click(object sender, EventArgs e)
        {
            editNodeMessage.Style.Add("visibility", "hidden");
            // The edit box is prefilled with the selected template's current name.
            textEditNode.Value = TreeViewTemplate.SelectedNode.Text;
        }

        protected void ButtonAddTemplateOk_Click(object sender, EventArgs e)
        {

            DataTable dt1 = new Data().Inquiry("select max(prjID) as ID from setValue where gpsID='gtemplateConfigValue'").Tables[0];
            DataTable dt2 = new Data().Inquiry("select max(tmplID) as ID from template").Tables[0];
            // Both ids are the current maximum plus one, or 1 on an empty table.
            int prjID = dt1.Rows[0][0].ToString() == "" ? 1 : (int)dt1.Rows[0][0] + 1;
            int tmplID = dt2.Rows[0][0].ToString() == "" ? 1 : (int)dt2.Rows[0][0] + 1;
            // An empty or existing name stops here, and CheckTemplateName shows the reason in the
            // dialog.
            if (!CheckTemplateName(textTemplate.Value)) return; //检查数据库中是否存在监测项目名称
            string sSql1 = "insert into setValue(prjID,remark,gpsID,itemName,itemValue,itemGPara,setType)" +
                        "values('" + prjID + "'," + "null" + ",'gtemplateConfigValue'," + "'" + EscapeSql(textTemplate.Value) + "'," + tmplID + ",'int','sys')";
            // The setValue row carries the name as itemName and the new tmplID as itemValue, keyed
            // by the new prjID.
            new Data().Edit(sSql1);
            string sSql2 = "insert into template(prjID,reportRemark,num)" +
                        "values(" + prjID + ",'',0)";
            // The template row starts with num 0, since the new template has no test points yet.
            new Data().Edit(sSql2);


            TreeNode node;
            node = new TreeNode();
            node.Text = textTemplate.Value;
            node.Value = prjID.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The node goes under the first root without reloading the tree; its value is the
            // prjID, as LoadTreeView sets it.
            TreeViewTemplate.Nodes[0].ChildNodes.Add(node);
            addTemplateCheck.Src = "image/correct.png";
            addTemplateTips.InnerText = "监测项目添加成功！";
            addTemplateMessage.Attributes.Add("class", "alert-success");
            addTemplateMessage.Style.Add("visibility", "visible");

        }

        protected void ButtonEditNodeOk_Click(object sender, EventArgs e)
        {

            TreeNode node = TreeViewTemplate.SelectedNode;
            string nodeText = textEditNode.Value;
            string nodeValue = ToSqlInteger(TreeViewTemplate.SelectedValue);
            // CheckNodeName leaves out this node's own prjID, so saving an unchanged name passes.
            if (!CheckNodeName(nodeText, nodeValue)) return;
            string bSql = "update setValue set itemName = '" + EscapeSql(nodeText) + "' where prjID = " + nodeValue;
            // Only setValue.itemName is changed; wesfield rows keep the template name they were
            // saved with in tmplID.
            new Data().Edit(bSql);
            node.Text = nodeText;
            editNodeCheck.Src = "image/correct.png";
            editNodeTips.InnerText = "监测警告成功修改！";
            editNodeMessage.Attributes.Add("class", "alert-success");
            editNodeMessage.Style.Add("visibility", "visible");

        }

        protected void LinkButtonDeleteNode_Click(object sender, EventArgs e)
        {

            TreeNode node = TreeViewTemplate.SelectedNode; // 删除当前选中的节点
            // The root container holds every template and cannot be deleted.
            if (node == TreeViewTemplate.Nodes[0])
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "当前选中项为根节点，不允许删除！");
                return;
            }
            // Files and database objects go first, while the node's text and value are still at
            // hand.
            DeleteGaTable(node.Text, node.Value);
            TreeNode pNode = node.Parent;
            // The previous sibling is looked up before removal, since afterwards the node is no
            // longer in the collection.
            TreeNode preNode = new Utils().FindPreviousNode(node, pNode != null ? pNode.ChildNodes : TreeViewTemplate.Nodes);
            if (pNode == null) //父节点为根节点
            {
                TreeViewTemplate.Nodes.Remove(node);
            }
            else // 一般情况
            {
                pNode.ChildNodes.Remove(node);
            }
            // Selection falls back to the parent when the deleted node was first; Select does not
            // raise SelectedNodeChanged, so the grid keeps its current rows.
            if (preNode == null)
            {
                pNode.Select();
            }
            else
            {
                preNode.Select();
            }

        }

        protected void LinkButtonUpNode_Click(object sender, EventArgs e)
        {

            TreeNode node = TreeViewTemplate.SelectedNode;
            // With no previous sibling the node is already first and nothing changes.
            TreeNode preNode = new Utils().FindPreviousNode(node, node.Parent == null ? TreeViewTemplate.Nodes : node.Parent.ChildNodes);
            if (preNode == null) return;
            string nodeID = ToSqlInteger(node.Value);
            string preNodeID = ToSqlInteger(preNode.Value);
            // The two tmplOrder values are swapped; if the node has 5 and its predecessor 3, the
            // node gets 3 and the predecessor 5.
            object tempNode1 = new Data().Inquiry("select tmplOrder from template where prjID=" + nodeID).Tables[0].Rows[0][0];
            object tempNode2 = new Data().Inquiry("select tmplOrder from template where prjID=" + preNodeID).Tables[0].Rows[0][0];
            string s1 = "update template set tmplOrder=" + tempNode2 + " where prjID = " + nodeID;
            new Data().Edit(s1);
            string s2 = "update template set tmplOrder=" + tempNode1 + " where prjID = " + preNodeID;
            new Data().Edit(s2);
            // The tree is cleared and rebuilt from the database, so the new tmplOrder sets the
            // order.
            TreeViewTemplate.Nodes.Clear();
            LoadTreeView(0, null, new Data().Inquiry("select s.prjID,s.itemName,t.parentID from template t, setValue s where t.prjID=s.prjID and s.gpsID='gtemplateConfigValue' order by t.tmplOrder").Tables[0]);
            TreeViewTemplate.ExpandAll();
            // The moved node is found again by text, which depends on template names being unique,
            // as CheckTemplateName and CheckNodeName enforce.
            new Utils().FindNodeByNodeText(node.Text, TreeViewTemplate.Nodes).Select();

        }

        protected void LinkButtonDownNode_Click(object sender, EventArgs e)
        {

            TreeNode node = TreeViewTemplate.SelectedNode;
            // Mirrors the move up, swapping tmplOrder with the next sibling; a last node has none
            // and returns.
            TreeNode nextNode = new Utils().FindNextNode(node, node.Parent == null ? TreeViewTemplate.Nodes : node.Parent.ChildNodes);
            if (nextNode == null) return;
            string nodeID = ToSqlInteger(node.Value);
            string nextNodeID = ToSqlInteger(nextNode.Value);
            object tempNode1 = new Data().Inquiry("select tmplOrder from template where prjID=" + nodeID).Tables[0].Rows[0][0];
            object tempNode2 = new Data().Inquiry("select tmplOrder from template where prjID=" + nextNodeID).Tables[0].Rows[0][0];
            string s1 = "update template set tmplOrder=" + tempNode2 + " where prjID = " + nodeID;
            new Data().Edit(s1);
            string s2 = "update template set tmplOrder=" + tempNode1 + " where prjID = " + nextNodeID;
            new Data().Edit(s2);
            TreeViewTemplate.Nodes.Clear();
            LoadTreeView(0, null, new Data().Inquiry("select s.prjID,s.itemName,t.parentID from template t, setValue s where t.prjID=s.prjID and s.gpsID='gtemplateConfigValue' order by t.tmplOrder").Tables[0]);
            TreeViewTemplate.ExpandAll();
            new Utils().FindNodeByNodeText(node.Text, TreeViewTemplate.Nodes).Select();

        }


        /// <summary>
        /// Adds each row whose parentID equals parentId, then recurses with that row's prjID as the
        /// new parent; rows (1,A,0) and (2,B,1) give root A holding B. The parentID links must form
        /// a tree for the recursion to end.
        /// </summary>
        private void LoadTreeView(int parentId, TreeNode parentNode, DataTable originTable)
        {

            DataView dv = new DataView(originTable);
            dv.RowFilter = "parentID=" + parentId.ToString();
            foreach (DataRowView drv in dv)
            {

                TreeNode childNode = new TreeNode();
                childNode.Text = drv["itemName"].ToString();
                childNode.Value = drv["prjID"].ToString();
                if (parentNode == null)
                    TreeViewTemplate.Nodes.Add(childNode);
                else
                    parentNode.ChildNodes.Add(childNode);
                LoadTreeView(int.Parse(drv["prjID"].ToString()), childNode, originTable);
            }

        }

        private void DeleteGaTable(string nodeText, string nodeValue)
        {

            // Each of the template's wesfield rows has a fillTime that names its log files.
            DataTable dt = new Data().Inquiry("select fillTime from wesfield where tmplID='" + EscapeSql(nodeText) + "'").Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The time is formatted as yyyy-MM-dd HH:mm:ss before Utils.GetTimeString turns it
                // into a file stem.
                string fileNameHtm = Convert.ToDateTime(dt.Rows[i]["fillTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                string fileNameLog = new Utils().GetTimeString(fileNameHtm) + ".htm";
                string fileNameBin = new Utils().GetTimeString(fileNameHtm) + "_const.txt";
                // Both files sit under data\log in the application; each is removed only when it
                // exists.
                string filePathLog = Server.MapPath(@"data\log\" + fileNameLog);
                string filePathBin = Server.MapPath(@"data\log\" + fileNameBin);
                if (File.Exists(filePathLog))
                {
                    File.Delete(filePathLog);
                }
                if (File.Exists(filePathBin))
                {
                    File.Delete(filePathBin);
                }
            }
            string prjID = ToSqlInteger(nodeValue);
            // The stored procedure cDeleteGaTable runs for the template's prjID, and the trigger
            // named t_img plus that prjID is dropped; ToSqlInteger makes sure only an integer is
            // appended.
            new Data().Edit("execute cDeleteGaTable " + prjID);
            new Data().Edit("drop trigger t_img" + prjID);

        }

        //检查新增的检测点名称
        private bool CheckNewTestPoint(string testPoint, string tmplID)
        {

            // An empty name is rejected before any query runs.
            if (testPoint == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "监测点不能为空！");
                return false;
            }
            // These reserved names are refused as test-point names.
            if (testPoint.ToUpper() == "工作状态" || testPoint == "委托单类型" || testPoint == "报告备注" || testPoint == "客户单位地区" || testPoint == "状态签名" || testPoint == "业务员签名")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "监测点不能使用系统保留字符！");
                return false;
            }
            // A name counts as taken when any wesfield row with this tmplID has it in gTable.
            string sSql = "select * from wesfield where gTable='" + EscapeSql(testPoint) + "' and tmplID='" + EscapeSql(tmplID) + "'";
            DataTable tb = new Data().Inquiry(sSql).Tables[0];
            if (tb.Rows.Count == 0)
                return true;
            else
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "监测点名称重复！请更改。");
                return false;
            }
        }

        // 修改检测点（参数为新修改的名称）
        private bool CheckEditedTestPoint(string testPoint, string tmplID, string gtIndex)
        {

            // Same checks as for a new point, except that the duplicate query below leaves out the
            // row being edited.
            if (testPoint == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "监测点不能为空！");
                return false;
            }
            if (testPoint.ToUpper() == "工作状态" || testPoint == "委托单类型" || testPoint == "报告备注" || testPoint == "客户单位地区" || testPoint == "状态签名" || testPoint == "业务员签名")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "监测点不能使用系统保留字符！");
                return false;
            }
            // gtIndex has already passed through ToSqlInteger, so only an integer is appended.
            string sSql = "select * from wesfield where gTable='" + EscapeSql(testPoint) + "' and tmplID='" + EscapeSql(tmplID) + "' and gtID<>" + gtIndex;
            DataTable tb = new Data().Inquiry(sSql).Tables[0];
            if (tb.Rows.Count == 0)
                return true;
            else
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "监测点名称重复！");
                return false;
            }


        }

        private bool CheckTemplateName(string templateText)
        {

            // Errors are shown inside the add dialog rather than as a message box.
            if (templateText == "")
            {
                addTemplateCheck.Src = "image/error.png";
                addTemplateTips.InnerText = "不能为空！";
                addTemplateMessage.Attributes.Add("class", "alert-error");
                addTemplateMessage.Style.Add("visibility", "visible");
                return false;
            }
            // Names are unique across all template entries in setValue, not only among siblings.
            string sSql = "select * from setValue where gpsID='gtemplateConfigValue' and itemName='" + EscapeSql(templateText) + "'";
            DataTable dt = new Data().Inquiry(sSql).Tables[0];
            if (dt.Rows.Count == 0)
                return true;
            else
            {
                addTemplateCheck.Src = "image/error.png";
                addTemplateTips.InnerText = "监测项目已经存在！";
                addTemplateMessage.Attributes.Add("class", "alert-error");
                addTemplateMessage.Style.Add("visibility", "visible");
                return false;
            }
        }

        /// <summary>
        /// The same checks for a rename, with errors shown in the edit dialog.
        /// </summary>
        private bool CheckNodeName(string nodeText, string nodeValue)
        {

            if (nodeText == "")
            {
                editNodeCheck.Src = "image/error.png";
                editNodeTips.InnerText = "不能为空！";
                editNodeMessage.Attributes.Add("class", "alert-error");
                editNodeMessage.Style.Add("visibility", "visible");
                return false;
            }
            // gtemplateConfigValue rows are the template entries that LoadTreeView reads.
            string sSql = "select * from setValue where gpsID='gtemplateConfigValue' and itemName='" + EscapeSql(nodeText) + "' and prjID<>" + nodeValue; // 检索除了自己之外的节点
            DataTable dt = new Data().Inquiry(sSql).Tables[0];
            if (dt.Rows.Count == 0)
            {
                return true;
            }
            else
            {
                editNodeCheck.Src = "image/error.png";
                editNodeTips.InnerText = "监测项目已经存在！";
                editNodeMessage.Attributes.Add("class", "alert-error");
                editNodeMessage.Style.Add("visibility", "visible");
                return false;
            }
        }

        /// <summary>
        /// tmplID here is the template's displayed name; rows come back ordered by 顺序号.
        /// </summary>
        private static DataTable GetGtemplateTable(string tmplID)
        {
            string sql = "select * from wesfield where tmplID='" + EscapeSql(tmplID) + "'  order by 顺序号";
            return new Data().Inquiry(sql).Tables[0];
        }

        private static string EscapeSql(string value)
        {
            // Doubling each quote keeps text inside a SQL string literal, so a'b becomes a''b;
            // null passes through and concatenates as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string ToSqlInteger(string value)
        {
            // Parsing and reformatting leaves only an integer; " 007 " becomes "7", text that is
            // not an integer throws FormatException, values beyond long range throw
            // OverflowException, and null fails at Trim.
            return long.Parse(value.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }



    }
}
