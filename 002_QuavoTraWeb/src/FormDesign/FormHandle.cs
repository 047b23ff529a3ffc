using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using QuavoTra.Helper;

namespace QuavoTra.Web.FormDesign
{
    /// <summary>
    /// A designed form: the table its values go to (FORM_DESC) and its fields (the designer's element list).
    /// </summary>
    public class FormInfo
    {
        public string FORM_DESC { get; set; }
        public IList<FormHelper.LAYOUTHTMLElementWithRole> Fields { get; set; }
    }

    /// <summary>
    /// Parses a posted form design into its table and its HTML.
    /// </summary>
    public static class FormHandle
    {
        /// <summary>
        /// The form posted as FORM_DESC and LAYOUTHTMLElement (the element list, as saveLayout takes it).
        /// </summary>
        public static FormInfo GetByPost(HttpRequest request)
        {
            string elements = request.Form["LAYOUTHTMLElement"];
            FormHelper.ELELIST list = string.IsNullOrEmpty(elements) ? null : CommonHelper.JsonToObject<FormHelper.ELELIST>(elements);
            return new FormInfo { FORM_DESC = request.Form["FORM_DESC"], Fields = list?.list ?? new List<FormHelper.LAYOUTHTMLElementWithRole>() };
        }

        /// <summary>
        /// The CREATE TABLE statement of the form's table, as FormHelper's DB_InsertFormINSTANCE writes
        /// it: one text column per value field (by its id) and the instance's columns.
        /// </summary>
        public static string GetSql(FormInfo info)
        {
            string[] valueTypes = { "text", "textarea", "select-one", "checkbox", "radio" };
            IEnumerable<string> columns = info.Fields.Where(f => valueTypes.Contains(f.type) && !string.IsNullOrEmpty(f.id)).Select(f => f.id).Distinct();
            return "create table " + info.FORM_DESC + " (" + string.Concat(columns.Select(c => c + " varchar(4000), "))
                + "PROCESSINSTANCEID int, FORM_ID int, APPINSTANCEID int, PROCESSGUID varchar(100), UPDATETIME timestamp, CREATETIME timestamp)";
        }

        /// <summary>
        /// The form's HTML, each field filled with its value in values (by field name) or else its own.
        /// </summary>
        public static string GetHtml(FormInfo info, IDictionary<string, string> values)
        {
            StringBuilder html = new StringBuilder("<form>");
            foreach (FormHelper.LAYOUTHTMLElementWithRole f in info.Fields)
            {
                string value = HttpUtility.HtmlAttributeEncode(values != null && values.ContainsKey(f.name ?? "") ? values[f.name] : f.value);
                html.Append(f.type == "textarea"
                    ? "<textarea id=\"" + f.id + "\" name=\"" + f.name + "\">" + value + "</textarea>"
                    : "<input type=\"" + f.type + "\" id=\"" + f.id + "\" name=\"" + f.name + "\" value=\"" + value + "\"" + (f.Checked == "true" ? " checked" : "") + " />");
            }
            return html.Append("</form>").ToString();
        }
    }
}
