/*
 * Serves the form designer's data-set requests and dispatches on the DataSetOrPara form field. The
 * actions are: list a form's data sets, save one, delete one, or list the column names from one
 * data set's SQL. Save and delete build a WFFORMDS from FORM_ID, DS_NAME and DS_SQL and pass it to
 * WfFormData, then write back its integer result. Listing writes JSON. A missing or unknown action
 * writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using QuavoTra.Helper;
using static QuavoTra.Helper.FormHelper;
using System.Text.RegularExpressions;

namespace QuavoTra.Web.FormDesignDrag
{
    /// <summary>
    /// saveDB 的摘要说明
    /// </summary>
    public class saveDB : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // Each check below compares against a distinct value, so at most one action runs per
            // request.
            string DataSetOrPara = context.Request.Form["DataSetOrPara"];
          
            WfFormData wfdata = new WfFormData();

            #region  数据库数据

            //获取数据集
            if (DataSetOrPara == "DataSet")
            {
                // FORM_ID must be numeric; int.Parse throws otherwise.
                List<WfFormData.WFFORMDS> dslist = wfdata.GetDSByFORM_ID(int.Parse(context.Request.Form["FORM_ID"]));
                context.Response.Write(CommonHelper.ObjectToJson(dslist));
            }

            //保存数据集
            if (DataSetOrPara == "DataSet_Save")
            {
                string FORM_ID = context.Request.Form["FORM_ID"];
                string DS_NAME = context.Request.Form["DS_NAME"];
                string DS_SQL = context.Request.Form["DS_SQL"];
                WfFormData.WFFORMDS dsmodel = new WfFormData.WFFORMDS();
                dsmodel.FORM_ID = int.Parse(FORM_ID);
                dsmodel.DS_NAME = DS_NAME;
                dsmodel.DS_SQL = DS_SQL;
                int result = wfdata.UpdateDs(dsmodel);
                context.Response.Write(result);
            }

            //删除数据集
            if (DataSetOrPara == "DataSet_Del")
            {
                string FORM_ID = context.Request.Form["FORM_ID"];
                string DS_NAME = context.Request.Form["DS_NAME"];
                string DS_SQL = context.Request.Form["DS_SQL"];
                WfFormData.WFFORMDS dsmodel = new WfFormData.WFFORMDS();
                dsmodel.FORM_ID = int.Parse(FORM_ID);
                dsmodel.DS_NAME = DS_NAME;
                dsmodel.DS_SQL = DS_SQL;
                // Delete sends the same fields as save, SQL included.
                int result = wfdata.DeleteDs(dsmodel);
                context.Response.Write(result);
            }
            
            //添加字段数据
            if (DataSetOrPara == "DataSet_Field")
            {
                string FORM_ID = context.Request.Form["FORM_ID"];
                string DS_NAME = context.Request.Form["DS_NAME"];
                // Takes the first data set whose name matches exactly; if there is none, nothing
                // is written.
                WfFormData.WFFORMDS dsquery = wfdata.GetDSByFORM_ID(int.Parse(FORM_ID)).Where(x => x.DS_NAME == DS_NAME).FirstOrDefault();
                //用正则表达式获取字段名称
                if (dsquery != null)
                {
                    // Matches lazily from the first SELECT to the nearest following FROM, ignoring
                    // case. For "select a.x, b.y as z from t" the value is " a.x, b.y as z ". With
                    // no match, the value is empty.
                    Regex re1 = new Regex("(?<=SELECT)[\\s\\S]*?(?=FROM)", RegexOptions.IgnoreCase);
                    string value = re1.Match(dsquery.DS_SQL).ToString();

                    List<SqlFiled> SqlFiledList = new List<SqlFiled>();

                    // A list without commas becomes a single field; that field is empty when the
                    // regex found nothing.
                    if (value.IndexOf(",") >= 0)
                    {
                        string[] sArray = value.Split(',');
                        foreach (string sqlfield in sArray)
                        {
                            SqlFiled item = new SqlFiled();
                            if (sqlfield.IndexOf(" as ", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                // Replaces " as " in any case with one separator character so
                                // Split can cut on it, then takes the text after it as the alias.
                                // For example, " b.y AS z" gives "z".
                                string sqlfieldRep = Regex.Replace(sqlfield, " as ", "叒", RegexOptions.IgnoreCase);
                                string[] sqlfieldRepArray = sqlfieldRep.Split('叒');
                                item.fieldname = sqlfieldRepArray[1].Trim();
                                SqlFiledList.Add(item);
                            }
                            else
                            {
                                item.fieldname = sqlfield.Trim();
                                SqlFiledList.Add(item);
                            }
                        }
                    }
                    else
                    {
                        SqlFiled item = new SqlFiled();
                        item.fieldname = value.Trim();
                        SqlFiledList.Add(item);
                    }

                    foreach (SqlFiled sqlfield in SqlFiledList)
                    {
                        if (sqlfield.fieldname.IndexOf(".") >= 0)
                        {
                            // Keeps only the part after the first dot, so "a.x" becomes "x" and
                            // "s.t.c" becomes "t".
                            sqlfield.fieldname = sqlfield.fieldname.Split('.')[1];
                        }

                    }

                    context.Response.Write(CommonHelper.ObjectToJson(SqlFiledList));

                }
            }
        
            #endregion
        }

        /// <summary>
        /// 字段
        /// </summary>
        public class SqlFiled
        {
            public string fieldname { get; set; }         
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
