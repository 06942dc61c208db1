/*
 * Wraps OLE DB access to an Access database under the application's data directory and reads the
 * first sheet of an Excel file. It also streams tables back to the browser as downloadable files.
 * Inquiry and Edit each open a fresh connection per call and close it in a finally block, so no
 * connection is shared between calls. The two export methods take over the current HTTP response
 * and end it, so nothing written after them reaches the client.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;
using System.Management;
using System.Web;

namespace BridaNix
{
    public class Data
    {
        /// <summary>
        /// |DataDirectory| is filled in by the data provider from the application's data directory
        /// setting, so the database path is not fixed here.
        /// </summary>
        private const string CONNECTION = "Provider = Microsoft.ACE.OLEDB.12.0; Data Source = |DataDirectory|\\WesData.accdb";

        #region Excel2DataSet(string filePath) - 读取.Excel文件.
        public DataSet Excel2DataSet(string filePath)
        {
            const string CONNECTION1 = "Provider=Microsoft.Jet.OLEDB.4.0;" + @"Extended Properties=Excel 8.0;Data Source=";
            const string CONNECTION2 = ";HDR=YES" ;
            // Only the sheet named Sheet1 is read, whatever other sheets the workbook holds.
            const string SHEET1 = @"SELECT * FROM [Sheet1$]";//工作表名称。
            string connectionString;
            OleDbConnection connection;
            OleDbDataAdapter adapter;
            DataSet ds;

            connectionString = CONNECTION1 + filePath + CONNECTION2;
            connection = new OleDbConnection(connectionString);

            // The connection is opened before the try, so Close in finally runs only on an opened
            // connection. The filled DataSet stays usable after closing.
            connection.Open();
            try
            {
                adapter = new OleDbDataAdapter(SHEET1, connection);
                ds = new DataSet();
                adapter.Fill(ds);
            }
            finally
            {
                connection.Close();
            }
            return ds;
        }
        #endregion

        #region DataTable2Excel(DataTable dt,string fileName) - 将Datatable的数据直接导成Excel。
        public void DataTable2Excel(DataTable dt, string fileName)
        {
            int intColumn;
            HttpContext.Current.Response.ClearContent();
            HttpContext.Current.Response.ClearHeaders();
            // Buffering plus the cleared content and headers means only this table is sent, as
            // HTML that Excel opens because of the ms-excel content type.
            HttpContext.Current.Response.Buffer = true;
            HttpContext.Current.Response.ContentType = "application/ms-excel";
            HttpContext.Current.Response.Charset = "UTF-8";
            HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.GetEncoding("UTF-8");
            HttpContext.Current.Response.AppendHeader("Content-Disposition", "attachment;filename=" + fileName);
            intColumn = dt.Columns.Count;
            HttpContext.Current.Response.Write("<table border=1><tr>");
            HttpContext.Current.Response.Write("<tr>");
            for (int j = 0; j < intColumn; j++)
            {
                HttpContext.Current.Response.Write("<td><p align=center>" + dt.Columns[j].Caption + "</p></td>");
            }
            HttpContext.Current.Response.Write("</tr>");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                HttpContext.Current.Response.Write("<tr>");
                //偶数行时的背景色。
                if (i % 2 == 0)
                {
                    for (int j = 0; j < intColumn; j++)
                    {
                        HttpContext.Current.Response.Write("<td bgcolor='#CAEFBB'>" + dt.Rows[i][j] + "</td>");
                    }
                }
                else
                {
                    for (int j = 0; j < intColumn; j++)
                    {
                        HttpContext.Current.Response.Write("<td>" + dt.Rows[i][j] + "</td>");
                    }
                }
                HttpContext.Current.Response.Write("</tr>");
            }
            HttpContext.Current.Response.Write("</table>");
            // Response.End stops the request here, so code after a call to this method does not
            // run.
            HttpContext.Current.Response.End();
        }
        #endregion


        #region WesField2Excel(DataTable dt,string fileName) - WES申请单的数据直接导成Excel。
        public void WesField2Excel(DataTable dt, string fileName)
        {
            HttpContext.Current.Response.ClearContent();
            HttpContext.Current.Response.ClearHeaders();
            HttpContext.Current.Response.Buffer = true;
            HttpContext.Current.Response.ContentType = "application/ms-excel";
            // The "Unicode" encoding is UTF-16 little-endian, unlike the UTF-8 used by
            // DataTable2Excel.
            HttpContext.Current.Response.Charset = "Unicode";
            HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.GetEncoding("Unicode");
            HttpContext.Current.Response.AppendHeader("Content-Disposition", "attachment;filename=" + fileName);
            // Each row's first column is written followed by a newline, with the last row handled
            // after the loop. An empty table writes no lines.
            for (int i = 0; i < dt.Rows.Count - 1; i++)
            {
                HttpContext.Current.Response.Write(dt.Rows[i][0] + "\n");
            }
            if (dt.Rows.Count > 0)
            {
                HttpContext.Current.Response.Write(dt.Rows[dt.Rows.Count - 1][0] + "\n");
            }
            HttpContext.Current.Response.End();
        }
        #endregion


        #region Inquiry(string strInquiry) - 查 - 返回DataSet。
        public DataSet Inquiry(string strInquiry)
        {
            // A new connection is made per call. The try/finally closes it even when Fill throws,
            // and the returned DataSet is disconnected.
            OleDbConnection odcn = new OleDbConnection(CONNECTION);
            odcn.Open();
            try
            {
                OleDbDataAdapter oda = new OleDbDataAdapter(strInquiry, odcn);
                DataSet ods = new DataSet();
                oda.Fill(ods);
                return ods;
            }
            finally
            {
                odcn.Close();
            }
        }
        #endregion

        #region Edit(string strEdit) - 增删改
        public void Edit(string strEdit)
        {
            OleDbConnection odcn = new OleDbConnection(CONNECTION);
            odcn.Open();
            try
            {
                OleDbCommand odcm = new OleDbCommand(strEdit, odcn);
                // The count of affected rows is discarded, so callers cannot tell whether any row
                // changed.
                odcm.ExecuteNonQuery();
            }
            finally
            {
                odcn.Close();
            }
        }
        #endregion
    }
}
