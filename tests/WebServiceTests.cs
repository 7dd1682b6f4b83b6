/*
 * Tests of SearchWebService: its generated service description, the binary payload that
 * PerformSearch returns, and XML serialization of a SearchHandler carrying results. The payload
 * test indexes the sample data, then adds a bad document directly through the dtSearch engine. It
 * expects the valid hits to arrive intact next to a single error message. The XML test builds
 * results by hand and checks that every part survives a serialize and deserialize cycle.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.Services.Description;
using System.Xml.Serialization;
using BrariVan.Core.Credential;
using BrariVan.Utility.Common;
using Xunit;

namespace BrariVan.Core.Search.Tests
{
    public class WebServiceTests
    {
        [Fact]
        public void ServiceDescriptionReflectsEveryWebMethod()
        {
            ServiceDescriptionReflector reflector = new ServiceDescriptionReflector();
            // The URL only sets the location written into the generated description; nothing is
            // contacted.
            reflector.Reflect(typeof(SearchWebService), "http://127.0.0.1/Search.asmx");
            ServiceDescription description = reflector.ServiceDescriptions[0];
            // The expected count of 10 must change whenever a web method is added to or removed
            // from the service.
            Assert.Equal(10, description.PortTypes[0].Operations.Count);
        }

        [Fact]
        public void PerformSearchPayloadCarriesTheWholeResults()
        {
            SampleDatabase.Reset();
            SampleDatabase.Index(false);
            // A document whose name does not parse gives an error in the results.
            dtSearch.Engine.IndexJob indexJob = new dtSearch.Engine.IndexJob { IndexPath = SampleDatabase.IndexPath };
            // The document text contains "chicago", so the search below hits it alongside the real
            // rows.
            indexJob.AddDocument("db://Tickets/TICKET", "TITLE\tchicago\t");
            indexJob.Execute();

            SearchHandler searchHandler = new SearchHandler { SearchName = "Tickets", SearchTerms = "chicago" };
            WebServicePayload payload = new SearchWebService().PerformSearch(new SecurityCredentials(), searchHandler);
            // The payload bytes are a BinaryFormatter image of SearchResults, so they are read
            // back the same way.
            SearchResults results = (SearchResults)new BinaryFormatter().Deserialize(new MemoryStream(payload.Payload));

            Assert.Equal(new[] { "1", "3" }, SampleDatabase.Keys(results, "WORKSTAT"));
            Assert.Equal(new[] { "WS_NAME", "MODEL", "LOCATION" }, results["WORKSTAT"].TableDefinition.Columns);
            Assert.Equal(new[] { "1" }, SampleDatabase.Keys(results, "TICKET"));
            // The count stays at 3, one ticket plus two workstations, so the bad document adds no
            // hit.
            Assert.Equal(3, results.ResultsCount);
            // Exactly one error is expected, the generic message for invalid data rather than the
            // document's name.
            Assert.Equal(new[] { "Invalid data has been detected when building search results." }, results.Errors);
        }

        [Fact]
        public void SearchResultsRoundTripThroughXml()
        {
            // ResultsCount is set on its own and not derived from the identifiers, so the test
            // checks it separately.
            SearchResults results = new SearchResults { ResultsCount = 2 };
            results.Errors.Add("first error");
            TableData tableData = new TableData(new TableDefinition("TICKET", "TICKET_ID"));
            tableData.TableDefinition.Columns.Add("TITLE");
            tableData.Identifiers.Add("1");
            tableData.Identifiers.Add("4");
            results.Add("TICKET", tableData);
            SearchHandler searchHandler = new SearchHandler { SearchName = "Tickets", Results = results };

            XmlSerializer serializer = new XmlSerializer(typeof(SearchHandler));
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, searchHandler);
            // Only the Results property is inspected after the round trip.
            SearchResults read = ((SearchHandler)serializer.Deserialize(new StringReader(xml.ToString()))).Results;

            Assert.Equal(2, read.ResultsCount);
            Assert.Equal(new[] { "first error" }, read.Errors);
            Assert.Equal("TICKET_ID", read["TICKET"].TableDefinition.IdentifierColumn);
            Assert.Equal(new[] { "TITLE" }, read["TICKET"].TableDefinition.Columns);
            // The identifiers are compared in insertion order, without the sorting that
            // SampleDatabase.Keys applies, so order must survive serialization.
            Assert.Equal(new[] { "1", "4" }, read["TICKET"].Identifiers);
        }
    }
}
