// Stand-in for the dtSearch engine (commercial, not to be had here): the dtSearch.Engine types that the search
// component calls, handing indexing and searching to Lucene.Net. Documents are named, their fields given as
// "column\tvalue\t" pairs; requests take AND, OR, NOT, parentheses, quoted phrases and trailing * wildcards, and
// file conditions take xfilter(name "pattern" ...).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace dtSearch.Engine
{
    public enum AbortValue
    {
        Continue
    }

    /// <summary>
    /// Called back by a search: once per index searched, and once per document found.
    /// </summary>
    public interface ISearchStatusHandler
    {
        AbortValue CheckForAbort();
        void OnFound(SearchResultsItem item);
        void OnSearchingFile(string filename);
        void OnSearchingIndex(string index);
    }

    /// <summary>
    /// A document found by a search.
    /// </summary>
    public class SearchResultsItem
    {
        internal SearchResultsItem(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; private set; }
    }

    [Serializable]
    public class IndexInfo
    {
        public int DocCount { get; set; }
    }

    internal static class LuceneIndex
    {
        internal const LuceneVersion Version = LuceneVersion.LUCENE_48;
        internal const string NameField = "name";
        internal const string ContentsField = "contents";

        /// <summary>
        /// Every word is indexed: no stop words.
        /// </summary>
        internal static Analyzer CreateAnalyzer()
        {
            return new StandardAnalyzer(Version, CharArraySet.EMPTY_SET);
        }
    }

    /// <summary>
    /// Creates an index, or adds, replaces and removes named documents in it, when executed.
    /// </summary>
    public class IndexJob
    {
        private static readonly object WriterLock = new object();
        private readonly List<KeyValuePair<string, string>> _documents = new List<KeyValuePair<string, string>>();
        private readonly List<string> _removedDocuments = new List<string>();

        public string IndexPath { get; set; }

        /// <summary>
        /// Builds the index anew, dropping the documents it had.
        /// </summary>
        public bool ActionCreate { get; set; }

        /// <summary>
        /// Names of the fields whose values the index stores, separated by spaces or commas.
        /// </summary>
        public string StoredFields { get; set; }

        /// <summary>
        /// Adds the document, replacing one of the same name.
        /// </summary>
        public void AddDocument(string name, string fields)
        {
            _documents.Add(new KeyValuePair<string, string>(name, fields));
        }

        public void RemoveDocument(string name)
        {
            _removedDocuments.Add(name);
        }

        public void Execute()
        {
            HashSet<string> storedFields = new HashSet<string>((StoredFields ?? "").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
            IndexWriterConfig config = new IndexWriterConfig(LuceneIndex.Version, LuceneIndex.CreateAnalyzer());
            config.OpenMode = ActionCreate ? OpenMode.CREATE : OpenMode.CREATE_OR_APPEND;
            lock (WriterLock)
            {
                using (FSDirectory directory = FSDirectory.Open(IndexPath))
                using (IndexWriter writer = new IndexWriter(directory, config))
                {
                    foreach (string name in _removedDocuments) writer.DeleteDocuments(new Term(LuceneIndex.NameField, name));
                    foreach (KeyValuePair<string, string> document in _documents)
                        writer.UpdateDocument(new Term(LuceneIndex.NameField, document.Key), CreateDocument(document.Key, document.Value, storedFields));
                    writer.Commit();
                }
            }
            _documents.Clear();
            _removedDocuments.Clear();
        }

        private static Document CreateDocument(string name, string fields, HashSet<string> storedFields)
        {
            Document document = new Document();
            document.Add(new StringField(LuceneIndex.NameField, name, Field.Store.YES));
            string[] parts = fields.Split('\t');
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                document.Add(new TextField(LuceneIndex.ContentsField, parts[i + 1], Field.Store.NO));
                if (storedFields.Contains(parts[i])) document.Add(new StoredField(parts[i], parts[i + 1]));
            }
            return document;
        }

        public static IndexInfo GetIndexInfo(string indexPath)
        {
            using (FSDirectory directory = FSDirectory.Open(indexPath))
            using (DirectoryReader reader = DirectoryReader.Open(directory))
            {
                return new IndexInfo { DocCount = reader.NumDocs };
            }
        }
    }

    /// <summary>
    /// Searches an index for a request within file conditions, calling the status handler back.
    /// </summary>
    public class SearchJob
    {
        private static readonly Regex FileNamePattern = new Regex("name\\s+\"([^\"]*)\"");
        private static readonly Regex Conjunction = new Regex(@"(?<=^|[\s(])(and|or|not)(?=[\s(]|$)", RegexOptions.IgnoreCase);

        public string IndexPath { get; set; }
        public string Request { get; set; }

        /// <summary>
        /// xfilter(name "pattern" ...): only documents whose names match one of the patterns (* and ? wildcards).
        /// </summary>
        public string FileConditions { get; set; }

        public int MaxFilesToRetrieve { get; set; }
        public ISearchStatusHandler StatusHandler { get; set; }

        public List<SearchResultsItem> Execute()
        {
            BooleanQuery query = new BooleanQuery();
            query.Add(ParseRequest(Request), Occur.MUST);
            if (!string.IsNullOrEmpty(FileConditions))
            {
                BooleanQuery names = new BooleanQuery();
                foreach (Match match in FileNamePattern.Matches(FileConditions))
                    names.Add(new WildcardQuery(new Term(LuceneIndex.NameField, match.Groups[1].Value)), Occur.SHOULD);
                query.Add(names, Occur.MUST);
            }

            List<SearchResultsItem> found = new List<SearchResultsItem>();
            using (FSDirectory directory = FSDirectory.Open(IndexPath))
            using (DirectoryReader reader = DirectoryReader.Open(directory))
            {
                if (StatusHandler != null) StatusHandler.OnSearchingIndex(IndexPath);
                IndexSearcher searcher = new IndexSearcher(reader);
                foreach (ScoreDoc hit in searcher.Search(query, MaxFilesToRetrieve).ScoreDocs)
                {
                    if (StatusHandler != null && StatusHandler.CheckForAbort() != AbortValue.Continue) break;
                    SearchResultsItem item = new SearchResultsItem(searcher.Doc(hit.Doc).Get(LuceneIndex.NameField));
                    found.Add(item);
                    if (StatusHandler != null) StatusHandler.OnFound(item);
                }
            }
            return found;
        }

        /// <summary>
        /// Conjunctions count in any letter case; a request that does not parse is searched as plain words.
        /// </summary>
        private static Query ParseRequest(string request)
        {
            QueryParser parser = new QueryParser(LuceneIndex.Version, LuceneIndex.ContentsField, LuceneIndex.CreateAnalyzer());
            parser.AllowLeadingWildcard = true;
            parser.DefaultOperator = Operator.AND;
            try
            {
                return parser.Parse(Conjunction.Replace(request, match => match.Value.ToUpperInvariant()));
            }
            catch (ParseException)
            {
                return parser.Parse(QueryParserBase.Escape(request));
            }
        }
    }
}
