/*
 * Starts the example site's serve script as a child process on two free loopback ports and waits
 * until Default.aspx answers. Tests then get a shared HttpClient and, on first use, a headless
 * Chromium driver. Get fetches the page with a query string. Each Page keeps its HTML and path, so
 * Post can send its hidden fields back the way a form postback does and return the next Page.
 * Trail and Picked read the rendered result with regular expressions. Dispose quits the browser
 * before it stops the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using OpenQA.Selenium.Chrome;
using Xunit;

/// <summary>
/// The example site as example/serve serves it, on free ports, with a headless Chromium to drive it.
/// </summary>
public sealed class ExampleSite : IDisposable
{
    public readonly string BaseUrl;
    readonly Process serve;
    readonly HttpClient http = new HttpClient();
    ChromeDriver browser;

    public ExampleSite()
    {
        // The script is found four directories above the folder that holds the test binaries, so
        // moving the output folder breaks this path.
        string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/serve");
        ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.GetFullPath(script) + "\"") { UseShellExecute = false };
        // Both ports go to the script through its environment. BaseUrl reuses the same PORT value,
        // so the tests talk to that server.
        start.EnvironmentVariables["PORT"] = FreePort().ToString();
        start.EnvironmentVariables["FASTCGI_PORT"] = FreePort().ToString();
        BaseUrl = "http://127.0.0.1:" + start.EnvironmentVariables["PORT"] + "/";
        serve = Process.Start(start);
        // Polls every half second for up to three minutes. A refused connection comes out of
        // .Result as an AggregateException and is retried. If the script has exited, or the
        // deadline has passed, it throws at once instead of waiting out the rest.
        for (DateTime end = DateTime.Now.AddMinutes(3); ; Thread.Sleep(500))
        {
            try { if (http.GetAsync(BaseUrl + "Default.aspx").Result.IsSuccessStatusCode) break; }
            catch (AggregateException) { }
            if (serve.HasExited || DateTime.Now > end) throw new InvalidOperationException("example/serve did not serve the page");
        }
    }

    static int FreePort()
    {
        // Binding port 0 lets the OS pick an unused port. The listener is stopped so that the
        // server can bind that port afterwards.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public Page Get(string query)
    {
        // Blocks on the request. The path is kept with the HTML so that later posts go back to the
        // same URL and query.
        return new Page(this, "Default.aspx" + query, http.GetStringAsync(BaseUrl + "Default.aspx" + query).Result);
    }

    public ChromeDriver Browser
    {
        get
        {
            // Chromium starts only when a test first asks for it, so tests that use plain HTTP
            // never launch it. Later calls reuse the same instance.
            if (browser == null)
            {
                ChromeOptions options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium" };
                options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run",
                    "--disable-background-networking", "--disable-component-update", "--disable-sync");
                browser = new ChromeDriver(ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver"), options);
            }
            return browser;
        }
    }

    public void Dispose()
    {
        if (browser != null) browser.Quit();
        // Sends SIGTERM to the bash process through the kill command, then waits up to 20 seconds
        // for it to end.
        Process.Start("kill", "-TERM " + serve.Id).WaitForExit();
        serve.WaitForExit(20000);
    }

    /// <summary>A page as a browser got it, and its postbacks.</summary>
    public sealed class Page
    {
        readonly ExampleSite site;
        readonly string path;
        public readonly string Html;

        public Page(ExampleSite site, string path, string html)
        {
            this.site = site;
            this.path = path;
            Html = html;
        }

        /// <summary>Posts the page's hidden fields back with the given fields, as its form does.</summary>
        public Page Post(params string[] fields)
        {
            // A hidden input is matched only when type="hidden" is its first attribute. Values are
            // HTML-decoded so that the form post carries the text rather than its entity form.
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input type=\"hidden\"[^>]*>"))
            {
                string value = Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value;
                form[Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value] = WebUtility.HtmlDecode(value);
            }
            // fields is read as name, value pairs: ("a", "1", "b", "2") sets a=1 and b=2. These
            // overwrite hidden fields of the same name, so passing __EVENTTARGET replaces the
            // page's own value. An odd count throws on the missing value.
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            HttpResponseMessage response = site.http.PostAsync(site.BaseUrl + path, new FormUrlEncodedContent(form)).Result;
            string html = response.Content.ReadAsStringAsync().Result;
            // A failing status fails the test, with the response body as the message.
            Assert.True(response.IsSuccessStatusCode, html);
            return new Page(site, path, html);
        }

        /// <summary>The texts of the trail: links and plain steps, in order.</summary>
        public string[] Trail
        {
            get
            {
                // Group 3 is the element's text up to the next tag. Each link or plain step gives
                // one entry, in page order.
                return Regex.Matches(Html, "<(a|span)[^>]* class=\"(vabUrl|vabNonClickableNode)\"[^>]*>([^<]*)<")
                    .Cast<Match>().Select(m => m.Groups[3].Value).ToArray();
            }
        }

        public string Picked
        {
            // Empty when the page has no span with id picked.
            get { return Regex.Match(Html, "<span id=\"picked\">([^<]*)</span>").Groups[1].Value; }
        }
    }
}

/// <summary>
/// Every class in the "example" collection shares one ExampleSite. The server therefore starts once
/// for all of them and is disposed after the last one.
/// </summary>
[CollectionDefinition("example")]
public class ExampleCollection : ICollectionFixture<ExampleSite> { }
