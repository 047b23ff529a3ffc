<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DragLayout2.aspx.cs" Inherits="QuavoTra.Web.FormDesignDrag.DragLayout2" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>表单设计（数据集）</title>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false">
        <h3>表单设计（数据集）</h3>
        <input type="hidden" id="FORM_ID" />
        <p>表单名称 <input id="FORM_NAME" /> 数据表(FORM_DESC) <input id="FORM_DESC" title="表单的值同时写入该表，可空" /></p>
        <fieldset>
            <legend>数据集（先保存表单）</legend>
            <p>名称 <input id="DS_NAME" size="12" /> SQL <input id="DS_SQL" size="70" title="可用 :FLOW.ProcessInstanceID、:FORM.控件ID 等参数" />
                <button type="button" onclick="ds('DataSet_Save')">保存数据集</button> <button type="button" onclick="ds('DataSet_Del')">删除数据集</button></p>
            <p>文本框取数据集字段：数据集 <asp:DropDownList ID="Ds" runat="server" onchange="fields()" /> 字段 <asp:DropDownList ID="DsField" runat="server" />
                控件ID <input id="BIND_ID" size="12" /> <button type="button" onclick="bindText()">插入文本框</button></p>
            <p>下拉框取数据集（第一列为值，第二列为文字）：数据集 <asp:DropDownList ID="DsDrop" runat="server" />
                控件ID <input id="DROP_ID" size="12" /> <button type="button" onclick="bindDrop()">插入下拉框</button></p>
        </fieldset>
        <p>表单HTML（input、textarea、select 以 id 为字段名；id 为 Btn_CisSaveForm 的按钮保存表单）</p>
        <textarea id="LAYOUTHTML" rows="14" cols="110" oninput="preview()"></textarea>
        <p><button type="button" onclick="save(false)">保存</button> <button type="button" onclick="save(true)">复制为新表单</button> <span id="msg"></span></p>
        <h4>预览</h4>
        <div id="view" style="border:1px dashed #999;padding:8px"></div>
    </form>
    <script>
        function $(id) { return document.getElementById(id); }
        function post(url, data, done) {
            var x = new XMLHttpRequest(), f = [];
            for (var k in data) f.push(k + '=' + encodeURIComponent(data[k]));
            x.onload = function () { done(x.responseText); };
            x.open('POST', url);
            x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            x.send(f.join('&'));
        }
        function preview() { $('view').innerHTML = $('LAYOUTHTML').value; }
        function add(html) { $('LAYOUTHTML').value += '\n' + html; preview(); }
        // A text box showing a field of a data set's first row; a drop-down listing a data set's rows.
        function bindText() { add('<input type="text" id="' + $('BIND_ID').value + '" data-ds="' + $('Ds').value + '" data-field="' + $('DsField').value + '" />'); }
        function bindDrop() { add('<select id="' + $('DROP_ID').value + '" data-ds="' + $('DsDrop').value + '"></select>'); }
        // The form's input, textarea and select fields: {count, list: [{id, name, type, value, checked}]}.
        function elements(html) {
            var d = document.createElement('div'), list = [];
            d.innerHTML = html;
            var els = d.querySelectorAll('input,textarea,select');
            for (var i = 0; i < els.length; i++) {
                var e = els[i], o = { id: e.id, name: e.title || e.name || e.id, type: e.type, value: e.value };
                if (!e.id) continue;
                if (e.type == 'checkbox' || e.type == 'radio') o.checked = String(e.checked);
                list.push(o);
            }
            return JSON.stringify({ count: String(list.length), list: list });
        }
        function save(copy) {
            var html = $('LAYOUTHTML').value;
            preview();
            post('saveLayout.ashx', { FORM_ID: copy ? '' : $('FORM_ID').value, FORM_NAME: $('FORM_NAME').value, FORM_DESC: $('FORM_DESC').value,
                LAYOUT: html, LAYOUTHTML: html, LAYOUTHTMLElement: elements(html) }, function (id) {
                if (+id > 0) $('FORM_ID').value = id;
                $('msg').innerHTML = +id > 0 ? '已保存，表单ID ' + id : '保存失败';
            });
        }
        function options(list, items, text) {
            list.innerHTML = '';
            for (var i = 0; i < items.length; i++) list.add(new Option(items[i][text].trim(), items[i][text].trim()));
        }
        // The data sets of the form (with a blank first entry) into Ds and DsDrop.
        function sets() {
            post('saveDB.ashx', { DataSetOrPara: 'DataSet', FORM_ID: $('FORM_ID').value }, function (t) {
                var items = [{ DS_NAME: '' }].concat(JSON.parse(t));
                options($('Ds'), items, 'DS_NAME'); options($('DsDrop'), items, 'DS_NAME'); options($('DsField'), [], '');
            });
        }
        function ds(action) {
            if (!$('FORM_ID').value) return alert('请先保存表单');
            post('saveDB.ashx', { DataSetOrPara: action, FORM_ID: $('FORM_ID').value, DS_NAME: $('DS_NAME').value, DS_SQL: $('DS_SQL').value }, sets);
        }
        function fields() {
            options($('DsField'), [], '');
            if ($('Ds').value) post('saveDB.ashx', { DataSetOrPara: 'DataSet_Field', FORM_ID: $('FORM_ID').value, DS_NAME: $('Ds').value }, function (t) {
                options($('DsField'), t ? JSON.parse(t) : [], 'fieldname');
            });
        }
        var ini = /[?&]INI_FORM_ID=(\d+)/.exec(location.search);
        if (ini) post('saveLayout.ashx', { INI_FORM_ID: ini[1] }, function (t) {
            var f = JSON.parse(t);
            $('FORM_ID').value = f.FORM_ID; $('FORM_NAME').value = f.FORM_NAME || ''; $('FORM_DESC').value = f.FORM_DESC || '';
            $('LAYOUTHTML').value = f.LAYOUTHTML || '';
            preview();
        });
    </script>
</body>
</html>
