/*
 * Checks IndexedObject against a TICKET index configuration built in code and a Sample.Ticket
 * object. It covers the document name, the name prefix and the tab-separated fields given for a
 * saved object, and the refusal to index objects that are unsaved or whose table is not
 * configured.
 */
using BrariVan.Core.Search;
using Xunit;

namespace Sample
{
    /// <summary>
    /// The class that the sample DataAccess configuration maps to TICKET.
    /// </summary>
    public class Ticket
    {
        public int? Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Description is private, yet its value is expected in the document fields.
        /// </summary>
        private string Description = "Jams on every page";
        public string Category { get; set; }
    }
}

namespace BrariVan.Core.Search.Tests
{
    public class IndexedObjectTests
    {
        private static IndexConfiguration TicketIndexConfiguration()
        {
            IndexedTable ticket = new IndexedTable("TICKET");
            ticket.PrimaryKeyColumn = new IndexedColumn(ticket, "TICKET_ID");
            ticket.IndexedColumns["TITLE"] = new IndexedColumn(ticket, "TITLE");
            ticket.IndexedColumns["DESCRIPTION"] = new IndexedColumn(ticket, "DESCRIPTION");
            IndexConfiguration configuration = new IndexConfiguration();
            configuration.IndexedTables["TICKET"] = ticket;
            return configuration;
        }

        [Fact]
        public void MappedObjectGivesItsDocument()
        {
            // The tab in the title becomes a space in DocumentFields, which keeps the column and
            // value pairs, split on tabs, in step. Category is left out because it is not an
            // indexed column.
            IndexedObject indexed = new IndexedObject(TicketIndexConfiguration(), new Sample.Ticket { Id = 17, Title = "Printer\tdown", Category = "CAT_HW" }, ObjectState.Updated);
            Assert.True(indexed.CanBeIndexed);
            Assert.Equal("db://TICKET#TICKET_ID=17", indexed.DocumentName);
            Assert.Equal("db://TICKET#TICKET_ID", indexed.DocumentNamePrefix);
            Assert.Equal("TICKET_ID\t17\tTITLE\tPrinter down\tDESCRIPTION\tJams on every page\t", indexed.DocumentFields);
            Assert.Equal(17, indexed.ObjectId);
        }

        [Fact]
        public void UnsavedOrUnindexedObjectsCannotBeIndexed()
        {
            // An id of 0 or null counts as unsaved, and a configuration without TICKET refuses
            // even an object that has an id.
            Assert.False(new IndexedObject(TicketIndexConfiguration(), new Sample.Ticket { Id = 0 }, ObjectState.Created).CanBeIndexed);
            Assert.False(new IndexedObject(TicketIndexConfiguration(), new Sample.Ticket { Id = null }, ObjectState.Created).CanBeIndexed);
            Assert.False(new IndexedObject(new IndexConfiguration(), new Sample.Ticket { Id = 3 }, ObjectState.Deleted).CanBeIndexed);
        }
    }
}
