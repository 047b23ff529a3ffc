/*
 * Reads and writes WFREFER rows, which tie a business record and process definition to a process
 * instance, through a repository created on first use. Inserts and updates hand the entity to the
 * repository and return its row count. The two lookups run parameterized selects and return the
 * first matching row or null.
 */
using System.Linq;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Service;
using QuavoTra.Engine.Utility;


namespace QuavoTra.Helper
{
    /// <summary>
    /// 工作引擎状态与具体业务的状态关系对应表时间操作
    /// </summary>
    public class WFREFERMethod
    {
        /// <summary>
        /// Provider-specific parameter marker from configuration, placed in front of each parameter
        /// name in the select text.
        /// </summary>
        private string ParameterPrefix = ConfigHelper.ParameterPrefix;

         private Repository _wfreferRepository = null;

        private Repository WFREFERRepository {
            get {
                if (_wfreferRepository == null) _wfreferRepository = RepositoryFactory.CreateRepository();
                return _wfreferRepository;
            }
        }
        /// <summary>
        /// 插入相关记录表
        /// </summary>
        /// <param name="wfrefer"></param>
        /// <returns></returns>
        public int InsertProcess(WFREFER wfrefer)
        {
            int rows = WFREFERRepository.LYInsert<WFREFER>(wfrefer, null);
            return rows;
        }
       
        /// <summary>
        /// 修改相关记录
        /// </summary>
        /// <param name="wfrefer"></param>
        /// <returns></returns>
        public int UpdateProcess(WFREFER wfrefer)
        {
            int rows = 0;
            rows = WFREFERRepository.LYUpdate<WFREFER>(wfrefer, null);

            return rows;
        }

        /// <summary>
        /// 得到一个流程实体
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <returns></returns>
        public WFREFER GetProcessByRECORDGUID(string RECORDGUID, string PROCESSGUID)
        {
            // Both RECORDGUID and PROCESSGUID must match, so one record can be linked to several
            // process definitions. If more than one row matches, only the first is returned.
            var entities = WFREFERRepository.Query<WFREFER>("SELECT * FROM WFREFER T WHERE T.RECORDGUID=" + ParameterPrefix + "RECORDGUID AND T.PROCESSGUID=" + ParameterPrefix + "PROCESSGUID", new { RECORDGUID = RECORDGUID, PROCESSGUID = PROCESSGUID }, true).ToList();

            return entities.FirstOrDefault();
        }

        /// <summary>
        /// 得到一个流程实体
        /// </summary>
        /// <param name="PROCESSINSTANCEID"></param>
        /// <returns></returns>
        public WFREFER GetProcessByPROCESSINSTANCEID(int PROCESSINSTANCEID)
        {

            // Matches on PROCESSINSTANCEID, which the entity marks as its key; the result is null
            // when no row exists.
            var entities = WFREFERRepository.Query<WFREFER>("SELECT * FROM WFREFER T WHERE T.PROCESSINSTANCEID=" + ParameterPrefix + "PROCESSINSTANCEID", new { PROCESSINSTANCEID = PROCESSINSTANCEID }, true).ToList();


            return entities.FirstOrDefault();
        }
    }
}
