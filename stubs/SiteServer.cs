// Stand-in for the site server's object model (Microsoft.SharePoint and its search administration),
// which can't be had here. It holds only the members BestBetsDelete calls and keeps a site's search
// keywords in a plain text file, one term a line, whose path SITE_KEYWORDS_FILE gives.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal readonly string KeywordsFile;

        public SPSite(string requestUrl)
        {
            KeywordsFile = Environment.GetEnvironmentVariable("SITE_KEYWORDS_FILE");
            if (!File.Exists(KeywordsFile))
            {
                throw new FileNotFoundException("No site found at " + requestUrl, KeywordsFile);
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike SharePoint's SPSite, whose Dispose releases
        /// the site object's resources.
        /// </summary>
        public void Dispose()
        { }
    }
}

namespace Microsoft.Office.Server.Search.Administration
{
    using Microsoft.SharePoint;

    public class SearchContext
    {
        internal readonly SPSite Site;

        private SearchContext(SPSite site)
        {
            Site = site;
        }

        public static SearchContext GetContext(SPSite site)
        {
            return new SearchContext(site);
        }
    }

    public class Keywords
    {
        /// <summary>
        /// This stub ignores siteUri and reads the file named by the context's site, whereas the
        /// real Keywords constructor uses the URI to pick the site.
        /// </summary>
        public Keywords(SearchContext context, Uri siteUri)
        {
            AllKeywords = new KeywordCollection(context.Site.KeywordsFile);
        }

        public KeywordCollection AllKeywords { get; private set; }
    }

    public class KeywordCollection
    {
        private readonly string _file;

        internal KeywordCollection(string file)
        {
            _file = file;
        }

        public Keyword this[string term]
        {
            get
            {
                if (!File.ReadAllLines(_file).Contains(term))
                {
                    throw new ArgumentException("The site has no keyword " + term, "term");
                }
                return new Keyword(_file, term);
            }
        }
    }

    public class Keyword
    {
        private readonly string _file;
        private readonly string _term;

        internal Keyword(string file, string term)
        {
            _file = file;
            _term = term;
        }

        public void Delete()
        {
            File.WriteAllLines(_file, File.ReadAllLines(_file).Where(line => line != _term).ToArray());
        }
    }
}
