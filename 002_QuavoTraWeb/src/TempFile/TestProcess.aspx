<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="TestProcess.aspx.cs" Inherits="QuavoTra.Web.TempFile.TestProcess" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>流程测试</title>
    <style>body { font: 14px sans-serif; } label { display: inline-block; width: 9em; } button { margin: .2em; }</style>
    <script>
        function View(processInstanceID) {
            window.open('../WFDesign/Design/ViewFlow.aspx?ProcessInstanceID=' + processInstanceID + '&TaskID=0');
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <ext:ResourceManager ID="MainResourceMgr" runat="server" />
        <ext:FormPanel ID="QueryForm" runat="server" Title="流程测试">
            <ext:ComboBox ID="PROCESSGUID_SELECT" runat="server" FieldLabel="流程" />
            <ext:ComboBox ID="IDType" runat="server" FieldLabel="ID类型" Value="1">
                <asp:ListItem Value="1" Text="业务记录ID" />
                <asp:ListItem Value="2" Text="流程实例ID" />
            </ext:ComboBox>
            <ext:TextField ID="Text_RECORDGUID" runat="server" FieldLabel="记录ID/流程实例ID" />
            <ext:Button ID="Btn_ViewProcess" runat="server" Text="查看流程" OnDirectClick="Btn_ViewProcess_Event" />
            <ext:TextField ID="TextField1" runat="server" FieldLabel="下一步执行人" />
            <ext:TextField ID="TextField2" runat="server" FieldLabel="条件TaskType" />
            <div>
                <ext:Button ID="Btn_StartProcess" runat="server" Text="发起" OnDirectClick="Btn_StartProcess_Event" />
                <ext:Button ID="Btn_RunProcess" runat="server" Text="运行" OnDirectClick="Btn_RunProcess_Event" />
                <ext:Button ID="Btn_RunProcessSave" runat="server" Text="保存" OnDirectClick="Btn_RunProcessSave_Event" />
                <ext:Button ID="Button1" runat="server" Text="获取下一步执行人" OnDirectClick="Btn_GetNext_Event" />
                <ext:Button ID="Btn_Withdraw" runat="server" Text="撤回" OnDirectClick="Btn_Withdraw_Event" />
                <ext:Button ID="Btn_SendBack" runat="server" Text="退回" OnDirectClick="Btn_SendBack_Event" />
                <ext:Button ID="Btn_Reverse" runat="server" Text="返签" OnDirectClick="Btn_Reverse_Event" />
                <ext:Button ID="Btn_SetTaskRead" runat="server" Text="已阅" OnDirectClick="Btn_SetTaskRead_Event" />
                <ext:Button ID="Btn_Entrust" runat="server" Text="委托" OnDirectClick="Btn_Entrust_Event" />
                <ext:Button ID="Btn_Fly" runat="server" Text="跳转" OnDirectClick="Btn_Fly_Event" />
                <ext:Button ID="Button2" runat="server" Text="修改执行人" OnDirectClick="Btn_UpdateProcess_Event" />
            </div>
        </ext:FormPanel>
    </form>
</body>
</html>
