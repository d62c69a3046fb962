/*
 * Crawls web pages from a root address. Spider downloads each page as text, and analyze_Html pulls
 * quoted href values out of anchor tags and turns them into absolute Url objects that carry their
 * parent page and depth. New links go into the analyzer's shared UrlList. The rooturl singleton
 * records every address already queued, so a link is queued at most once per process. Init must
 * run before start: Init seeds the list from the root page, and start keeps draining and refilling
 * it until no new links appear.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;


/// <summary>
/// A link node holding its address, the Url it was found on, and its distance from the root in link
/// hops.
/// </summary>
public class Url
    {
         private Uri url_link;
        public Url(Uri url_link):this(null,0,url_link)
        {
            this.url_link = url_link;
        }
        private Url father_url = null;
        private int current_depth = 0; 

        public Url(Url father_url, int current_depth,Uri url_link)
        {
            this.father_url = father_url;
            this.current_depth = current_depth;

            this.url_link = url_link;

        }
        /// <summary>
        /// Recomputes the depth from the parent, so a parent at depth 2 gives 3 and a missing
        /// parent gives 0.
        /// </summary>
        public void SetUrlDepth(int depth)
        {
            if (father_url != null)
            {
                current_depth = father_url.current_depth + 1;
            }
            else
            {
                current_depth = 0;
            }
        }
        public Url GetUrl() {
            return this;
        }
        public Url Get_father_url()
        {
            return father_url;
        }
        public Uri Get_url_link()
        {
            return url_link;
        }
        public int Get_current_depth()
        {
            return current_depth;
        }
        
        
    }
/// <summary>
/// Base for page parsers; UrlList is the shared collection that a subclass fills and Spider drains.
/// </summary>
public abstract class analyze
    {
        public IList<Url> UrlList = new List<Url>();
        public abstract IList<Url> GetUrlListByparseString(ref IList<Url> UrlList,Url url,string inputstr);
        public abstract IList<Url> GetUrlListByparseString(Url url, string inputstr);
        public void RemoveUrl(Url url)
        {
          
        }
}
public class analyze_Html : analyze
    {
        
 
        /// <summary>
        /// Appends each new link found in InputString to the caller's list and returns that same
        /// list object.
        /// </summary>
        public override IList<Url> GetUrlListByparseString(ref IList<Url> list,Url url, string InputString)
        {
            foreach (Url found in GetUrlList(RegExFindHref, url, InputString)) list.Add(found);
            return list;
        }

        /// <summary>
        /// Overload used by Spider: results go into the inherited UrlList, so they pile up across
        /// calls until Spider clears it.
        /// </summary>
        public override IList<Url> GetUrlListByparseString(Url url, string InputString)
        {
            return GetUrlListByparseString(ref UrlList, url, InputString);
     
        }


        /// <summary>
        /// Walks the regex matches one by one; group 1 holds the raw href text.
        /// </summary>
        private IList<Url> GetUrlList(Regex regExpr, Url father_url, string html)
        {
            IList<Url> foundUrls = new List<Url>();
            Match match = regExpr.Match(html);
            while (match.Success)
            {
                string url_link_string = match.Groups[1].ToString();
                // Empty values, in-page anchors and mailto or javascript links are passed over
                // because they do not name a page to fetch.
                if (string.IsNullOrEmpty(url_link_string) || url_link_string.StartsWith("#") || url_link_string.StartsWith("mailto:") || url_link_string.StartsWith("javascript:"))
                {
                   
                    match = match.NextMatch();
                    continue;
                }
                // Decodes HTML entities such as &amp; so the address matches what a browser would
                // request.
                url_link_string = HttpUtility.HtmlDecode(url_link_string);
                Url found_url = null;
                // An exception while building the address drops only this match, and the scan goes
                // on with the next one.
                try
                {
                 
                    found_url = ConvertToAbsoluteUrl(url_link_string, father_url);
              
                    if (found_url != null)
                    {
                        if (!isexist(found_url))
                        {
                            
                            url_count++;
                            foundUrls.Add(found_url);
                            Console.Write("\nUrl add:" + url_count + "-----" + found_url.Get_url_link().ToString());
                        }
                    }
                }
                catch (Exception) { };
                match = match.NextMatch();

              
            }

            return foundUrls;


        }
        private int url_count=0;
        /// <summary>
        /// Returns true when a link should be skipped: it equals its parent's address, is already
        /// registered, or throws. Otherwise it registers the address and returns false, so the
        /// check also records. A page seen for the first time returns false, and a second sighting
        /// returns true.
        /// </summary>
        private bool isexist(Url url)
        {
            try
            {
                if (url.Get_father_url() != null)
                {
                    // Uri's == compares addresses by value, so a page linking to itself is caught
                    // here.
                    if (url.Get_url_link() == url.Get_father_url().Get_url_link())
                    {
                        return true;
                    }
                    isexist(url.Get_father_url());
                }
               
                // Registry entries are rebuilt from AbsoluteUri, so the lookup compares absolute
                // addresses.
                if (rooturl.GetInstance().Inrootlist(new Url(new Uri(url.Get_url_link().AbsoluteUri))))
                    return true;
                rooturl.GetInstance().add(new Url(new Uri(url.Get_url_link().AbsoluteUri)));
                return false;
            }
            catch (Exception)
            {
                return true;
            }

        }
        private Url ConvertToAbsoluteUrl(string url, Url father_url)
        {
            string BaseUrl;
            Url absoluteUrl;
            if (url.IndexOf(Uri.SchemeDelimiter) < 0 && father_url != null)
            {
                try
                {
                    BaseUrl = father_url.Get_url_link().AbsoluteUri;
                    return new Url(father_url, father_url.Get_current_depth() + 1, new Uri(new Uri(BaseUrl), url));
                  
                   
                }
                catch
                {
                    return null;
                }
            }
              
            else
            {
                try
                {
                    if (url.IndexOf(Uri.SchemeDelimiter) > 0)
                    {
                        if (father_url != null)
                        {
                            BaseUrl = father_url.Get_url_link().AbsoluteUri;
                            absoluteUrl = new Url(father_url, father_url.Get_current_depth() + 1, new Uri(new Uri(BaseUrl), url));
                            return absoluteUrl;
                        }

                        BaseUrl = father_url.Get_url_link().AbsoluteUri;
                        return new Url(new Uri(new Uri(BaseUrl), url));
                    }
                }catch(Exception)
                {
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// The lookbehind requires an a tag and href= followed by a single or double quote. Group 1
        /// captures up to the closing quote, so unquoted href values are not matched.
        /// </summary>
        private static string RegExprHREF = @"(?<=a\s+([^>]+\s+)?href\=[\x27\x22])(?<1>[^\x27\x22]*)(?=[\x27\x22])";
        private static Regex RegExFindHref = new Regex(RegExprHREF, RegexOptions.Singleline |         // Treat the input text as one string when parsing.
                                                       RegexOptions.Compiled   |         // Compile to IL - yes it is faster.
                                                       RegexOptions.IgnoreCase);
}
/// <summary>
/// Contract for a crawler: a depth limit, a start address, a page fetch, and Init followed by
/// start.
/// </summary>
public interface ISpider
    {
        int depth { get; set; }
        string rooturl { get; set; }


        string GetResponse(string url);

        void start();

        void Init();
    }
/// <summary>
/// Drives the crawl: its own UrlList is the batch being processed, while analyze.UrlList collects
/// links for the next batch.
/// </summary>
public class Spider : ISpider
    {

        private IList<Url> UrlList = new List<Url>();
        private int _depth;

        private string _rooturl;
        
        public Spider(analyze analyze)
        {
           this.analyze = analyze;
   
        }
        private analyze analyze;

    
        public int depth
        {
            get { return _depth; }
            set { _depth = value; }
        }
        public string rooturl
        {
            get { return _rooturl; }
            set { _rooturl = value; }
        }

        /// <summary>
        /// Downloads the body as text in the system's default encoding. Any failure yields an empty
        /// string, which parses to no links.
        /// </summary>
        public string GetResponse(string url)
        {

            try
            {
                
                System.Net.WebRequest webRequestobj = System.Net.WebRequest.Create(url);
              
                System.Net.WebResponse webResponseobj = webRequestobj.GetResponse();
                System.IO.Stream streamResponseobject = webResponseobj.GetResponseStream();
           
                System.IO.StreamReader streamReader = new System.IO.StreamReader(streamResponseobject, System.Text.Encoding.Default);

                string result = streamReader.ReadToEnd();
             
                streamResponseobject.Close();
               
                streamReader.Close();

                return result;
            }

            catch (Exception)
            {
                return string.Empty;
            }
        }



        public store store;
        public void Save(string intstr)
    {

    }

  
    /// <summary>
    /// Parses the root page so analyze.UrlList holds its links at depth 1. rooturl must be set
    /// first, since constructing a Uri from null throws.
    /// </summary>
    public void Init()
    {
            analyze.GetUrlListByparseString(new Url(new Uri(rooturl)), GetResponse(rooturl));
    }
        /// <summary>
        /// Loops until the analyzer yields nothing. When the working list is empty, it takes a copy
        /// of the analyzer's findings and clears them. It then fetches and parses those entries,
        /// whose links land in analyze.UrlList for the next round.
        /// </summary>
        public void start()
        {
           
                bool isempty = false;
                do
                {
                if (UrlList.Count == 0)
                {
                    if (analyze.UrlList.Count > 0)
                    {
                        // Copying before Clear keeps this batch while the analyzer's list is
                        // emptied for fresh results.
                        UrlList = ListCopy(analyze.UrlList);
                       analyze.UrlList.Clear();
                        
                        
                }
                   else
                        isempty = true;
                     
                    
                }
                if (UrlList.Count > 0)
                {
                    for (int i = 0; i < UrlList.Count; i++)
                    {
                        // Links deeper than depth are dropped without being fetched. With depth 2,
                        // a link found on a depth-2 page has depth 3 and is discarded.
                        if (UrlList[i].Get_current_depth() > depth)
                        {
                            UrlList.RemoveAt(i);
                            continue;
                        }
                        analyze.GetUrlListByparseString(UrlList[i], GetResponse(UrlList[i].Get_url_link().ToString()));
                        UrlList.RemoveAt(i);

                    }

                }
                }
                while (!isempty);
        

        }



        /// <summary>
        /// Shallow copy: the new list holds the same Url objects.
        /// </summary>
        private IList<Url> ListCopy(IList<Url> list)
        {
            IList<Url> copy = new List<Url>();
            for (int i = 0; i < list.Count; i++)
            {
                copy.Add(list[i]);
            }
            return copy;   
        }
    }



/// <summary>
/// Process-wide registry of addresses already queued, created on first use and shared by every
/// analyzer through GetInstance.
/// </summary>
public class rooturl
{
        private rooturl() { }
        private IList<Url> rootList = new List<Url>();
        private static rooturl root;
        public static rooturl GetInstance()
        {
            if (root == null)
            {
                root = new rooturl();
            }
            return root;
        }
    /// <summary>
    /// Linear search using Uri value equality, so each lookup compares against every stored address
    /// in turn.
    /// </summary>
    public bool Inrootlist(Url Url)
        {
            for (int i = 0; i < rootList.Count;i++)
            {
                if (Url.Get_url_link() == rootList[i].Get_url_link())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds only absent addresses, so the registry never holds duplicates.
        /// </summary>
        public void add(Url Url)
        {
            if (!Inrootlist(Url))
                rootList.Add(Url);
        }
}
