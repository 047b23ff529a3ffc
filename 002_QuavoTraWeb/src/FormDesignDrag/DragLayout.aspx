<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DragLayout.aspx.cs" Inherits="QuavoTra.Web.FormDesignDrag.DragLayout" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>表单设计</title>
</head>
<body>
    <h3>表单设计</h3>
    <input type="hidden" id="FORM_ID" />
    <p>表单名称 <input id="FORM_NAME" /> 数据表(FORM_DESC) <input id="FORM_DESC" title="表单的值同时写入该表，可空" /></p>
    <p>表单HTML（input、textarea、select 以 id 为字段名；id 为 Btn_CisSaveForm 的按钮保存表单）</p>
    <textarea id="LAYOUTHTML" rows="14" cols="110" oninput="preview()"></textarea>
    <p><button type="button" onclick="save(false)">保存</button> <button type="button" onclick="save(true)">复制为新表单</button> <span id="msg"></span></p>
    <h4>预览</h4>
    <div id="view" style="border:1px dashed #999;padding:8px"></div>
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
