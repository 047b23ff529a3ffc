/*
 * Checks the process table's manager: inserting, looking up by route, by id and in full, updating
 * and deleting. It also checks that `GetAllProcess` reads on a transaction it is handed, and that
 * a `ProcessModel` built from a process GUID finds its XML file through the stored process row.
 */
using System;
using System.Linq;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Xpdl;
using Xunit;

namespace QuavoTra.Tests
{
    public class ProcessManagerTests
    {
        private readonly ProcessManager _pm = new ProcessManager();

        [Fact]
        public void InsertsFindsUpdatesAndDeletesAProcess()
        {
            var entity = new ProcessEntity { ProcessName = "请假", PageUrl = "0", XmlFilePath = "Test", XmlFileName = "Route" + Guid.NewGuid().ToString("N") + ".xml", CreatedDateTime = DateTime.Now, LastUpdatedDateTime = DateTime.Now };
            _pm.Insert(entity);
            // `Insert` assigns the GUID itself when the entity comes in without one.
            Assert.NotEqual(Guid.Empty, entity.ProcessGUID);

            // A route is the file name together with the path. The same file under another path
            // matches nothing.
            Assert.Equal(entity.ProcessGUID, _pm.GetByRoute(entity.XmlFileName, entity.XmlFilePath).Single().ProcessGUID);
            Assert.Empty(_pm.GetByRoute(entity.XmlFileName, "Other"));
            Assert.Contains(_pm.GetAllProcess(null), p => p.ProcessGUID == entity.ProcessGUID);

            entity.PageUrl = "4#Form/Sign.aspx";
            _pm.Update(entity);
            Assert.Equal("4#Form/Sign.aspx", _pm.GetById(entity.ProcessGUID).PageUrl);

            _pm.Delete(entity.ProcessGUID);
            Assert.Null(_pm.GetById(entity.ProcessGUID));
        }

        [Fact]
        public void GetAllProcessReadsOnTheGivenTransaction()
        {
            var entity = new ProcessEntity { ProcessGUID = Guid.NewGuid(), ProcessName = "未提交", CreatedDateTime = DateTime.Now, LastUpdatedDateTime = DateTime.Now };
            using (var session = SessionFactory.CreateSession())
            {
                RepositoryFactory.CreateRepository().LYInsert(entity, session.Transaction);
                // A row inserted inside an open transaction is seen only by a read on that
                // transaction. A read passed null does not see it, and the rollback then leaves no
                // row behind.
                Assert.Contains(_pm.GetAllProcess(session.Transaction), p => p.ProcessGUID == entity.ProcessGUID);
                Assert.DoesNotContain(_pm.GetAllProcess(null), p => p.ProcessGUID == entity.ProcessGUID);
                session.RollbackTransaction();
            }
        }

        [Fact]
        public void ProcessModelFindsItsFileThroughTheProcessRow()
        {
            // `Leave` with `Guid.Empty` lets `Insert` assign the GUID, and the row then points at
            // `Test/Leave.xml`.
            var entity = ProcessModelTests.Leave(Guid.Empty);
            _pm.Insert(entity);
            Assert.Equal(ProcessModelTests.A(1), new ProcessModel(entity.ProcessGUID).GetStartActivity().ActivityGUID);
            // A GUID that has no process row throws `ApplicationException` once the model needs
            // its file.
            Assert.Throws<ApplicationException>(() => new ProcessModel(Guid.NewGuid()).GetActivityList());
        }
    }
}
