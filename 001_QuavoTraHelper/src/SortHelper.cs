/*
 * Stores and reads rows of the WFSORT table through the nested WFSORT entity. Each public method
 * opens its own session from SessionFactory, makes one call on that session's connection and
 * disposes the session when its using block ends, so no connection or transaction is shared
 * between calls.
 */
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Business.Entity;
using DapperExtensions;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;

namespace QuavoTra.Helper
{
    public class SortHelper
    {
        /// <summary>
        /// Row shape of the WFSORT table; SORT_ID carries IsKey and is the key that Add fills in.
        /// </summary>
        [QuavoTra.Engine.Business.Entity.Table("WFSORT")]
        public class WFSORT
        {
            [IsKey]
            public string SORT_ID { get; set; }
            public string SORT_NAME { get; set; }
            public string SORT_DSCR { get; set; }
            public int? SEQ_NO { get; set; }
            public string REMARK { get; set; }
            public string PARENT_ID { get; set; }
            public string SORT_TYPE { get; set; }
        }
        /// <summary>
        ///增加一条记录
        /// </summary>
        /// <param name="_wfsort"></param>
        /// <returns></returns>
        public int Add(WFSORT _wfsort)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                // Any SORT_ID the caller set is overwritten with a new GUID string, and because
                // the caller's own object is changed, the caller can read the new key after the
                // call.
                _wfsort.SORT_ID = Guid.NewGuid().ToString();
                return session.Connection.LYInsert<WFSORT>(_wfsort);
            }

        }
        /// <summary>
        ///从数据库中删除一条记录
        /// </summary>
        /// <param name="_wfsort"></param>
        /// <returns></returns>
        public int Delete(WFSORT _wfsort)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                return session.Connection.LYDelete<WFSORT>(_wfsort);
            }
        }
        /// <summary>
        ///更新记录
        /// </summary>
        /// <param name="_wfsort"></param>
        /// <returns></returns>
        public int Update(WFSORT _wfsort)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                return session.Connection.LYUpdate<WFSORT>(_wfsort);
            }
        }
        /// <summary>
        ///查询一条记录
        /// </summary>
        /// <param name="_wfsort"></param>
        /// <returns></returns>
        public WFSORT Get(WFSORT _wfsort)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                return session.Connection.LYGetByID<WFSORT>(_wfsort);
            }
        }
        /// <summary>
        ///获取表中list集合
        /// </summary>
        /// <param name="SortType">分类类型，为空时返回全部</param>
        /// <returns></returns>
        public List<WFSORT> GetList(string SortType = null)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                // The whole table is loaded before any filtering, so the type filter below runs in
                // memory over every row.
                var ResultList = session.Connection.GetList<WFSORT>().ToList<WFSORT>();
                // Only a null SortType skips the filter; any other value, including an empty one,
                // keeps just the rows whose SORT_TYPE equals it exactly under case-sensitive
                // string comparison.
                if (SortType != null)
                {
                    return ResultList.Where(x => (x.SORT_TYPE == SortType)).ToList<WFSORT>();
                }
                else
                {
                    return ResultList;
                }

            }
        }
    }



}
