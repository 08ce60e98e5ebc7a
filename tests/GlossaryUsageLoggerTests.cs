using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class GlossaryUsageLoggerTests
    {
        [Fact]
        public void EachLookupOfATermAppendsOneJsonLineToTheUsersLog()
        {
            // A unique key keeps this run's lines apart from earlier runs in the shared log.
            string log = Path.Combine(UserHome.Data, "glossary-usage.log"), key = "ssd-" + Guid.NewGuid().ToString("N");
            // Only the lines appended after this count are checked.
            int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

            GlossaryUsageLogger.Log(key, GlossaryUsageLogger.SrcSearch);
            // Quotes and backslashes in the source must still give a valid JSON line.
            GlossaryUsageLogger.Log(key, @"pill ""a\b""");
            // A null source is written as "unknown".
            GlossaryUsageLogger.Log(key, null);
            GlossaryUsageLogger.Log("", GlossaryUsageLogger.SrcSearch);
            GlossaryUsageLogger.Log(null, GlossaryUsageLogger.SrcSearch);

            var lines = File.ReadAllLines(log).Skip(before)
                .Select(l => XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(l), XmlDictionaryReaderQuotas.Max))).ToList();
            // A hit without a term writes nothing.
            Assert.Equal(3, lines.Count);
            Assert.All(lines, l => Assert.Equal(key, l.Element("term").Value));
            Assert.Equal(new[] { "search", @"pill ""a\b""", "unknown" }, lines.Select(l => l.Element("src").Value));
            // t must parse as a date and lie within a minute of now.
            Assert.True(DateTime.UtcNow - DateTime.Parse(lines[0].Element("t").Value).ToUniversalTime() < TimeSpan.FromMinutes(1));
        }
    }
}
