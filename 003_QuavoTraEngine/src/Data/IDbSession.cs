using System;
using System.Data;

namespace QuavoTra.Engine.Data
{
    /// <summary>
    /// An open connection with its transaction.
    /// </summary>
    public interface IDbSession : IDisposable
    {
        IDbConnection Connection { get; }
        IDbTransaction Transaction { get; }
        void RollbackTransaction();
    }
}
