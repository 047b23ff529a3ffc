using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using QuavoTra.Helper;

namespace QuavoTra.Web.FormDesign
{
    /// <summary>
    /// A designed form: its name and its fields (the designer's element list).
    /// </summary>
    public class FormInfo
    {
        public string FORM_NAME { get; set; }
        public IList<FormHelper.LAYOUTHTMLElementWithRole> Fields { get; set; }
    }

    /// <summary>
    /// Parses a posted form design into its table and its HTML.
    /// </summary>
    public static class FormHandle
    {
        /// <summary>
        /// The form posted as FORM_NAME and LAYOUTHTMLElement (the element list, as saveLayout takes it).
        /// </summary>
        public static FormInfo GetByPost(HttpRequest request)
        {
            string elements = request.Form["LAYOUTHTMLElement"];
            FormHelper.ELELIST list = string.IsNullOrEmpty(elements) ? null : CommonHelper.JsonToObject<FormHelper.ELELIST>(elements);
            return new FormInfo { FORM_NAME = request.Form["FORM_NAME"], Fields = list?.list ?? new List<FormHelper.LAYOUTHTMLElementWithRole>() };
        }

        /// <summary>
        /// The CREATE TABLE statement of the form: a key column ID and one text column per field name.
        /// </summary>
        public static string GetSql(FormInfo info)
        {
            IEnumerable<string> columns = info.Fields.Select(f => f.name).Where(n => !string.IsNullOrEmpty(n)).Distinct().Select(n => n + " varchar(4000)");
            return "create table " + info.FORM_NAME + " (ID int primary key" + string.Concat(columns.Select(c => ", " + c)) + ")";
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
