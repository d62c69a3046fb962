/*
 * Runs the whole spider through Program.Main against a local HttpListener site and checks which
 * URLs it reports, and separately checks analyze_Html link parsing. Crawl redirects Console.Out to
 * a StringWriter while Main runs, then keeps the text after each "-----" marker as one reported
 * URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// One class, so that the tests sharing Console and rooturl never run in parallel.
public class SpiderTests
{
    /// <summary>
    /// Binding to port 0 makes the OS choose a free port, and stopping the probe releases that port
    /// so HttpListener can use it.
    /// </summary>
    private static string FreeRoot()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    private static List<string> Crawl(string root, string depth)
    {
        StringWriter output = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(output);
        try
        {
            Program.Main(new[] { root, depth });
        }
        finally
        {
            // Restoring the console in finally keeps later tests writing to the real console even
            // if Main throws.
            Console.SetOut(stdout);
        }
        return output.ToString().Split('\n').Where(line => line.Contains("-----"))
            .Select(line => line.Substring(line.IndexOf("-----") + 5)).ToList();
    }

    [Fact]
    public void Crawl_reports_each_page_within_depth_once()
    {
        string root = FreeRoot();
        // This is the same port under the name localhost, so one listener serves what the spider
        // sees as a second host.
        string other = root.Replace("127.0.0.1", "localhost");
        Dictionary<string, string> site = new Dictionary<string, string>
        {
            ["/"] = "<a href=\"a/index.html\">a</a> <a href=\"b/index.html\">b</a> <a href=\"c.html\">c</a>"
                + " <a href=\"" + other + "a/index.html\">a on another host</a>"
                + " <a href=\"#top\">t</a> <a href=\"mailto:x@y.z\">m</a> <a href=\"javascript:void(0)\">j</a>",
            ["/a/index.html"] = "<a href=\"a1.html\">a1</a>",
            ["/a/a1.html"] = "<a href=\"a2.html\">a2</a>",
            ["/a/a2.html"] = "<a href=\"a3.html\">a3</a>",
            ["/b/index.html"] = "<a href=\"b1.html\">b1</a>",
            ["/b/b1.html"] = "<a href=\"b2.html\">b2</a>",
            ["/c.html"] = "<a href=\"c1.html\">c1</a>",
        };
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(root);
        listener.Prefixes.Add(other);
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                // Unknown paths such as /a/a3.html get an empty 200 response, so those pages
                // contain no further links.
                context.Response.Close(Encoding.UTF8.GetBytes(site.GetValueOrDefault(context.Request.Url.AbsolutePath, "")), false);
            }
        });
        try
        {
            // a/a2.html is found only through a/a1.html, which is not the last page parsed in its round.
            string[] pages = { "a/index.html", "b/index.html", "c.html", "a/a1.html", "a/a2.html", "b/b1.html", "b/b2.html", "c1.html" };
            // The other host's pages count their depth from the root too, so its a/a3.html is too deep to be found.
            Assert.Equal(pages.Select(page => root + page).Concat(new[] { "a/index.html", "a/a1.html", "a/a2.html" }.Select(page => other + page)).OrderBy(url => url), Crawl(root, "2").OrderBy(url => url));
            // A fresh port has no listener, so nothing can be fetched and no URL should be
            // reported.
            Assert.Empty(Crawl(FreeRoot(), "1"));
        }
        finally
        {
            // Stopping the listener makes the background GetContext call throw, which ends its
            // loop.
            listener.Stop();
        }
    }

    [Fact]
    public void Links_come_back_absolute_under_their_page_and_once()
    {
        Url page = new Url(new Uri("http://127.0.0.1:9/rules/"));
        IList<Url> links = new analyze_Html().GetUrlListByparseString(page,
            "<a href=\"x.html\">x</a><a href=\"http://127.0.0.1:9/y.html\">y</a><a href=\"http://localhost:9/z.html\">z</a>"
            + "<a href=\"q.html?a=1&amp;b=2\">q</a><a href=\"x.html\">x again</a>");

        // The duplicate x.html is dropped, &amp; is decoded to &, and relative hrefs resolve
        // against the page's /rules/ directory.
        Assert.Equal(new[] { "http://127.0.0.1:9/rules/x.html", "http://127.0.0.1:9/y.html", "http://localhost:9/z.html", "http://127.0.0.1:9/rules/q.html?a=1&b=2" },
            links.Select(link => link.Get_url_link().ToString()));
        Assert.Equal(new[] { 1, 1, 1, 1 }, links.Select(link => link.Get_current_depth()));
        Assert.Equal(new[] { page, page, page, page }, links.Select(link => link.Get_father_url()));
    }
}
