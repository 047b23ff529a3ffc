// Stand-in for the Ext.NET WebForms controls (a commercial library that no package registry serves),
// written for this product's four pages TaskList/AllTaskList, TaskList/FormList, TaskList/ProcessList
// and TempFile/TestProcess: plain WebForms server controls that render plain HTML and short inline
// script, with only the members those pages use.
//
// Markup. Web.config registers the prefix:
//   <pages><controls><add tagPrefix="ext" namespace="Ext.Net" assembly="Ext.Net" /></controls></pages>
// Inside <form runat="server">:
//   <ext:ResourceManager ID="MainResourceMgr" runat="server" />
//       once per page; gives the page's script App.direct.Name(arg, function (result) {...}) for each
//       [DirectMethod] Name of the page, Ext.selected('GridDevice') (the selected rows of that grid as a
//       JSON array string) and runs the scripts queued by X / X.Msg once the page has loaded.
//   <ext:FormPanel ID="QueryForm" runat="server" Title="...">  child controls and HTML  </ext:FormPanel>
//   <ext:TextField ID="Text_RECORDGUID" runat="server" FieldLabel="..." />
//   <ext:ComboBox ID="PROCESSGUID_SELECT" runat="server" FieldLabel="..." />
//       (items from GetStore() with DisplayField/ValueField/EmptyText set by the code-behind)
//   <ext:ComboBox ID="IDType" runat="server" FieldLabel="..." Value="1">
//       <asp:ListItem Value="1" Text="..." /><asp:ListItem Value="2" Text="..." />
//   </ext:ComboBox>
//   <ext:Button ID="SetRead_Batch" runat="server" Text="..." Grid="GridDevice" OnDirectClick="SetRead_Batch_Event" />
//       posts the page back and raises the handler; ExtraParams["Values"] holds the rows of the grid
//       named by Grid that are ticked.
//   <ext:Button ID="btnDeleteForm" runat="server" Text="..."
//       OnClientClick="App.direct.Delete(Ext.selected('GridDevice'))" />
//   <ext:GridPanel ID="GridDevice" runat="server" Title="...">
//       <ext:Store ID="Store_GridDevice" runat="server" OnReadData="InitGridDevice" />
//       <ext:Column ID="C1" runat="server" Text="..." DataIndex="TaskID" />
//       <ext:DateColumn ID="C5" runat="server" Text="..." DataIndex="CreatedDateTime" Format="yyyy-MM-dd HH:mm" />
//       <ext:GridView ID="GridView1" runat="server" />
//   </ext:GridPanel>
//   Any of them: Hidden="true". Column DataIndex names a property of the bound items (any case);
//   DateColumn Format is a .NET date format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ext.Net
{
    public class ResourceManager : Control
    {
        const string Script = @"var App = window.App || {}; App.direct = {};
var Ext = {
  call: function (method, arg, done) {
    var f = new FormData(document.forms[0]), x = new XMLHttpRequest();
    f.append('__ExtMethod', method); f.append('__ExtArg', arg == null ? '' : arg);
    x.onload = function () {
      if (x.status != 200) return alert(x.status + ' ' + x.statusText);
      var r = JSON.parse(x.responseText); if (r.script) eval(r.script); if (done) done(r.result);
    };
    x.open('POST', document.forms[0].action); x.send(f);
  },
  selected: function (grid) {
    var v = []; document.querySelectorAll('#' + grid + ' input:checked').forEach(function (c) { v.push(c.value); });
    return '[' + v.join(',') + ']';
  },
  replace: function (id, html) { document.getElementById(id).outerHTML = html; },
  notify: function (title, text) {
    var d = document.createElement('div'); d.innerText = title + ': ' + text;
    d.style.cssText = 'position:fixed;right:1em;bottom:1em;padding:.5em;background:#ffc;border:1px solid #999';
    document.body.appendChild(d); setTimeout(function () { d.remove(); }, 4000);
  }
};
";

        // The scripts queued for this response (X.AddScript).
        internal static List<string> Scripts
        {
            get
            {
                IDictionary items = HttpContext.Current.Items;
                List<string> list = items[typeof(X)] as List<string>;
                if (list == null) items[typeof(X)] = list = new List<string>();
                return list;
            }
        }

        // True while a [DirectMethod] runs: its response is JSON, not the page.
        internal static bool InDirectCall { get { return HttpContext.Current.Items[typeof(DirectMethodAttribute)] != null; } }

        static IEnumerable<MethodInfo> DirectMethods(Page page)
        {
            return page.GetType().GetMethods().Where(m => m.IsDefined(typeof(DirectMethodAttribute), true));
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.LoadComplete += CallDirectMethod;
        }

        // A post with __ExtMethod (from Ext.call) runs that [DirectMethod] with __ExtArg once the page has
        // loaded and answers {"result": its return value, "script": the scripts it queued}.
        void CallDirectMethod(object sender, EventArgs e)
        {
            string name = Page.Request.Form["__ExtMethod"];
            if (name == null) return;
            MethodInfo method = DirectMethods(Page).FirstOrDefault(m => m.Name == name);
            if (method == null) throw new HttpException(400, "No direct method " + name);
            Context.Items[typeof(DirectMethodAttribute)] = true;
            string arg = Page.Request.Form["__ExtArg"];
            object result = method.Invoke(Page, method.GetParameters().Select(p => p.ParameterType == typeof(string)
                ? arg : Convert.ChangeType(arg, p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
            HttpResponse response = Page.Response;
            response.Clear();
            response.ContentType = "application/json";
            response.Write(new JObject { ["result"] = result == null ? null : JToken.FromObject(result), ["script"] = string.Join(";\n", Scripts) }.ToString(Formatting.None));
            response.End();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<script>\n" + Script);
            foreach (MethodInfo m in DirectMethods(Page))
                writer.Write("App.direct." + m.Name + " = function (arg, done) { Ext.call('" + m.Name + "', arg, done); };\n");
            if (Scripts.Count > 0)
                writer.Write("window.addEventListener('load', function () {\n" + string.Join(";\n", Scripts) + ";\n});\n");
            writer.Write("</script>\n");
        }
    }

    public class Component : Control
    {
        public bool Hidden { get { return Get("Hidden", false); } set { ViewState["Hidden"] = value; } }

        public void Hide() { Hidden = true; }

        public override void RenderControl(HtmlTextWriter writer)
        {
            if (!Hidden) base.RenderControl(writer);
        }

        protected T Get<T>(string key, T none)
        {
            object v = ViewState[key];
            return v == null ? none : (T)v;
        }

        internal static string H(string s) { return HttpUtility.HtmlEncode(s); }

        // A JavaScript string literal that is safe inside <script>.
        internal static string Q(string s) { return JsonConvert.ToString(s, '"', StringEscapeHandling.EscapeHtml); }

        protected void Label(HtmlTextWriter writer, string label)
        {
            if (label != "") writer.Write("<label for=\"" + ClientID + "\">" + H(label) + "</label> ");
        }
    }

    public class Button : Component, IPostBackEventHandler
    {
        public string Text { get { return Get("Text", ""); } set { ViewState["Text"] = value; } }
        // ID of the GridPanel whose ticked rows a direct click sends as ExtraParams["Values"].
        public string Grid { get { return Get("Grid", ""); } set { ViewState["Grid"] = value; } }
        public string OnClientClick { get { return Get("OnClientClick", ""); } set { ViewState["OnClientClick"] = value; } }
        public event EventHandler<DirectEventArgs> DirectClick;

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<button type=\"" + (DirectClick != null ? "submit" : "button") + "\" id=\"" + ClientID + "\" name=\"" + UniqueID
                + "\" value=\"1\"" + (OnClientClick == "" ? "" : " onclick=\"" + H(OnClientClick) + "\"") + ">" + H(Text) + "</button>");
        }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            Control grid = Grid == "" ? null : NamingContainer.FindControl(Grid);
            string[] rows = grid == null ? null : Page.Request.Form.GetValues(grid.UniqueID + "$sel");
            ParameterCollection p = new ParameterCollection();
            p["Values"] = "[" + string.Join(",", rows ?? new string[0]) + "]";
            DirectClick?.Invoke(this, new DirectEventArgs(p));
        }
    }

    public class FormPanel : Component
    {
        public string Title { get { return Get("Title", ""); } set { ViewState["Title"] = value; } }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<fieldset id=\"" + ClientID + "\">" + (Title == "" ? "" : "<legend>" + H(Title) + "</legend>"));
            RenderChildren(writer);
            writer.Write("</fieldset>");
        }
    }

    public class TextField : Component, IPostBackDataHandler
    {
        public string Text { get { return Get("Text", ""); } set { ViewState["Text"] = value; } }
        public string FieldLabel { get { return Get("FieldLabel", ""); } set { ViewState["FieldLabel"] = value; } }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div>");
            Label(writer, FieldLabel);
            writer.Write("<input type=\"text\" id=\"" + ClientID + "\" name=\"" + UniqueID + "\" value=\"" + H(Text) + "\" /></div>");
        }

        bool IPostBackDataHandler.LoadPostData(string key, NameValueCollection values) { Text = values[key]; return false; }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }
    }

    // A drop-down: the fixed Items of the markup, then the rows bound to GetStore(). Value and Text are
    // both the chosen option's value.
    [ParseChildren(true, "Items")]
    public class ComboBox : Component, IPostBackDataHandler
    {
        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public ListItemCollection Items { get; } = new ListItemCollection();
        public string FieldLabel { get { return Get("FieldLabel", ""); } set { ViewState["FieldLabel"] = value; } }
        public string DisplayField { get { return Get("DisplayField", ""); } set { ViewState["DisplayField"] = value; } }
        public string ValueField { get { return Get("ValueField", ""); } set { ViewState["ValueField"] = value; } }
        public string EmptyText { get { return Get("EmptyText", ""); } set { ViewState["EmptyText"] = value; } }
        public object Value { get { return ViewState["Value"] ?? ""; } set { ViewState["Value"] = value; } }
        public string Text { get { return Convert.ToString(Value, CultureInfo.InvariantCulture); } set { Value = value; } }

        public Store GetStore() { return Store.Of(this); }

        protected override void OnInit(EventArgs e)
        {
            GetStore();
            base.OnInit(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div>");
            Label(writer, FieldLabel);
            writer.Write("<select id=\"" + ClientID + "\" name=\"" + UniqueID + "\">");
            if (EmptyText != "") Option(writer, "", EmptyText);
            foreach (ListItem i in Items) Option(writer, i.Value, i.Text);
            foreach (JObject row in GetStore().Rows) Option(writer, Store.Text(row, ValueField), Store.Text(row, DisplayField));
            writer.Write("</select></div>");
        }

        void Option(HtmlTextWriter writer, string value, string text)
        {
            writer.Write("<option value=\"" + H(value) + "\"" + (value == Text ? " selected=\"selected\"" : "") + ">" + H(text) + "</option>");
        }

        bool IPostBackDataHandler.LoadPostData(string key, NameValueCollection values) { Value = values[key]; return false; }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }
    }

    // The rows of a GridPanel or ComboBox: each bound item becomes a JSON object of its simple
    // properties (name to value), kept in view state across postbacks.
    public class Store : Component
    {
        object dataSource;
        bool bound;

        public object DataSource { get { return dataSource; } set { dataSource = value; bound = false; } }
        public event EventHandler<StoreReadDataEventArgs> ReadData;

        internal JArray Rows { get { return JArray.Parse(Get("Rows", "[]")); } }

        public override void DataBind()
        {
            JArray rows = new JArray();
            foreach (object item in (DataSource as IEnumerable) ?? new object[0])
            {
                JObject row = new JObject();
                foreach (PropertyInfo p in item.GetType().GetProperties())
                {
                    Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    if (p.GetIndexParameters().Length > 0 || (t != typeof(Guid) && Type.GetTypeCode(t) == TypeCode.Object)) continue;
                    object v = p.GetValue(item);
                    row[p.Name] = v == null ? JValue.CreateNull() : JToken.FromObject(v);
                }
                rows.Add(row);
            }
            ViewState["Rows"] = Json(rows);
            bound = true;
        }

        // Binds again through the ReadData handler; inside a direct method the owner's new HTML goes
        // back in the response.
        public void Reload()
        {
            ReadData?.Invoke(this, new StoreReadDataEventArgs());
            if (DataSource != null && !bound) DataBind();
            if (!ResourceManager.InDirectCall) return;
            StringWriter html = new StringWriter();
            Parent.RenderControl(new HtmlTextWriter(html));
            X.AddScript("Ext.replace(" + Q(Parent.ClientID) + ", " + Q(html.ToString()) + ")");
        }

        // A DataSource set but not bound is bound before rendering.
        protected override void OnPreRender(EventArgs e)
        {
            if (DataSource != null && !bound) DataBind();
            base.OnPreRender(e);
        }

        internal static string Json(JToken t)
        {
            return JsonConvert.SerializeObject(t, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
        }

        internal static JToken Field(JObject row, string name) { return row.GetValue(name, StringComparison.OrdinalIgnoreCase); }

        internal static string Text(JObject row, string name)
        {
            JValue v = Field(row, name) as JValue;
            return v == null ? "" : Convert.ToString(v.Value, CultureInfo.InvariantCulture);
        }

        internal static Store Of(Control owner)
        {
            Store s = owner.Controls.OfType<Store>().FirstOrDefault();
            if (s == null) owner.Controls.Add(s = new Store());
            return s;
        }
    }

    // A table of the store's rows, each with a checkbox whose value is the row's JSON, and one column
    // per shown Column/DateColumn child.
    public class GridPanel : Component
    {
        public string Title { get { return Get("Title", ""); } set { ViewState["Title"] = value; } }

        public Store GetStore() { return Store.Of(this); }

        protected override void OnInit(EventArgs e)
        {
            GetStore();
            base.OnInit(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            List<Column> columns = Controls.OfType<Column>().Where(c => !c.Hidden).ToList();
            writer.Write("<div id=\"" + ClientID + "\">" + (Title == "" ? "" : "<h3>" + H(Title) + "</h3>") + "<table border=\"1\"><tr><th></th>");
            foreach (Column c in columns) writer.Write("<th>" + H(c.Text) + "</th>");
            writer.Write("</tr>");
            foreach (JObject row in GetStore().Rows)
            {
                writer.Write("<tr><td><input type=\"checkbox\" name=\"" + UniqueID + "$sel\" value=\"" + H(Store.Json(row)) + "\" /></td>");
                foreach (Column c in columns) writer.Write("<td>" + H(c.Cell(row)) + "</td>");
                writer.Write("</tr>");
            }
            writer.Write("</table></div>");
        }
    }

    public class Column : Component
    {
        public string Text { get { return Get("Text", ""); } set { ViewState["Text"] = value; } }
        public string DataIndex { get { return Get("DataIndex", ""); } set { ViewState["DataIndex"] = value; } }

        internal virtual string Cell(JObject row) { return Store.Text(row, DataIndex); }
    }

    public class DateColumn : Column
    {
        public string Format { get { return Get("Format", ""); } set { ViewState["Format"] = value; } }

        internal override string Cell(JObject row)
        {
            JValue v = Store.Field(row, DataIndex) as JValue;
            return v != null && v.Value is DateTime ? ((DateTime)v.Value).ToString(Format, CultureInfo.InvariantCulture) : base.Cell(row);
        }
    }

    public class GridView : Component
    {
    }
}
