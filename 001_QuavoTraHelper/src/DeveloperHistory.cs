/*
 * Moves a process instance's WFREFER row and its WFTASKS rows into history types inside one
 * database session. DeleteWfreferAndWfTasks opens the session and runs the reference-row step
 * first and the task step second. Each step deletes a row and then inserts the same data as its
 * history type, using the session's connection and transaction. The repository is created on first
 * use and reused by later calls on the same instance.
 */
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using System.Collections.Generic;
using System.Linq;
using System;

namespace QuavoTra.Helper
{
    public class DeveloperHistory
    {
        private Repository _instanceRepository;
        private Repository InstanceRepository
        {
            get
            {
                if (_instanceRepository == null)
                {
                    _instanceRepository = RepositoryFactory.CreateRepository();
                }
                return _instanceRepository;
            }
        }

        public void DeleteWfreferAndWfTasks(int ProcessInstanceID)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                try
                {
                    // Both steps receive the same session, so their deletes and inserts share one
                    // connection and transaction.
                    DeleteWfRefer(ProcessInstanceID, session);
                    DeleteWfTasks(ProcessInstanceID, session);

                }
                catch (Exception e)
                {
                    // Nothing is moved: the caller learns of the failure.
                    session.RollbackTransaction();
                    throw;
                }

            }
        }

        private void DeleteWfRefer(int ProcessInstanceID, IDbSession session)
        {
            // The row is looked up through WFREFERMethod without this session, and a missing row
            // is skipped without error.
            WFREFER model = new WFREFERMethod().GetProcessByPROCESSINSTANCEID(ProcessInstanceID);
            if (model != null)
            {
                this.InstanceRepository.LYDelete<WFREFER>(session.Connection, model, session.Transaction);
                this.InstanceRepository.LYInsert<WFREFERHistory>(session.Connection, model, session.Transaction);
            }
        }
        private void DeleteWfTasks(int ProcessInstanceID, IDbSession session)
        {
            // All tasks of the instance are read inside the session's transaction. Each task is
            // deleted by TaskID and then inserted as TaskEntityHistory.
            IEnumerable<QuavoTra.Engine.Business.Entity.TaskEntity> models = InstanceRepository.Query<QuavoTra.Engine.Business.Entity.TaskEntity>(session.Connection, "select * from WFTASKS where PROCESSINSTANCEID=" + ProcessInstanceID.ToString(), session.Transaction, null, true);

            foreach (var m in models)
            {
                this.InstanceRepository.Delete<QuavoTra.Engine.Business.Entity.TaskEntity>(session.Connection, m.TaskID, session.Transaction);
                this.InstanceRepository.Insert<QuavoTra.Engine.Business.Entity.TaskEntityHistory>(session.Connection, m, session.Transaction);
            }
        }
    }
}
