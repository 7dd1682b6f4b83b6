/*
 * Lets a test edit one of the sample XML configuration files in the output folder and then restore
 * it: the constructor keeps the file's text and parses it, Section walks down nested Section
 * elements by name, Save writes the edited tree, and Dispose writes the kept text back.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrariVan.Core.Search.Tests
{
    /// <summary>
    /// A sample configuration file in the test output folder, changed by a test and put back on Dispose.
    /// </summary>
    internal sealed class ConfigurationFile : IDisposable
    {
        private readonly string _path;
        private readonly string _original;

        public ConfigurationFile(string fileName)
        {
            _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            _original = File.ReadAllText(_path);
            Document = XDocument.Parse(_original);
        }

        public XDocument Document { get; private set; }

        public XElement Section(params string[] names)
        {
            XElement element = Document.Root;
            foreach (string name in names)
                element = element.Elements("Section").Single(e => (string)e.Attribute("name") == name);
            return element;
        }

        public void Save()
        {
            Document.Save(_path);
        }

        public void Dispose()
        {
            File.WriteAllText(_path, _original);
        }
    }
}
