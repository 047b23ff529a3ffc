<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Layout.aspx.cs" Inherits="QuavoTra.Web.Layout.Layout" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>工作流</title>
    <style>
        body { margin: 0; font: 14px sans-serif; display: flex; height: 100vh; }
        nav { width: 14em; padding: .5em; border-right: 1px solid #ccc; overflow: auto; }
        nav a { display: block; padding: .2em 0; }
        nav h4 { margin: .8em 0 .2em; }
        iframe { flex: 1; border: 0; height: 100%; }
    </style>
</head>
<body>
    <nav>
        <h4>我的任务</h4>
        <a href="ListTemplate.aspx?TasksType=3" target="main">待办任务</a>
        <a href="ListTemplate.aspx?TasksType=7" target="main">已阅任务</a>
        <a href="ListTemplate.aspx?TasksType=4" target="main">已办任务</a>
        <a href="ListTemplate.aspx?TasksType=5" target="main">委托任务</a>
        <a href="ListTemplate.aspx?TasksType=6" target="main">他人处理</a>
        <a href="ListTemplate.aspx?TasksType=1" target="main">我发起的流程</a>
        <a href="ListTemplate.aspx?TasksType=2" target="main">我办结的流程</a>
        <a href="../TaskList/AllTaskList.aspx" target="main">全部待办(批量)</a>
        <a href="../Remind/UserMessage.aspx" target="main">我的提醒</a>
        <h4>流程与表单</h4>
        <a href="../TaskList/ProcessList.aspx" target="main">流程列表(发起流程)</a>
        <a href="../WFDesign/Design/AddFlow.aspx" target="main">新建流程</a>
        <a href="../TaskList/FormList.aspx" target="main">表单列表</a>
        <a href="../FormDesignDrag/DragLayout2.aspx" target="main">新建表单</a>
        <h4>统计与测试</h4>
        <a href="../TempFile/ShowTasks.aspx" target="main">任务统计</a>
        <a href="../TempFile/TestProcess.aspx" target="main">流程测试</a>
        <h4>开发教学</h4>
        <a href="../StartProcess.aspx" target="main">发起流程</a>
        <span>运行流程：流程的页面地址设为“表单ID#../RunProcessTeach.aspx”后，在办理任务时打开</span>
    </nav>
    <iframe name="main" src="ListTemplate.aspx?TasksType=3"></iframe>
</body>
</html>
