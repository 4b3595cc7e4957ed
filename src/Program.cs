/*
 * Deletes SharePoint search keywords named in an XML best-bets file from one site collection and
 * prints timings and a deletion count. Main checks the two arguments and calls ImportBestBets.
 * That method loads the file through BestBetsImport.FromXml, which opens the file and hands the
 * stream to an XmlSerializer. It then opens the site collection, looks up each entry's Keyword
 * among the site's keywords and deletes it. A null result from loading ends the run with a failure
 * message, before the site is opened.
 */
using System;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.Office.Server.Search.Administration;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

namespace BestBetsImportTool
{
    class Program
    {
        /// <summary>
        /// Needs exactly two arguments, the site collection URL and the XML file path; any other
        /// count prints the syntax and exits.
        /// </summary>
        static void Main(string[] args)
        {
            Uri SiteCollectionUri;
            string BestBetsFileName;
            if (args.Length == 2)
            {
                // TryCreate sets SiteCollectionUri to null when the first argument is not an
                // absolute URI, which the following null check catches.
                Uri.TryCreate(args[0], UriKind.Absolute, out SiteCollectionUri);
                if (null == SiteCollectionUri)
                {
                    Console.WriteLine("Invalid Command Line Argument");
                    DisplaySyntax();
                    return;
                }
                BestBetsFileName = args[1];
            }
            else
            {
                DisplaySyntax();
                return;
            }
            Console.WriteLine("Reading input file " + BestBetsFileName);
            // This span covers both reading and deleting; ImportBestBets reports the read time on
            // its own.
            DateTime dt1 = DateTime.Now;
            string cmdOut = ImportBestBets(BestBetsFileName, SiteCollectionUri);
            DateTime dt2 = DateTime.Now;
            TimeSpan passT = dt2 - dt1;
            Console.WriteLine("Total Elapsed time: {0}", passT.ToString());
            Console.WriteLine(cmdOut);
        }

        private static void DisplaySyntax()
        {
            Console.WriteLine("BESTBETSDELETE Syntax: \n\n");
            Console.WriteLine("BestBetsDelete [Site Collection Url] [XML Input File]\n\nExample:\n");
            Console.WriteLine("BestBetsDelete http://moss.litwareinc.com c:\\input.xml");
        }

        /// <summary>
        /// Returns a summary string rather than throwing, so Main always prints a result line,
        /// either the failure text or the deleted count.
        /// </summary>
        static string ImportBestBets(string fileName, Uri SiteCollectionUri)
        {
            int DelCount = 0;
            DateTime dt1 = DateTime.Now;
            BestBetsImport bestBets = BestBetsImport.FromXml(fileName);
            DateTime dt2 = DateTime.Now;
            TimeSpan passT = dt2 - dt1;
            Console.WriteLine("Elapsed time to Read the input file: {0}", passT.ToString());
            // FromXml returns null after printing the exception for a missing or unreadable file
            // or a wrong root element, so that case ends here before SharePoint is touched.
            if (bestBets == null || bestBets.BestBets == null)
            {
                return "BestBetsImport From XML failed";
            }
            string results;
            // The using block disposes the SPSite after every keyword is processed, including when
            // a non-ArgumentException escapes the loop.
            using (SPSite siteCollection = new SPSite(SiteCollectionUri.ToString()))
            {
                // Get the search context for our site collection
                SearchContext searchContext = SearchContext.GetContext(siteCollection);

                // Get the contextual keywords to manage best bets
                Keywords keywords = new Keywords(searchContext, SiteCollectionUri);

                Console.WriteLine("Best Bets in File: {0}\n\n", bestBets.BestBets.Length);

                // Delete the keyword of each best bet defined in the XML file.
                foreach (BestBetElement bestBet in bestBets.BestBets)
                {
                    try
                    {
                        Microsoft.Office.Server.Search.Administration.Keyword key = keywords.AllKeywords[bestBet.Keyword];
                        key.Delete();
                        // Incremented only after Delete returns, so keywords not found are not
                        // counted; three entries with one missing report 2 deleted.
                        DelCount++;
                    }
                    catch (ArgumentException)
                    {
                        // It is OK if the keyword doesn't already exist
                    }

                }
                results = String.Format(CultureInfo.CurrentCulture, "\n\nKeywords:  {0} deleted", DelCount);
            }
            return results;
        }
    }
    /// <summary>
    /// Each property maps to a child element of the same name inside a BestBet element; this tool
    /// reads only Keyword.
    /// </summary>
    public class BestBetElement
    {
        public BestBetElement()
        { }
        private string _Title;
        [XmlElementAttribute()]
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        private string _Url;
        [XmlElementAttribute()]
        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }


        private string _Description;
        [XmlElementAttribute()]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        private string _Keyword;
        [XmlElementAttribute()]
        public string Keyword
        {
            get { return _Keyword; }
            set { _Keyword = value; }
        }
    }



    public class BestBetsImport
    {
        /// <summary>
        /// Catches every exception from opening or parsing, prints it and returns null. Callers
        /// must check for null.
        /// </summary>
        public static BestBetsImport FromXml(string fileName)
        {
            FileStream inputFile = null;
            BestBetsImport bestBetsImport = null;
            try
            {
                inputFile = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                bestBetsImport = FromXml(inputFile);
            }
            catch (Exception ex)
            {
                // Deserialize errors usually wrap the real cause in InnerException, so both
                // messages are printed.
                Console.WriteLine(String.Format(CultureInfo.CurrentCulture, "BestBestsDelete Exception:  \n\n{0}", ex.Message));
                if (ex.InnerException != null && !String.IsNullOrEmpty(ex.InnerException.Message))
                {
                    Console.WriteLine(ex.InnerException.Message);
                }
            }
            finally
            {
                // Closes the stream whether parsing succeeded or threw.
                if (inputFile != null)
                {
                    inputFile.Close();
                }
            }
            return bestBetsImport;
        }
        /// <summary>
        /// Throws when the root element does not match, leaving the file-name overload to report
        /// it.
        /// </summary>
        public static BestBetsImport FromXml(Stream input)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(BestBetsImport));
            XmlTextReader reader = new XmlTextReader(input);
            // With no resolver, external DTDs or entities named in the file are not fetched.
            reader.XmlResolver = null;
            // CanDeserialize only checks that the root element is BestBetsImport in the empty
            // namespace; malformed content further in still fails inside Deserialize.
            if (serializer.CanDeserialize(reader))
            {
                return (BestBetsImport)serializer.Deserialize(reader);
            }
            throw new Exception("Please select an XML file containing best bets to import.");
        }
        public BestBetsImport()
        { }
        private BestBetElement[] _BestBets;
        /// <summary>
        /// Each BestBet element directly under the root becomes one array item, with no wrapping
        /// element.
        /// </summary>
        [XmlElementAttribute("BestBet", IsNullable = true)]
        public BestBetElement[] BestBets
        {
            get { return _BestBets; }
            set { _BestBets = value; }
        }
    }
}
