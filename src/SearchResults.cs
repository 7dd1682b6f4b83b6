using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using BrariVan.Utility.Common;

namespace BrariVan.Core.Search
{
    /// <summary>
    /// Contains the search results and any errors that occured during the search operation.
    /// </summary>
    /// <remarks>
    ///	<para>
    /// If the <see cref="BrariVan.Core.Search.Search.PerformSearch"/> operation output an error,
    /// it would be corresponded to {TableName, Identifier}. The TableName is a field that was defined in
    /// the {Identifier.TableName} SearchHandler, and the Identifier is the each one of the identifier
    /// column values in the {TableDefinition.IdentifierColumn} TableDefinition instance.
    ///	</para>
    /// </remarks>
    [Serializable]
    public class SearchResults : Dictionary<String,TableData>, IDisposable, IXmlSerializable
    {
        /// <summary>
        /// Created on first read of Errors, so Errors never returns null unless set to null.
        /// </summary>
        private ErrorMessageCollection _errors;
        /// <summary>
        /// Set by the producer; not derived from the table entries.
        /// </summary>
        private int _resultsCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchResults"/> class.
        /// </summary>
        public SearchResults() { }

        /// <summary>
        /// Initializes a new instance of the System.Collections.Generic.Dictionary  class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo  object that contains the information required to serialize the System.Collections.Generic.Dictionary.</param>
        /// <param name="context">The structure that contains the source and destination of the serialized stream associated with the System.Collections.Generic.Dictionary.</param>
        protected SearchResults(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _errors = (ErrorMessageCollection)info.GetValue("Errors", typeof(ErrorMessageCollection));
            _resultsCount = info.GetInt32("ResultsCount");
        }

        /// <summary>
        /// Adds the errors and the count to the entries that the dictionary serializes.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Errors", _errors);
            info.AddValue("ResultsCount", _resultsCount);
        }

        public XmlSchema GetSchema() { return null; }

        /// <summary>
        /// Reads the XML form that WriteXml writes.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XElement element = (XElement)XNode.ReadFrom(reader);
            // The child elements are in the namespace of the element that holds them.
            XNamespace ns = element.Name.Namespace;
            _resultsCount = (int)element.Attribute("ResultsCount");
            foreach (XElement error in element.Elements(ns + "Error"))
                Errors.Add(error.Value);
            foreach (XElement table in element.Elements(ns + "Table"))
            {
                TableData tableData = new TableData(new TableDefinition((string)table.Attribute("TableName"), (string)table.Attribute("IdentifierColumn")));
                foreach (XElement column in table.Elements(ns + "Column"))
                    tableData.TableDefinition.Columns.Add(column.Value);
                foreach (XElement identifier in table.Elements(ns + "Identifier"))
                    tableData.Identifiers.Add(identifier.Value);
                Add(tableData.TableDefinition.TableName, tableData);
            }
        }

        /// <summary>
        /// The count as an attribute, then an Error element per error and a Table element per table, with its
        /// definition's name, identifier column and columns, and its identifiers.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ResultsCount", XmlConvert.ToString(_resultsCount));
            foreach (string error in Errors)
                writer.WriteElementString("Error", error);
            foreach (TableData tableData in Values)
            {
                writer.WriteStartElement("Table");
                writer.WriteAttributeString("TableName", tableData.TableDefinition.TableName);
                writer.WriteAttributeString("IdentifierColumn", tableData.TableDefinition.IdentifierColumn);
                foreach (string column in tableData.TableDefinition.Columns)
                    writer.WriteElementString("Column", column);
                foreach (string identifier in tableData.Identifiers)
                    writer.WriteElementString("Identifier", identifier);
                writer.WriteEndElement();
            }
        }


        /// <summary>
        /// The errors that occured during the search operation.
        /// </summary>
        public ErrorMessageCollection Errors
        {
            get
            {
                if (_errors == null) _errors = new ErrorMessageCollection();
                return _errors;
            }
            set { _errors = value; }
        }

        /// <summary>
        /// Number of search results found.
        /// </summary>
        public int ResultsCount
        {
            get
            { return _resultsCount; }
            set
            { _resultsCount = value; }
        }

        /// <summary>
        /// Filters the current search results to definitions that match.
        /// </summary>
        /// <param name="tableDefinitions">Table definitions to filter by.</param>
        public SearchResults Filter(TableDefinitionCollection tableDefinitions)
        {
            // A null collection throws before any work is done.
            ValueUtility.AssertNotNullObject("tableDefinitions", tableDefinitions);

            SearchResults searchResults = new SearchResults();

            TableData tableData;
            foreach (TableDefinition tableDefinition in tableDefinitions)
            {
                // Every requested table gets an entry, empty when the results lack that table, so
                // the output keys match the definitions exactly. Each entry holds a copy of its
                // definition, so disposing the filtered results leaves the caller's definitions whole.
                tableData = new TableData(new TableDefinition(tableDefinition.TableName, tableDefinition.IdentifierColumn));
                tableData.TableDefinition.Columns.AddRange(tableDefinition.Columns);
                if (ContainsKey(tableDefinition.TableName))
	            {
                    foreach(string identifier in this[tableDefinition.TableName].Identifiers)
                        tableData.Identifiers.Add(identifier);
		        }
                // Add throws on duplicate table names in the definitions.
                searchResults.Add(tableDefinition.TableName, tableData);
            }
            return searchResults;
        }

        /// <summary>
        /// Disposes each table's data and definition, then empties the dictionary; errors and count
        /// are not carried over.
        /// </summary>
        public void Dispose()
        {
            if (_errors != null) { _errors.Clear(); _errors = null; }
            foreach (string key in this.Keys)
            {
                this[key].Dispose();
            }
            this.Clear();
        }
    }

    /// <summary>
    /// Identifiers found for one table, keyed in SearchResults by table name.
    /// </summary>
    [Serializable]
    public class TableData : IDisposable
    {
        /// <summary>
        /// The schema to find the returned IDs in.
        /// </summary>
        private TableDefinition _tableDefinition;

        /// <summary>
        /// The list of identifier values found in the search results for a given TableDefinition instance.
        /// </summary>
        private IdentifierCollection _identifiers = new IdentifierCollection();

        public TableData() { }

        public TableData(TableDefinition tableDefinition)
        {
            _tableDefinition = tableDefinition;
        }

        public TableDefinition TableDefinition
        {
            get { return _tableDefinition; }
            set { _tableDefinition = value; }
        }

        public IdentifierCollection Identifiers   { get { return _identifiers; }   }

        public void Dispose()
        {
            if (_tableDefinition != null)
            {
                _tableDefinition.Dispose();
                _tableDefinition = null;
            }
            // After dispose Identifiers returns null.
            if (_identifiers != null) { _identifiers.Clear(); _identifiers = null; }
        }
    }

    [Serializable]
    public class TableDefinition : IDisposable
    {
        private string _tableName;
        private string _identifierColumn;
        private List<string> _columns = new List<string>();

        public TableDefinition() { }

        public TableDefinition(string tableName)
        { _tableName = tableName; }

        public TableDefinition(string tableName, string identifierColumn)
        {
            _tableName = tableName;
            _identifierColumn = identifierColumn;
        }

        

        public string TableName
        {
            get
            { return _tableName; }
            set
            { _tableName = value; }
        }

        public string IdentifierColumn
        {
            get
            { return _identifierColumn; }
            set
            { _identifierColumn = value; }
        }

        public List<string> Columns
        {
            get
            { return _columns; }
        }

        public void Dispose()
        {
            // After dispose Columns returns null.
            if (_columns != null) { _columns.Clear(); _columns = null; }
        }
    }

    [Serializable]
    public class TableDefinitionCollection : List<TableDefinition>
    {
        /// <summary>
        /// Linear scan returning the first match with case-sensitive name comparison, or null when
        /// absent; a definition with a null name throws.
        /// </summary>
        public TableDefinition this[string tableName] {
            get {
                foreach (TableDefinition d in this)
                    if (d.TableName.Equals(tableName)) return d;

                return null;
            }
        }
    }
}
