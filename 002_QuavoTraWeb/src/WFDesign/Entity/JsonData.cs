/*
 * Plain data classes that mirror the flow designer's JSON. A JsonData root holds the title, an
 * initNum and three lists of nodes, lines and areas, and each list item is a property bag with no
 * behavior. Every field except initNum and the three permission lists on nodeData is a string,
 * including positions, sizes, types and flags, so nothing here validates or converts values.
 * Binding is by property name, so renaming a property changes the JSON key it reads and writes.
 */
using System.Collections.Generic;
using System.Linq;
using QuavoTra.Helper.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Xpdl;
using System.Web;
using System.Xml.Serialization;
using QuavoTra.Engine.Business.Entity;
namespace QuavoTra.Web.WFDesign.Entity
{
  /// <summary>
  /// JSon对象
  /// </summary>
  public class JsonData
  {
        /// <summary>
        /// 启动节点ID
        /// </summary>
        public int initNum { get; set; }
        /// <summary>
        /// 流程标题
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 节点列表
        /// </summary>
        public IList<nodeData> nodes { get; set; }
        /// <summary>
        /// 节点连接列表
        /// </summary>
        public IList<lineData> lines { get; set; }
        /// <summary>
        /// 区域列表
        /// </summary>
        public IList<areaData> areas { get; set; }
    }
 
  /// <summary>
  /// 区域对象
  /// </summary>
  public class areaData
  {
    /// <summary>
    /// An area has no id and no member list, so it carries only its own label, box, colour and alt
    /// text.
    /// </summary>
    public string name { get; set; }
    /// <summary>
    /// Position and size stay as strings, as in nodeData, so a value such as "120" must be parsed
    /// before any arithmetic.
    /// </summary>
    public string left { get; set; }
    public string top { get; set; }
    public string width { get; set; }
    public string height { get; set; }
    public string color { get; set; }
    public string alt { get; set; }
  }
  /// <summary>
  /// 线条对象
  /// </summary>
  public class lineData
  {
    public string name { get; set; }
    /// <summary>
    /// from and to are plain strings; nothing here checks them against the ids in the nodes list,
    /// so an edge pointing at a missing node still deserializes without error.
    /// </summary>
    public string from { get; set; }
    public string to { get; set; }
    public string type { get; set; }
    public string M { get; set; }
    public string marked { get; set; }
    public string alt { get; set; }

    /// <summary>
    /// A line carries both name and id, and the extension fields below travel with it as text.
    /// priority is a string too, so "10" sorts before "9" unless it is parsed first.
    /// </summary>
    public string id { get; set; }
    //扩展
    /// <summary>
    /// 迁移类型
    /// </summary>
    public string TransitionType { get; set; }
    /// <summary>
    /// 条件文本
    /// </summary>
    public string conditiontext { get; set; }
    /// <summary>
    /// 条件类型
    /// </summary>
    public string conditiontype { get; set; }
    /// <summary>
    /// 优先级
    /// </summary>
    public string priority { get; set; }
    /// <summary>
    /// 并行选项
    /// </summary>
    public string parallelOption { get; set; }
    
  }
  /// <summary>
  /// 节点对象
  /// </summary>
  public class nodeData
  {
    public string name { get; set; }
    public string left { get; set; }
    public string top { get; set; }
    public string width { get; set; }
    public string height { get; set; }
    /// <summary>
    /// type is free text, as are the gateway, complex and merge fields below; no enum conversion
    /// happens in this class.
    /// </summary>
    public string type { get; set; }
    public string marked { get; set; }
    public string alt { get; set; }
    //自身ID
    /// <summary>
    /// 自身ID
    /// </summary>
    public string id { get; set; }
    ///扩展
    ///<summary>
    ///快捷方式
    ///</summary>
    public string idour { get; set; }
    ///<summary>
    ///子流程自动展开
    ///</summary>
    public string open { get; set; }
    ///<summary>
    ///子流程快捷方式
    ///</summary>
    public string subid { get; set; }
    ///<summary>
    ///网关拆分合并类型
    ///</summary>
    public string gatewaySplitJoinType { get; set; }
    ///<summary>
    ///网关方向类型表达式的类型
    ///</summary>
    public string GatewayDirectionEnum { get; set; }
    ///<summary>
    ///开始节点复杂类型枚举
    ///</summary>
    public string ComplexTypeEnum { get; set; }
    /// <summary>
    /// 开始节点复杂类型枚举
    /// </summary>
    public string MergeTypeEnum { get; set; }
    /// <summary>
    /// 完成顺序
    /// </summary>
    public string completeorder { get; set; }
    #region 事件
    /// <summary>
    /// 程序集名
    /// </summary>
    public string assembly { get; set; }
    /// <summary>
    /// 接口名
    /// </summary>
    public string Ainterface { get; set; }
    /// <summary>
    /// model类
    /// </summary>
    public string modelclass { get; set; }
    /// <summary>
    /// 方法
    /// </summary>
    public string method { get; set; }
    /// <summary>
    /// 后置事件
    /// </summary>
    public string methodafter { get; set; }
    /// <summary>
    /// 撤回方法
    /// </summary>
    public string methodback { get; set; }
    /// <summary>
    /// 撤回后置事件
    /// </summary>
    public string methodbackafter { get; set; }
    /// <summary>
    /// 条件执行方法
    /// </summary>
    public string methodcondition { get; set; }

    #endregion
    #region 按钮权限
    /// <summary>
    /// 按钮权限
    /// </summary>
    public List<ButtonControl2> Buttons { get; set; }
    #endregion
    #region 角色权限
    /// <summary>
    /// 角色权限
    /// </summary>
    public List<RoleModel2> Roles { get; set; }
    #endregion
    #region 参与者
    /// <summary>
    /// 参与者
    /// </summary>
    public List<Performer2> Users { get; set; }
    #endregion 
   
  }
}
