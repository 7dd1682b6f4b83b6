/*
 * Checks indexing of the sample database. The cases are incremental runs that apply DBChangeLog
 * rows in blocks and keep the last applied id in LastDBChangeLogId.txt, and workstations reindexed
 * through their sticky components and dropped on delete. The rest are disabled indexing, a full
 * rebuild on restart, and turning results into DataSets. xUnit creates a new instance for each
 * test, so the constructor resets and fully indexes the database before every test, starting each
 * one from change log id 1 and six indexed documents.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using BrariVan.Core.Credential;
using Xunit;

namespace BrariVan.Core.Search.Tests
{
    public class IndexJobTests
    {
        /// <summary>
        /// The file sits in the index folder, and after a run it holds the id of the last change
        /// log row applied.
        /// </summary>
        private static readonly string LastDBChangeLogIdPath = Path.Combine(SampleDatabase.IndexPath, "LastDBChangeLogId.txt");

        public IndexJobTests()
        {
            SampleDatabase.Reset();
            SampleDatabase.Index(false);
        }

        [Fact]
        public void IncrementalIndexAppliesTheChangeLogBlockByBlock()
        {
            // The file holds 1 after the constructor's index, so the change rows added below start
            // at id 2.
            Assert.Equal("1", File.ReadAllText(LastDBChangeLogIdPath));
            // Each change log row gives an id, a table, a key and a one-letter operation, and it
            // is added by hand next to the data change it describes.
            SampleDatabase.Execute(@"
                insert into TICKET values (4, 'Broken monitor', 'Flickers', 'CAT_HW');
                update TICKET set TITLE = 'Keyboard broken' where TICKET_ID = 2;
                delete from TICKET where TICKET_ID = 3;
                insert into DBChangeLog values (2, 'TICKET', '4', 'I');
                insert into DBChangeLog values (3, 'TICKET', '2', 'U');
                insert into DBChangeLog values (4, 'TICKET', '3', 'D');");
            using (ConfigurationFile configuration = new ConfigurationFile("BrariVan.Core.Search.config"))
            {
                // A block size of 2 splits the three new change rows into a block of two and a
                // block of one, so the run must go on past the first block. The sample file is
                // restored once the run is done.
                configuration.Section("General").Elements("Parameter").Single(e => (string)e.Attribute("name") == "IncrementalIndexBlockSize").SetAttributeValue("value", "2");
                configuration.Save();
                SampleDatabase.Index(true);
            }

            // Ticket 2 is found by its new title and ticket 4 by its inserted text, while the
            // deleted ticket 3 is no longer found.
            Assert.Equal(new[] { "2", "4" }, SampleDatabase.Keys(SampleDatabase.Search("Tickets", "broken"), "TICKET"));
            Assert.Equal(new[] { "4" }, SampleDatabase.Keys(SampleDatabase.Search("Tickets", "monitor flickers"), "TICKET"));
            Assert.Empty(SampleDatabase.Search("Tickets", "springfield office"));
            // The stored id moves to 4, the last row applied.
            Assert.Equal("4", File.ReadAllText(LastDBChangeLogIdPath));

            IncrementalIndexJobStatus status;
            using (Search search = SearchFactory.GetInstance(null)) status = search.GetIncrementalIndexJobStatus();
            DateTime? lastRun = status.LastRun;
            DateTime? lastCheck = status.LastCheck;
            Assert.NotNull(lastRun);
            Assert.False(status.IsRunning);

            // The pause lets LastCheck change by a measurable amount. The checks below read the
            // status object fetched before the second run, so they only pass if it reflects later
            // runs: with no new change rows, the id and LastRun stay the same while LastCheck
            // moves forward.
            System.Threading.Thread.Sleep(20);
            SampleDatabase.Index(true);
            Assert.Equal("4", File.ReadAllText(LastDBChangeLogIdPath));
            Assert.Equal(lastRun, status.LastRun);
            Assert.True(status.LastCheck > lastCheck);
        }

        [Fact]
        public void WorkstationsFollowTheirComponentsAndDeletes()
        {
            // Workstation 2 changes only through its sticky component row, and workstation 3 is
            // deleted with a change log value row that names WS_NAME.
            SampleDatabase.Execute(@"
                update WORKSTATION_STICKY_COMPONENTS set ComponentValue = 'Debian' where WORKSTATIONSTICKYCOMPONENTID = 2;
                insert into DBChangeLog values (2, 'WORKSTATION_STICKY_COMPONENTS', '2', 'U');
                delete from WORKSTAT where WS_NUM = 3;
                insert into DBChangeLog values (3, 'WORKSTAT', '3', 'D');
                insert into DBChangeLogValue values (3, 'WS_NAME');");
            SampleDatabase.Index(true);

            // Workstation 2 is found by its component's new value and nothing matches ubuntu any
            // more; workstation 1 still matches chicago, and the stored id ends at 3.
            Assert.Equal(new[] { "2" }, SampleDatabase.Keys(SampleDatabase.Search("Inventory", "debian"), "WORKSTAT"));
            Assert.Empty(SampleDatabase.Search("Inventory", "ubuntu"));
            Assert.Equal(new[] { "1" }, SampleDatabase.Keys(SampleDatabase.Search("Inventory", "chicago"), "WORKSTAT"));
            Assert.Equal("3", File.ReadAllText(LastDBChangeLogIdPath));
        }

        [Fact]
        public void DisabledIndexingLeavesTheIndexAlone()
        {
            // A ticket is inserted with a change row that must stay unapplied while indexing is
            // off.
            SampleDatabase.Execute("insert into TICKET values (4, 'Broken monitor', '', null); insert into DBChangeLog values (2, 'TICKET', '4', 'I');");
            using (Search search = SearchFactory.GetInstance(null))
            {
                // Disabling shows in both job statuses, and neither the incremental run nor
                // PerformFullIndexOnRestart makes the new ticket searchable while indexing is off.
                search.EnableIndexing(false);
                try
                {
                    Assert.False(search.GetCurrentFullIndexJobStatus().IsIndexingEnabled);
                    Assert.False(search.GetIncrementalIndexJobStatus().IsIndexingEnabled);
                    SampleDatabase.Index(true);
                    search.PerformFullIndexOnRestart();
                    Assert.Empty(SampleDatabase.Search("Tickets", "monitor"));
                }
                finally
                {
                    // Indexing is turned back on even when an assertion fails, so the instances
                    // created later do not start with indexing off.
                    search.EnableIndexing(true);
                }
                Assert.True(search.GetIncrementalIndexJobStatus().IsIndexingEnabled);
            }
            // Once indexing is enabled, the next incremental run applies the change row left over
            // and ticket 4 is found.
            SampleDatabase.Index(true);
            Assert.Equal(new[] { "4" }, SampleDatabase.Keys(SampleDatabase.Search("Tickets", "monitor"), "TICKET"));
        }

        [Fact]
        public void FullIndexOnRestartRebuildsTheConfiguredIndex()
        {
            // The ticket is inserted without a change log row, so only a full rebuild can add it
            // to the index.
            SampleDatabase.Execute("insert into TICKET values (4, 'Broken monitor', '', null);");
            using (Search search = SearchFactory.GetInstance(null))
            {
                DateTime? lastRun = search.GetCurrentFullIndexJobStatus().LastRun;
                // The index counts six documents before the rebuild and seven after it; the one
                // new ticket makes the difference.
                Assert.Equal(6, search.GetIndexInfo().DocCount);
                search.PerformFullIndexOnRestart();

                FullIndexJobStatus status = search.GetCurrentFullIndexJobStatus();
                Assert.Equal(100, status.PercentComplete);
                Assert.False(status.IsRunning);
                Assert.True(status.LastRun > lastRun);
                Assert.Equal(7, search.GetIndexInfo().DocCount);
            }
            Assert.Equal(new[] { "4" }, SampleDatabase.Keys(SampleDatabase.Search("Tickets", "monitor"), "TICKET"));
        }

        [Fact]
        public void ResultsBecomeDataSets()
        {
            SearchResults results = SampleDatabase.Search("Tickets", "chicago");
            SecurityCredentials credentials = new SecurityCredentials();
            using (Search search = SearchFactory.GetInstance(credentials))
            {
                DataSet dataSet = search.GetSearchResultsAsDataSet(credentials, results);
                // With no table definitions, the DataSet holds one table for each table among the
                // hits, with the primary key column first and then the configured columns.
                Assert.Equal(new[] { "TICKET", "WORKSTAT" }, dataSet.Tables.Cast<DataTable>().Select(t => t.TableName).OrderBy(n => n));
                DataTable workstat = dataSet.Tables["WORKSTAT"];
                Assert.Equal(new[] { "WS_NUM", "WS_NAME", "MODEL", "LOCATION" }, workstat.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new object[] { "ACCT-PC01", "LAB-SERVER" }, workstat.Rows.Cast<DataRow>().Select(r => r["WS_NAME"]).OrderBy(n => n));

                // Passing table definitions limits the result to TICKET with only its key and
                // TITLE, and the single ticket matching chicago comes back.
                TableDefinitionCollection tableDefinitions = new TableDefinitionCollection();
                tableDefinitions.Add(new TableDefinition("TICKET", "TICKET_ID"));
                tableDefinitions[0].Columns.Add("TITLE");
                dataSet = search.GetSearchResultsAsDataSet(credentials, results, tableDefinitions);
                DataTable ticket = Assert.Single(dataSet.Tables.Cast<DataTable>());
                Assert.Equal(new[] { "TICKET_ID", "TITLE" }, ticket.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal("Printer jammed", Assert.Single(ticket.Rows.Cast<DataRow>())["TITLE"]);
                // The result of Filter is disposed straight away; afterwards the caller's
                // definition still lists only TITLE, so filtering does not add the key column to
                // it.
                results.Filter(tableDefinitions).Dispose();
                Assert.Equal(new[] { "TITLE" }, tableDefinitions[0].Columns);
            }
        }
    }
}
