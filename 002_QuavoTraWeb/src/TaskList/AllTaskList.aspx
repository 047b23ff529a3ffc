<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AllTaskList.aspx.cs" Inherits="QuavoTra.Web.TaskList.AllTaskList" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>任务列表</title>
    <style>body { font: 14px sans-serif; } table { border-collapse: collapse; } td, th { padding: .2em .5em; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <ext:ResourceManager ID="MainResourceMgr" runat="server" />
        <ext:FormPanel ID="QueryForm" runat="server" Title="批量处理选中的任务">
            <ext:Button ID="SetRead_Batch" runat="server" Text="批量已阅" Grid="GridDevice" OnDirectClick="SetRead_Batch_Event" />
            <ext:Button ID="RunProcessStratight_Batch" runat="server" Text="批量按当前意见办理" Grid="GridDevice" OnDirectClick="RunProcessStratight_Batch_Event" />
            <ext:Button ID="SendBack_Batch" runat="server" Text="批量退回上一步" Grid="GridDevice" OnDirectClick="SendBack_Batch_Event" />
        </ext:FormPanel>
        <ext:GridPanel ID="GridDevice" runat="server" Title="任务">
            <ext:Store ID="Store_GridDevice" runat="server" OnReadData="InitGridDevice" />
            <ext:Column ID="C1" runat="server" Text="任务ID" DataIndex="TaskID" />
            <ext:Column ID="C2" runat="server" Text="流程" DataIndex="ProcessName" />
            <ext:Column ID="C3" runat="server" Text="标题" DataIndex="AppName" />
            <ext:Column ID="C4" runat="server" Text="当前步骤" DataIndex="ActivityName" />
            <ext:DateColumn ID="C5" runat="server" Text="接收时间" DataIndex="TACreatedDateTime" Format="yyyy-MM-dd HH:mm" />
            <ext:Column ID="C6" runat="server" Text="处理人" DataIndex="TAEndedByUserName" />
            <ext:DateColumn ID="C7" runat="server" Text="处理时间" DataIndex="TAEndedDateTime" Format="yyyy-MM-dd HH:mm" />
            <ext:DateColumn ID="C8" runat="server" Text="流程结束时间" DataIndex="EndedDateTime" Format="yyyy-MM-dd HH:mm" />
            <ext:Column ID="C9" runat="server" Text="流程结束人" DataIndex="EndedByUserName" />
            <ext:Column ID="C10" runat="server" Text="流程状态" DataIndex="ProcessState" />
            <ext:Column ID="C11" runat="server" Text="办理人" DataIndex="AssignedToUserName" />
            <ext:Column ID="C12" runat="server" Text="发起人" DataIndex="CreatedByUserName" />
            <ext:GridView ID="GridView1" runat="server" />
        </ext:GridPanel>
    </form>
</body>
</html>
