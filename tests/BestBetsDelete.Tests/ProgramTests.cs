/*
 * Runs the tool with a site URL and an XML input file, capturing what it prints, against a
 * temporary keyword store named by SITE_KEYWORDS_FILE. Each test gets a fresh directory whose
 * store the constructor fills with three terms, and Dispose deletes it. Assertions check both the
 * printed report and which terms remain in the store afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace BestBetsImportTool.Tests
{
    // Runs the tool through its entry point, as a user does; the tests share the console and
    // SITE_KEYWORDS_FILE, so they stay in this one class.
    public class ProgramTests : IDisposable
    {
        private const string SiteUrl = "http://localhost/sites/demo";
        /// <summary>
        /// Order matters: the failure tests compare the store line by line against this array.
        /// </summary>
        private static readonly string[] StoreTerms = { "sharepoint", "search", "office" };
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        private readonly string _store;

        public ProgramTests()
        {
            _store = Path.Combine(_dir, "keywords.txt");
            File.WriteAllLines(_store, StoreTerms);
            Environment.SetEnvironmentVariable("SITE_KEYWORDS_FILE", _store);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Wrapping args in an object array passes it as Main's single parameter; passed
                // bare, the string array would be read as the whole argument list.
                typeof(BestBetsImport).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps a throwing run from leaving later tests writing into
                // this discarded writer.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private string Input(string xml)
        {
            // With no xml the file stays missing, under a name whose braces the error message repeats.
            string path = Path.Combine(_dir, xml == null ? "{missing}.xml" : "input.xml");
            if (xml != null)
            {
                File.WriteAllText(path, xml);
            }
            return path;
        }

        [Fact]
        public void DeletesTheKeywordOfEachBestBetThatTheSiteHolds()
        {
            // Of three keywords, sharepoint and search are in the store and unknown is not, so the
            // file count is 3, two are deleted, and only office remains.
            string output = Run(SiteUrl, Input("<BestBetsImport><BestBet><Keyword>sharepoint</Keyword></BestBet>"
                + "<BestBet><Keyword>search</Keyword></BestBet><BestBet><Keyword>unknown</Keyword></BestBet></BestBetsImport>"));

            Assert.Contains("Best Bets in File: 3", output);
            Assert.Contains("Keywords:  2 deleted", output);
            Assert.Equal(new[] { "office" }, File.ReadAllLines(_store));
        }

        [Theory]
        [InlineData(SiteUrl, null)]
        [InlineData("not a url", "<BestBetsImport><BestBet><Keyword>search</Keyword></BestBet></BestBetsImport>")]
        public void PrintsTheSyntaxForBadArguments(string site, string xml)
        {
            // A null xml sends the site alone, one argument; the other case sends two, but the
            // first is no valid URL.
            string output = xml == null ? Run(site) : Run(site, Input(xml));

            Assert.Contains("BestBetsDelete [Site Collection Url] [XML Input File]", output);
            // Only the bad-URL case prints the invalid-argument line; a missing argument just
            // shows the syntax.
            Assert.Equal(xml != null, output.Contains("Invalid Command Line Argument"));
            Assert.DoesNotContain("Reading input file", output);
            Assert.Equal(StoreTerms, File.ReadAllLines(_store));
        }

        [Theory]
        [InlineData("<BestBets><BestBet><Keyword>search</Keyword></BestBet></BestBets>")]
        [InlineData("<BestBetsImport></BestBetsImport>")]
        [InlineData(null)]
        public void ReportsAFailedRead(string xml)
        {
            // A wrong root element, a root with no BestBet and a missing file must each fail
            // before counting, leaving the store unchanged.
            string output = Run(SiteUrl, Input(xml));

            Assert.Contains("BestBetsImport From XML failed", output);
            Assert.DoesNotContain("Best Bets in File", output);
            Assert.Equal(StoreTerms, File.ReadAllLines(_store));
        }
    }
}
