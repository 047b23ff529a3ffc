namespace QuavoTra.Engine.Xpdl
{
    /// <summary>
    /// 流程定义文件中的路径
    /// </summary>
    public static class XPDLDefinition
    {
        /// <summary>
        /// WorkflowProcess 节点（带 initNum）
        /// </summary>
        public static string StrXmlWorkflowProcessPath { get { return "Package/WorkflowProcess"; } }
    }
}
