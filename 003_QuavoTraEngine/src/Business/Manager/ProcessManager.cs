/*
 * Reads and writes WfProcess rows through its own repository. Unlike ProcessInstanceRelated, these
 * methods take no session, and only GetAllProcess can join a caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Utility;

namespace QuavoTra.Engine.Business.Manager
{
    /// <summary>
    /// 流程定义的读写（WfProcess 表）
    /// </summary>
    public class ProcessManager
    {
        private readonly Repository _repository = RepositoryFactory.CreateRepository();

        /// <summary>
        /// 全部流程，按名称排序；给出事务时在其连接上读取
        /// </summary>
        public IList<ProcessEntity> GetAllProcess(IDbTransaction trans)
        {
            const string sql = "select * from WfProcess order by ProcessName";
            // With a transaction, the query runs on that transaction's connection and sees its
            // uncommitted rows. Without one, the repository supplies the connection.
            return (trans == null ? _repository.Query<ProcessEntity>(sql) : _repository.Query<ProcessEntity>(trans.Connection, sql, trans, null, true)).ToList();
        }

        public ProcessEntity GetById(Guid processGUID)
        {
            // The placeholder is built from ConfigHelper.ParameterPrefix and matches the
            // ProcessGUID property of the parameter object. FirstOrDefault gives null for an
            // unknown GUID.
            string sql = "select * from WfProcess where ProcessGUID = " + ConfigHelper.ParameterPrefix + "ProcessGUID";
            return _repository.Query<ProcessEntity>(sql, new { ProcessGUID = processGUID }).FirstOrDefault();
        }

        /// <summary>
        /// 定义文件为 xmlFilePath 下 xmlFileName 的流程
        /// </summary>
        public IEnumerable<ProcessEntity> GetByRoute(string xmlFileName, string xmlFilePath)
        {
            string p = ConfigHelper.ParameterPrefix;
            string sql = "select * from WfProcess where XmlFileName = " + p + "XmlFileName and XmlFilePath = " + p + "XmlFilePath";
            return _repository.Query<ProcessEntity>(sql, new { XmlFileName = xmlFileName, XmlFilePath = xmlFilePath });
        }

        /// <summary>
        /// 新增流程；没有 ProcessGUID 的先得到一个新的
        /// </summary>
        public void Insert(ProcessEntity entity)
        {
            if (entity.ProcessGUID == Guid.Empty)
            {
                // The new GUID is written back into the caller's entity, so after Insert the
                // entity holds the key that was stored.
                entity.ProcessGUID = Guid.NewGuid();
            }
            _repository.LYInsert(entity);
        }

        public void Update(ProcessEntity entity)
        {
            _repository.LYUpdate(entity);
        }

        public void Delete(Guid processGUID)
        {
            // Only ProcessGUID identifies the row; the other properties stay at their defaults.
            _repository.LYDelete(new ProcessEntity { ProcessGUID = processGUID });
        }
    }
}
