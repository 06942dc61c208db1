/*
 * Runs a Web Forms page for uploading Excel sheets as numbered batches, then listing, filtering,
 * editing and deleting those batches. On the first request, Page_Load checks the staff row against
 * the query string and caches two tables in ViewState: "Staff" and "Record". Most later handlers
 * rebind the grid from that cached "Record" table and keep it in step with each database change,
 * instead of querying again. An upload saves the file under upload/, validates and inserts each
 * sheet row into a per-template detail table, and writes one FieldList header row only if at least
 * one row went in. Delete and download rebuild the stored file name from the upload time in the
 * same way.
 */
using System;
using System.Data;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Web.UI.HtmlControls;
using System.Linq;


namespace BridaNix
{
	public class Upld12 : Page
	{
		protected HtmlForm form1;
		protected UpdatePanel UpdatePanelMain;
		protected DropDownList DropDownListTemplate;
		protected LinkButton LinkButtonDownloadTemplate;
		protected FileUpload FileUploadWesTb;
		protected HtmlTextArea TextAreaNote;
		protected Button ButtonWesTbUpload;
		/// <summary>
		/// dateTime1 and dateTime2 hold the lower and upper bounds that ButtonQuery_Click types as
		/// text into the grid's row filter.
		/// </summary>
		protected HtmlInputText dateTime1;
		protected HtmlInputText dateTime2;
		protected Button ButtonQuery;
		protected Button ButtonDelete;
		protected GridView GridViewRecord;

		protected void Page_Load(object sender, EventArgs e)
		{
			// The work below runs only on the first request; postbacks rely on the Staff and
			// Record tables already kept in ViewState.
			if (IsPostBack) return;
			
			ViewState["Staff"] = new Auth().GetValidatedStaffTable();
			// With no validated staff row, the handler returns without filling the template list
			// or the grid.
			if (ViewState["Staff"] == null) return;
			// The query string, minus its leading '?', must equal the staff row's ApplicationId;
			// for example "?7" passes only for ApplicationId 7. Response.End stops the response on
			// a mismatch.
			if (((DataTable)ViewState["Staff"]).Rows[0]["ApplicationId"].ToString() != ClientQueryString.TrimStart('?'))
			{
				Response.Write("Authentication Error.");
				Response.End();
			}
			
			LoadTemplates();
			ViewState["Record"] = GetRecordTable((DataTable)ViewState["Staff"]);
			GridViewRecord.DataSource = ViewState["Record"];
			GridViewRecord.DataBind();
		}

		private void LoadTemplates()
		{
            DataTable dt = new Data().Inquiry("SELECT TemplateId , TemplateName FROM [Template]").Tables[0];
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				ListItem item = new ListItem(dt.Rows[i]["TemplateName"].ToString(),
					dt.Rows[i]["TemplateId"].ToString());
				DropDownListTemplate.Items.Add(item);
			}
		}
		
		/// <summary>
		/// Only AdminLevel 2 is limited to its own ApplicationId; every other level gets all
		/// batches, newest UploadTime first.
		/// </summary>
		private static DataTable GetRecordTable(DataTable Staff)
		{
            int ApplicationId = (int)Staff.Rows[0]["ApplicationId"];
            int AdminLevel = (int)Staff.Rows[0]["AdminLevel"];
            string strSql = "SELECT [FieldList].[FieldListId], [FieldList].[ApplicationId], [FieldList].[Explorer], [FieldList].[BatchName], " +
                "[FieldList].[UploadTime], [Template].[TemplateName], [FieldList].[Note] " +
                "FROM [FieldList],[Template] WHERE [FieldList].[TemplateId] = [Template].[TemplateId] ";
			if(AdminLevel == 2)
				strSql += "AND [FieldList].[ApplicationId] = "+ApplicationId;
			strSql += " ORDER BY [UploadTime] DESC";
			return new Data().Inquiry(strSql).Tables[0];
		}
		
		protected void LinkButtonDownloadTemplate_Click(object sender, EventArgs e)
		{
            // The template's display text, not its id, is what gets passed on to build the
            // download table.
            string TemplateName = DropDownListTemplate.SelectedItem.Text;
            DataTable dt = new Utils().GetDownloadTemplateTable(TemplateName);
            new Data().WesField2Excel(dt, "Template.xls");
		}
		
		protected void ButtonWesTbUpload_Click(object sender, EventArgs e)
		{
			// Extension matching is case-insensitive because of ToLower, so ".XLSX" is accepted;
			// any other file, or no file, only produces the prompt in the else branch.
			if (FileUploadWesTb.HasFile && new[] { ".xls", ".xlsx" }.Contains(Path.GetExtension(FileUploadWesTb.FileName).ToLower()))
			{
				// This second-resolution timestamp serves three purposes: it is the stored
				// UploadTime, it names the saved file, and later it lets delete and download find
				// the file again.
				string uploadTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				string FileName = new Utils().GetTimeString(uploadTime) + Path.GetExtension(FileUploadWesTb.FileName);
				string path = Server.MapPath("upload/" + FileName);
				// A file already saved under this name is removed first, so SaveAs writes the new
				// upload in its place.
				if (File.Exists(path)) File.Delete(path);
				FileUploadWesTb.SaveAs(path);
				bool AllUploaded = true;
				bool NoneUploaded = true;
                try
                {
                    DataTable FileTable = new Data().Excel2DataSet(path).Tables[0];
                    DataTable FKs =
                        new Data().Inquiry("Select Max(FieldListId) as Max from [FieldList]").Tables[0];
                    int FieldListId; // 批量审批编号：每一行都记下它所属的批量
                    // An empty FieldList makes Max return a database null, which prints as "", so
                    // numbering starts at 1; otherwise a maximum of 41 gives 42.
                    FieldListId = FKs.Rows[0][0].ToString() == "" ? 1 : (int)FKs.Rows[0][0] + 1;
                    string Msg = "";
                    // Each row gets an independent validate-and-insert: a failed row only adds its
                    // message, and the loop keeps going. Row index 0 is reported as "Line1", with
                    // the message joined directly after it.
                    for (int i = 0; i < FileTable.Rows.Count; i++)
                    {
                        string ErrorMessage;
                        if (InsertRow(FileTable.Rows[i], FieldListId, out ErrorMessage))
                        {
                            NoneUploaded = false;
                        }
                        else
                        {
                            AllUploaded = false;
                            Msg += "Line" + (i + 1) + "" + ErrorMessage + "<br>";
                        }
                    }
                    // The message depends on the outcome: all rows in means success, some in means
                    // a warning listing the failures, none in means an error. An empty sheet
                    // leaves AllUploaded true and reports success for zero rows.
                    if (AllUploaded)
                    {
                        new Utils().WebMessageBox2(UpdatePanelMain, "Total of " + FileTable.Rows.Count + " columns of the table, import success!");
                    }
                    else if(!NoneUploaded)
                    {
                        new Utils().WebMessageBox2(UpdatePanelMain, "Warning:" + Msg);
                    }
                    else
                    {
                        new Utils().WebMessageBox2(UpdatePanelMain, "Error:" + Msg);
                    }
				}
				catch (Exception ex)
				{
                    // Exceptions from reading the sheet or from InsertRow land here, including a
                    // sheet that lacks an expected column. Rows inserted before the exception have
                    // already cleared NoneUploaded, so the header row below is still written.
                    new Utils().WebMessageBox2(UpdatePanelMain, ex.Message);
                    AllUploaded = false;
				}
				if (AllUploaded || !NoneUploaded) //upload at least one row
				{
					//运算出批量审批编号
					DataTable FKs =
						new Data().Inquiry("Select Max(FieldListId) as Max from [FieldList]").Tables[0];
					int FieldListId;
					// The batch id is derived the same way as the one given to the detail rows
					// above, from the current maximum plus one.
					FieldListId = FKs.Rows[0][0].ToString() == "" ? 1 : (int) FKs.Rows[0][0] + 1;
					int ApplicationId = (int) ((DataTable) ViewState["Staff"]).Rows[0]["ApplicationId"];
					// The batch name is the client's file name without its extension, while the
					// file stored on disk is named from the timestamp.
					string BatchName = Path.GetFileNameWithoutExtension(FileUploadWesTb.FileName);
					string TemplateName = DropDownListTemplate.SelectedItem.Text;
					string Note = TextAreaNote.Value;
					string strInEpSql =
						"INSERT INTO [FieldList] ([FieldListId], [ApplicationId], [BatchName], [TemplateId], [UploadTime], [Note]) VALUES (" +
						FieldListId + "," + ApplicationId + ",'" + EscapeSql(BatchName) + "', '" + DropDownListTemplate.SelectedValue + "', '" + uploadTime + "','" + EscapeSql(Note) +
						"')";
					new Data().Edit(strInEpSql);

					// The new record is appended to the cached table so the grid shows it without
					// a requery. Because it is added at the end, it sits after the older rows
					// until the table is reloaded in newest-first order.
					DataRow dr = ((DataTable) ViewState["Record"]).NewRow();
					dr.BeginEdit();
					dr["FieldListId"] = FieldListId;
					dr["ApplicationId"] = ApplicationId;
					dr["BatchName"] = BatchName;
					dr["TemplateName"] = TemplateName;
					dr["UploadTime"] = uploadTime;
					dr["Note"] = Note;
					dr.EndEdit();
					((DataTable) ViewState["Record"]).Rows.Add(dr);
					GridViewRecord.DataSource = ViewState["Record"];
					GridViewRecord.DataBind();
				}
				else
				{
					// When no row was inserted, the saved file is removed and no FieldList row is
					// written.
					File.Delete(path);
				}
			}
			else
			{
                new Utils().WebMessageBox2(UpdatePanelMain, "Please Select the Excel file!");
			}
		}

        /// <summary>
        /// Returns false with a reason for a validation failure, but lets database errors and
        /// missing sheet columns throw to the caller. The checks run in a fixed order (department,
        /// date format, Ws, authority, Week, TestPhase), so only the first failure is reported.
        /// </summary>
        private bool InsertRow(DataRow Row, int FieldListId, out string ErrorMessage)
        {
            // Each template's detail rows go to their own table, named from the selected template
            // id; for example, id 3 gives FieldList_3.
            string FieldListTable = "FieldList_" + DropDownListTemplate.SelectedValue;
            string TemplateName = DropDownListTemplate.SelectedItem.Text;
            ErrorMessage = null;
            
            string DepartmentName = Row["Department"].ToString();
            // The department must be known before the next two checks, which read its row with
            // Rows[0] and would fail without it.
            if (!IsExistedDepartment(DepartmentName))
            {
                ErrorMessage = "There is no such department in the Department Table.";
                return false;
            }

            
            string TestDate = Row["TestDate"].ToString();
            if (!IsMongonDateTimeFormat(TestDate, DepartmentName))
            {
                ErrorMessage = "TestDate is not in Mongon DateTime Format.";
                return false;
            }
            

            string Ws = Row["Ws"].ToString();
            if (!IsExistedWs(Ws, DepartmentName))
            {
                ErrorMessage = "There is no such Ws in the Department Table.";
                return false;
            }

            // The staff row's Department and AdminLevel feed the authority check, which applies
            // only to AdminLevel 2; other levels skip it.
            string CurrentUser = (string) ((DataTable) ViewState["Staff"]).Rows[0]["Department"];
            int CurrentUserAdminLevel = (int) ((DataTable) ViewState["Staff"]).Rows[0]["AdminLevel"];
            DataTable DepartmentTable = new Data().Inquiry("Select * from Department").Tables[0];
            if (CurrentUserAdminLevel == 2 &&
                !new Utils().DepartmentIsInEditorDepartment(Ws, CurrentUser, DepartmentTable))
            {
                // The doubled backslashes put a literal backslash before each apostrophe in this
                // message.
                ErrorMessage = "You don\\'t have authority to insert \\'" + Ws + "\\' \\'s data.";
                return false;
            }

            int iWeek;
            try
            {
                // int.Parse rejects blanks, decimals and values outside the int range, so, for
                // example, "5.0" fails with the exception's text appended.
                iWeek = int.Parse(Row["Week"].ToString());
            }
            catch (Exception ex)
            {
                ErrorMessage = "Week is not an interger:" + ex.Message;
                return false;
            }

            int iTestPhase;
            try
            {
                iTestPhase = int.Parse(Row["TestPhase"].ToString());
            }
            catch (Exception ex)
            {
                ErrorMessage = "TestPhase is not an interger:" + ex.Message;
                return false;
            }
            

            // The selected template's display name is itself a table; its ws_status_level values,
            // in SortPriority order, give the extra column names.
            string strSql = "SELECT [ws_status_level] FROM [" + TemplateName + "] ORDER BY SortPriority";
            DataTable dt = new Data().Inquiry(strSql).Tables[0];
            string strIn = "INSERT INTO [" + FieldListTable + "] ";
                strIn += " (FieldListId, Department, Week, TestPhase";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each ws_status_level value serves twice: as a destination column name here,
                    // and as the sheet column read from the row below. For two levels A and B, the
                    // statement becomes INSERT INTO [FieldList_3] (FieldListId, Department, Week,
                    // TestPhase, [A], [B]) VALUES (42,'Dept',5,1, 'x', 'y').
                    strIn += ", ["+dt.Rows[i]["ws_status_level"] +"]";
                }
                strIn +=  ") VALUES (";
                strIn +=  FieldListId;
                strIn += ",'" + EscapeSql(DepartmentName);
                strIn += "'," + iWeek;
                strIn += "," + iTestPhase;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Every status value is inserted as a quoted string, whatever its sheet type,
                    // after its single quotes are doubled.
                    strIn += ", '" + EscapeSql(Row[(string)dt.Rows[i][0]].ToString()) + "\'";
                }
                strIn += ")";
                new Data().Edit(strIn);
            return true;
        }

		protected void ButtonQuery_Click(object sender, EventArgs e)
		{
            DateTime time;
            // Both inputs must parse under the invariant culture, but the parsed value is
            // discarded and the raw text is what goes into the filter.
            if (!DateTime.TryParse(dateTime1.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "Please Select Time 1");
                return;
            }
            if (!DateTime.TryParse(dateTime2.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "Please Select Time2");
                return;
            }
            string myTime1 = dateTime1.Value;
            string myTime2 = dateTime2.Value;
			// The table is fetched again from the database, so the filter covers current data,
			// including changes made by other users since the page loaded.
			ViewState["Record"] = GetRecordTable((DataTable)ViewState["Staff"]);
			((DataTable)ViewState["Record"]).DefaultView.RowFilter = "UploadTime >= #" + myTime1 +
                "# And UploadTime <= #" + myTime2 + "#";
			// ToTable copies only the matching rows, so later paging, editing and deleting work on
			// the filtered set until the next query.
			ViewState["Record"] = ((DataTable)ViewState["Record"]).DefaultView.ToTable();
			GridViewRecord.DataSource = ViewState["Record"];
			GridViewRecord.DataBind();
		}

		protected void ButtonDelete_Click(object sender, EventArgs e)
		{
			bool IsSelect = false;
			// Only rows on the current grid page are examined, because GridViewRecord.Rows holds
			// just that page.
			for (int i = 0; i < GridViewRecord.Rows.Count; i++)
			{
				CheckBox cb = (CheckBox) (GridViewRecord.Rows[i].FindControl("CheckBoxSelect"));
				if (cb.Checked)
				{
					IsSelect = true;

					String KeyStr = GridViewRecord.DataKeys[i]["FieldListId"].ToString();
					String strSql = "DELETE FROM [FieldList] WHERE [FieldListId]=" + KeyStr;
					new Data().Edit(strSql);
					// The upload time shown in cell 4 is re-formatted to the pattern used at
					// upload, so GetTimeString yields the same base name. Both extensions are
					// tried, because the stored extension is not recorded.
					String dtUpload = Convert.ToDateTime(((Label) GridViewRecord.Rows[i].Cells[4].FindControl("LabelUploadTime")).Text).
						ToString("yyyy-MM-dd HH:mm:ss");
					String StrFileName = new Utils().GetTimeString(dtUpload) + ".xls";
					String StrFileName2 = new Utils().GetTimeString(dtUpload) + ".xlsx";
					String path = Server.MapPath("upload/" + StrFileName);
					String path2 = Server.MapPath("upload/" + StrFileName2);
					if (File.Exists(path)) File.Delete(path);
					if (File.Exists(path2)) File.Delete(path2);

					((DataTable)ViewState["Record"]).Rows.Remove(((DataTable)ViewState["Record"]).Select
						("FieldListId = " + KeyStr)[0]);
				}
			}
			if (!IsSelect)
			{
				new Utils().WebMessageBox2(UpdatePanelMain, "Please select data to delete!");
				return;
			}
			GridViewRecord.DataSource = ViewState["Record"];
			GridViewRecord.DataBind();
		}

		protected void GridViewRecord_RowEditing(object sender, GridViewEditEventArgs e)
		{
			// Edit mode is chosen by EditIndex and takes effect only after the rebind from the
			// cached table.
			GridViewRecord.EditIndex = e.NewEditIndex;
			GridViewRecord.DataSource = ViewState["Record"];
			GridViewRecord.DataBind();
		}

		protected void GridViewRecord_RowUpdating(object sender, GridViewUpdateEventArgs e)
		{
			// The new values are read from the edit row's controls: BatchName from the
			// TextBoxBatchName template box in cell 2, and Note from the first control of cell 5.
			String KeyStr = GridViewRecord.DataKeys[e.RowIndex]["FieldListId"].ToString();
			String strSql = "UPDATE [FieldList] SET [BatchName]='" +
				EscapeSql(((TextBox) (GridViewRecord.Rows[e.RowIndex].Cells[2].FindControl("TextBoxBatchName"))).Text);
			strSql += "', [Note]='" + EscapeSql(((TextBox) GridViewRecord.Rows[e.RowIndex].Cells[5].Controls[0]).Text) +
				"' WHERE [FieldListId]=" + KeyStr;
			new Data().Edit(strSql);


			// The cached row is updated with the same values written to the database, so the
			// rebind shows the edit without a requery.
			DataRow dr = ((DataTable) ViewState["Record"]).Select("FieldListId = " + KeyStr)[0];
			dr.BeginEdit();
			dr["BatchName"] = ((TextBox) GridViewRecord.Rows[e.RowIndex].
				Cells[2].FindControl("TextBoxBatchName")).Text;
			dr["Note"] = ((TextBox) GridViewRecord.Rows[e.RowIndex].Cells[5].Controls[0]).Text;
			dr.EndEdit();

			GridViewRecord.EditIndex = -1;
			GridViewRecord.DataSource = ViewState["Record"];
			GridViewRecord.DataBind();
		}
		
		protected void GridViewRecord_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
		{
			GridViewRecord.EditIndex = -1;
			GridViewRecord.DataSource = ViewState["Record"];
			GridViewRecord.DataBind();
		}
		
		protected void CheckBoxSelectAll_CheckedChanged(object sender, EventArgs e)
		{
			// Copies the header box's state to every row box on the current page.
			CheckBox cball = (CheckBox) (GridViewRecord.HeaderRow.FindControl("CheckBoxSelectAll"));
			for (int i = 0; i < GridViewRecord.Rows.Count; i++)
			{
				CheckBox cb = (CheckBox) (GridViewRecord.Rows[i].FindControl("CheckBoxSelect"));
				cb.Checked = cball.Checked;
			}
		}
		
		protected void CheckBoxSelect_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox cball = (CheckBox) (GridViewRecord.HeaderRow.FindControl("CheckBoxSelectAll"));
			bool tempCheck = true;
			for (int i = 0; i < GridViewRecord.Rows.Count; i++)
			{
				CheckBox cb = (CheckBox) (GridViewRecord.Rows[i].FindControl("CheckBoxSelect"));
				// The header box ends up checked only if every row box is checked; with no rows,
				// tempCheck stays true and it is checked.
				tempCheck = tempCheck && (cb.Checked);
			}
			cball.Checked = tempCheck;
		}
		
		protected void GridViewRecord_PageIndexChanging(Object sender, GridViewPageEventArgs e)
		{
			// Out-of-range page requests are ignored, leaving the current page.
			if (e.NewPageIndex < 0 || e.NewPageIndex >= GridViewRecord.PageCount) return;
			GridViewRecord.PageIndex = e.NewPageIndex;
			GridViewRecord.DataSource = ViewState["Record"];
			GridViewRecord.DataBind();
		}

		protected void DropDownListGo_SelectedIndexChanged(object sender, EventArgs e)
		{
			DropDownList tddlGo = (DropDownList) (GridViewRecord.BottomPagerRow.FindControl("DropDownListGo"));
			// The Go list holds one item per page in order, so its selected index equals the
			// zero-based page index.
			GridViewRecord.PageIndex = tddlGo.SelectedIndex;
			GridViewRecord.DataSource = ViewState["Record"];
			GridViewRecord.DataBind();
		}
		
		protected void DropDownListPageSize_SelectedIndexChanged(object sender, EventArgs e)
		{
			DropDownList tddlPageSize = (DropDownList) (GridViewRecord.BottomPagerRow.FindControl("DropDownListPageSize"));
			// The page size comes from the chosen list value, and the grid then rebinds with it.
			GridViewRecord.PageSize = int.Parse(tddlPageSize.SelectedValue);
			GridViewRecord.DataSource = ViewState["Record"];
			GridViewRecord.DataBind();
		}
		
		protected void GridViewRecord_DataBound(object sender, EventArgs e)
		{
			// The pager row exists only when the grid shows a pager, so this handler does nothing
			// otherwise. When it does exist, the row is forced visible even for a single page.
			if (GridViewRecord.BottomPagerRow == null) return;
			GridViewRecord.BottomPagerRow.Visible = true;
			DropDownList ddlGo = (DropDownList) (GridViewRecord.BottomPagerRow.FindControl("DropDownListGo"));
			for (int i = 0; i < GridViewRecord.PageCount; i++)
			{
				// The pages are listed as 1..PageCount; for example, PageCount 3 gives
				// "1","2","3", with the current page preselected.
				ListItem li = new ListItem((i + 1).ToString(CultureInfo.InvariantCulture));
				if (i == GridViewRecord.PageIndex) li.Selected = true;
				ddlGo.Items.Add(li);
			}
			
			DropDownList ddlPageSize = (DropDownList) (GridViewRecord.BottomPagerRow.
				FindControl("DropDownListPageSize"));
			// The current PageSize must appear among the list's values for this selection to work.
			ddlPageSize.SelectedValue = GridViewRecord.PageSize.ToString(CultureInfo.InvariantCulture);
		}
		
		protected void GridViewRecord_RowDataBound(Object sender, GridViewRowEventArgs e)
		{
			// RowState is a flags value, so an edit row in an alternating position reads Alternate
			// | Edit; both forms are compared to catch every edit row.
			if (e.Row.RowState == (DataControlRowState.Alternate | DataControlRowState.Edit) ||
			    e.Row.RowState == DataControlRowState.Edit)
			{
				TextBox tbNote = (TextBox) (e.Row.Cells[5].Controls[0]);
				tbNote.Width = Unit.Pixel(290);
			}
		}

        /// <summary>
        /// Returns a link to the stored upload, preferring .xls when both extensions exist, and "#"
        /// when neither file is found.
        /// </summary>
        protected string GetDownloadHref(string uploadTime)
        {
            string strDateTime = Convert.ToDateTime(uploadTime).ToString("yyyy-MM-dd HH:mm:ss");
            string FileNameXls = new Utils().GetTimeString(strDateTime) + ".xls";
            string FileNameXlsx = new Utils().GetTimeString(strDateTime) + ".xlsx";
            string path = Server.MapPath("upload/" + FileNameXls);
            string path2 = Server.MapPath("upload/" + FileNameXlsx);
            if (!File.Exists(path) && !File.Exists(path2)) return "#";
            if (!File.Exists(path)) return "upload/" + FileNameXlsx;
            else return "upload/" + FileNameXls;
        }

        private static bool IsExistedDepartment(string Department)
        {
            string sqlSearch = "SELECT * FROM Department WHERE Department = '" + EscapeSql(Department) + "'";
            // Exactly one matching Department row is required, so both a missing department and a
            // duplicated one fail.
            return new Data().Inquiry(sqlSearch).Tables[0].Rows.Count == 1;
        }

        /// <summary>
        /// The caller must ensure the department exists, because Rows[0] is read unguarded. The
        /// date must match that department's DateTimeFormat exactly under the invariant culture.
        /// </summary>
        private static bool IsMongonDateTimeFormat(string DateTime, string Department)
        {
            string sqlSearch = "SELECT * FROM Department WHERE Department = '" + EscapeSql(Department) + "'";
            string DateTimeFormat = new Data().Inquiry(sqlSearch).Tables[0].Rows[0]["DateTimeFormat"].ToString();
            System.DateTime date;
            return System.DateTime.TryParseExact(DateTime, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        private static bool IsExistedWs(string Ws, string Department)
        {
            string sqlSearch = "SELECT * FROM Department WHERE Department = '" + EscapeSql(Department) + "'";
            string DepWs = new Data().Inquiry(sqlSearch).Tables[0].Rows[0]["Ws"].ToString();
            // This is an exact, case-sensitive comparison with the single Ws value stored on the
            // department's row.
            return Ws == DepWs;
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal; for
            // example, it's becomes it''s. A null value is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
