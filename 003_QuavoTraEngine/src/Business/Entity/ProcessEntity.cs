/*
 * Maps one WfProcess row; DapperExtensionsMethods reads its [Table] and [IsKey] attributes to
 * build its SQL.
 */
using System;
using DapperExtensions;

namespace QuavoTra.Engine.Business.Entity
{
    /// <summary>
    /// 流程定义：名称、表单及定义文件所在（WfProcess 表）
    /// </summary>
    [Table("WfProcess")]
    public class ProcessEntity
    {
        /// <summary>
        /// The only key: it is the where column of update, delete and read by ID, and it is left
        /// out of the update set.
        /// </summary>
        [IsKey]
        public Guid ProcessGUID { get; set; }
        public string ProcessName { get; set; }
        /// <summary>
        /// 流程的表单：表单ID，或 "表单ID#地址"
        /// </summary>
        public string PageUrl { get; set; }
        public string XmlFileName { get; set; }
        public string XmlFilePath { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastUpdatedDateTime { get; set; }
    }
}
