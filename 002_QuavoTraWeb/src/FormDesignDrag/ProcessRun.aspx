<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ProcessRun.aspx.cs" Inherits="QuavoTra.Web.FormDesignDrag.ProcessRun" %>
<%@ Register TagPrefix="wf" Namespace="QuavoTra.Helper" Assembly="QuavoTra.Helper" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>办理任务</title>
</head>
<body>
    <form id="form1" runat="server" onsubmit="collect()">
        <h3>办理任务 <%= HttpUtility.HtmlEncode(ActivityName) %></h3>
        <% if (IsPostBack) { %><script>location.replace(location.href);</script><% } %><%-- a draft was saved: show the task again --%>
        <div id="cisform"><%= LAYOUTHTML %></div>
        <% if (!string.IsNullOrEmpty(OutFrame)) { %><iframe id="OutFrame" src="<%= OutFrame %>" style="width:100%;height:480px;border:0"></iframe><% } %>
        <input type="hidden" id="txt_flowhtml" name="txt_flowhtml" />
        <wf:BehaviorHtml runat="server" />
    </form>
    <script>
        function $(id) { return document.getElementById(id); }
        function obj(s) { return s ? eval('(' + s + ')') : null; }
        // The form's values, its data sets ({name: [rows]} joined by 叒) and the activity's read-only and hidden fields.
        var form = $('cisform'), values = obj('<%= LAYOUTHTMLValue %>'), roles = obj('<%= LAYOUTHTMLRole %>'), data = {};
        '<%= QuavoTra.Helper.CommonHelper.String2Json(LAYOUTHTMLDBData) %>'.split('叒').forEach(function (s) { var o = obj(s); for (var k in o) data[k] = o[k]; });
        var bound = [].slice.call(form.querySelectorAll('[data-ds]')), rows = function (e) { return data[e.getAttribute('data-ds')] || []; };
        // A drop-down with data-ds lists its data set's rows (first column the value, second the text).
        bound.forEach(function (e) {
            if (e.tagName == 'SELECT') rows(e).forEach(function (r) { var v = Object.keys(r).map(function (k) { return r[k]; }); e.add(new Option(v[v.length > 1 ? 1 : 0], v[0])); });
        });
        (values ? values.list : []).forEach(function (v) {
            var e = $(v.id), c = v.checked != null ? v.checked : v.Checked;
            if (!e) return;
            if (e.type == 'checkbox' || e.type == 'radio') e.checked = c == 'true';
            else if (v.value != null) e.value = v.value;
        });
        // A field with data-ds and data-field that holds nothing shows that field of the first row.
        bound.forEach(function (e) {
            var r = rows(e)[0], f = (e.getAttribute('data-field') || '').toLowerCase();
            if (e.tagName != 'SELECT' && !e.value && r) for (var k in r) if (k.toLowerCase() == f) e.value = r[k];
        });
        (roles ? roles.list : []).forEach(function (r) {
            var e = $(r.id);
            if (!e) return;
            if (r.ISHIDE == 1) e.style.display = 'none';
            if (r.ISREADONLY == 1) { if (e.type == 'text' || e.type == 'textarea') e.readOnly = true; else e.disabled = true; }
        });
        // The form's values for the post: {count, list: [{id, name, type, value, checked}]}.
        function collect() {
            var list = [];
            [].forEach.call(form.querySelectorAll('input,textarea,select'), function (e) {
                var o = { id: e.id, name: e.title || e.name || e.id, type: e.type, value: e.value };
                if (!e.id) return;
                if (e.type == 'checkbox' || e.type == 'radio') o.checked = String(e.checked);
                list.push(o);
            });
            $('txt_flowhtml').value = JSON.stringify({ count: String(list.length), list: list });
        }
        // The form's own save button saves a draft.
        if ($('Btn_CisSaveForm')) $('Btn_CisSaveForm').onclick = function () { document.getElementsByName('IsSave')[0].click(); };
    </script>
</body>
</html>
