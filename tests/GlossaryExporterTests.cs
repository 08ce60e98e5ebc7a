using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class GlossaryExporterTests
    {
        [Fact]
        public void TheExportIsValidJsonHoldingEveryTermWordForWord()
        {
            // The export writes into UserHome.Data and returns the file's path.
            string path = GlossaryExporter.ExportToJson();

            Assert.Equal(Path.Combine(UserHome.Data, GlossaryExporter.DefaultFileName), path);
            // The JSON reader from JsonReaderWriterFactory turns the JSON into XML, so XElement
            // can query it.
            var json = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(File.ReadAllBytes(path), XmlDictionaryReaderQuotas.Max));
            var terms = json.Element("terms").Elements().ToList();
            // Both meta.totalCount and the terms array must match the glossary size.
            Assert.Equal(GlossaryService.All().Count, (int)json.Element("meta").Element("totalCount"));
            Assert.Equal(GlossaryService.All().Count, terms.Count);
            Assert.Equal(GlossaryService.Categories(), json.Element("meta").Element("categories").Elements().Select(c => c.Value));
            foreach (var t in terms)
            {
                var entry = GlossaryService.Get(t.Element("key").Value);
                Assert.Equal(entry.Fr, t.Element("fr").Value);
                // A missing WhyDiagHub is exported as an empty string, and missing care tips as an
                // empty array.
                Assert.Equal(entry.WhyDiagHub ?? "", t.Element("whyDiagHub").Value);
                Assert.Equal(entry.CareTips?.Select(c => c.Fr ?? "") ?? Enumerable.Empty<string>(), t.Element("careTips").Elements().Select(c => c.Element("fr").Value));
            }
            // Grouped by category, essential terms first within one.
            Assert.Equal(terms.Select(t => t.Element("category").Value).OrderBy(c => c, System.StringComparer.Ordinal), terms.Select(t => t.Element("category").Value));
        }
    }
}
