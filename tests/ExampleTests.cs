/*
 * Drives the example page end to end. Most tests post forms through ExampleSite and read the
 * returned HTML; the tests that need the controls' client scripts use the shared headless browser.
 * Small regex helpers turn the markup into comparable strings: the order of the trail parts, each
 * arrow's open or closed image, and the entries of an open list. Arrow posts an image-button click
 * together with a fixed hiddenCoords value, so the server-side placement of the list can be
 * checked without a browser. Each test starts from a fresh GET or navigation rather than from
 * state that another test left behind.
 */
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using Xunit;

/// <summary>The jobs of both controls, through the example page as a browser uses it.</summary>
[Collection("example")]
public class ExampleTests
{
    readonly ExampleSite site;

    public ExampleTests(ExampleSite site)
    {
        this.site = site;
    }

    static string Parts(ExampleSite.Page page)
    {
        // Gives the class of each link, plain step and arrow in page order. For example, "vabUrl
        // vabArrow vabUrl" is Home, an arrow, then A.
        return string.Join(" ", Regex.Matches(page.Html, "class=\"(vabUrl|vabNonClickableNode|vabArrow)\"").Cast<Match>().Select(m => m.Groups[1].Value));
    }

    static string[] Arrows(ExampleSite.Page page)
    {
        // Pairs each arrow's id suffix with its image name. For example, "btn1:open" means the
        // arrow with id bar_btn1 shows images/open.gif.
        return Regex.Matches(page.Html, "id=\"bar_(btn\\d)\" class=\"vabArrow\" src=\"images/([a-z]*)\\.gif\"").Cast<Match>()
            .Select(m => m.Groups[1].Value + ":" + m.Groups[2].Value).ToArray();
    }

    static string[] List(ExampleSite.Page page)
    {
        // Values of the list buttons bar$vabListBtn0, bar$vabListBtn1 and so on, in page order.
        // Empty when no list is open.
        return Regex.Matches(page.Html, "name=\"bar\\$vabListBtn\\d+\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    static ExampleSite.Page Arrow(ExampleSite.Page page, int step)
    {
        // An image button posts its click point as name.x and name.y. hiddenCoords has the
        // x,x,x+width form that the browser test below reads from the page. With a right edge of
        // 250, the list lands at left 125px, since 250 - 100 - 25 = 125.
        return page.Post("bar$btn" + step + ".x", "1", "bar$btn" + step + ".y", "1", "bar$hiddenCoords", "200,240,250");
    }

    [Fact]
    public void SiteMapTrailHasALinkAStepAndAnArrowAfterEachStepWithChildren()
    {
        // The parts show arrows after Home and after A, and none after the last step, C.
        ExampleSite.Page page = site.Get("?path=/A/C");
        Assert.Equal(new[] { "Home", "A", "C" }, page.Trail);
        Assert.Equal("vabUrl vabArrow vabUrl vabArrow vabUrl", Parts(page));
        Assert.Contains("name=\"bar$hiddenCoords\"", page.Html);
    }

    [Fact]
    public void StepLinkDropsTheLaterStepsAndRaisesLinkButtonEvent()
    {
        // The list of step 2 is opened first, so the test also shows that following a step link
        // closes it.
        ExampleSite.Page page = Arrow(site.Get("?path=/A/B"), 2).Post("__EVENTTARGET", "bar$btnText1");
        Assert.Equal(new[] { "Home", "A" }, page.Trail);
        Assert.DoesNotContain("id=\"bar_vabFloatingPanel\"", page.Html);
        Assert.Equal("Home/A", page.Picked);
    }

    [Fact]
    public void ArrowOpensTheListOfThatStepWhereTheCoordinatesPlaceIt()
    {
        // Arrow 1 follows step A, so its list holds A's children, B and C. Only that arrow turns
        // to the open image.
        ExampleSite.Page open = Arrow(site.Get("?path=/A/B"), 1);
        Assert.Equal(new[] { "B", "C" }, List(open));
        Assert.Contains("style=\"position:absolute;z-index:32767;left:125px;\"", open.Html);
        Assert.Equal(new[] { "btn0:closed", "btn1:open", "btn2:closed" }, Arrows(open));

        // D has five children, and the panel that lists them gets overflow:auto.
        ExampleSite.Page longList = Arrow(site.Get("?path=/D"), 1);
        Assert.Equal(new[] { "D1", "D2", "D3", "D4", "D5" }, List(longList));
        Assert.Contains("overflow:auto;", longList.Html);
    }

    [Fact]
    public void ArrowClosesItsOpenListAndAnotherArrowOpensItsOwn()
    {
        ExampleSite.Page open = Arrow(site.Get("?path=/A/B"), 1);
        // Posting the same arrow again from the open page shuts its list. Posting arrow 0 from
        // that same open page moves the open list to Home.
        ExampleSite.Page closed = Arrow(open, 1);
        Assert.Empty(List(closed));
        Assert.DoesNotContain("id=\"bar_vabFloatingPanel\"", closed.Html);
        Assert.Equal(new[] { "btn0:closed", "btn1:closed", "btn2:closed" }, Arrows(closed));

        ExampleSite.Page other = Arrow(open, 0);
        Assert.Equal(new[] { "A", "D" }, List(other));
        Assert.Equal(new[] { "btn0:open", "btn1:closed", "btn2:closed" }, Arrows(other));
    }

    [Fact]
    public void ListEntryTrimsTheTrailAddsTheChildAndRaisesNewLinkEvent()
    {
        // Arrow 0 opens Home's list, which is A then D. Posting bar$vabListBtn1 with value D picks
        // the second entry, which replaces A and B after Home.
        ExampleSite.Page picked = Arrow(site.Get("?path=/A/B"), 0).Post("bar$vabListBtn1", "D");
        Assert.Equal(new[] { "Home", "D" }, picked.Trail);
        Assert.DoesNotContain("id=\"bar_vabFloatingPanel\"", picked.Html);
        Assert.Equal("Home/D", picked.Picked);
    }

    [Fact]
    public void PressedArrowRecordsItsPlaceAndTheListOpensUnderIt()
    {
        site.Browser.Navigate().GoToUrl(site.BaseUrl + "Default.aspx?path=/A/B");
        IWebElement arrow = site.Browser.FindElement(By.Id("bar_btn1"));
        // Reads the arrow's left edge in page coordinates and its right edge, in the x,x,x+width
        // form that the pressed arrow should write into hiddenCoords.
        string place = (string)site.Browser.ExecuteScript(
            "var r = arguments[0].getBoundingClientRect(), x = Math.round(r.left + window.pageXOffset);" +
            "return x + ',' + x + ',' + (x + Math.round(r.width));", arrow);
        // Only the press is performed here, so the hidden field is checked before the release and
        // its postback.
        new Actions(site.Browser).ClickAndHold(arrow).Perform();
        Assert.Equal(place, site.Browser.FindElement(By.Id("bar_hiddenCoords")).GetAttribute("value"));

        new Actions(site.Browser).Release().Perform();
        IWebElement list = site.Browser.FindElement(By.Id("bar_vabFloatingPanel"));
        Assert.Equal(new[] { "B", "C" }, list.FindElements(By.ClassName("vabListButton")).Select(b => b.GetAttribute("value")));
        // The list's left is the arrow's right edge minus 100 and minus 25. A right edge at 250
        // gives 125px.
        Assert.Equal(int.Parse(place.Split(',')[2]) - 100 - 25 + "px", list.GetCssValue("left"));
    }

    [Fact]
    public void XmlTreeListOpensAndAPickGivesTheFullPathAndALeafHasNoArrow()
    {
        // Arrow 2 opens the list of Tools, and entry 1 is Drills. The trail then has four steps
        // but only three arrows, because the leaf Drills gets none.
        ExampleSite.Page picked = Arrow(site.Get("?tree=xml&path=/products/tools"), 2).Post("bar$vabListBtn1", "Drills");
        Assert.Equal(new[] { "Home", "Products", "Tools", "Drills" }, picked.Trail);
        Assert.Equal("Home/Products/Tools/Drills", picked.Picked);
        Assert.Equal(new[] { "btn0:closed", "btn1:closed", "btn2:closed" }, Arrows(picked));
    }

    [Fact]
    public void StepThatIsNotClickableIsPlainText()
    {
        ExampleSite.Page page = site.Get("?tree=xml&path=/products/archive");
        Assert.Equal(new[] { "Home", "Products", "Archive" }, page.Trail);
        Assert.Matches("<span class=\"vabNonClickableNode\">Archive</span>", page.Html);
    }

    [Fact]
    public void AutoRedirectStepLinkNavigatesWithoutPostback()
    {
        // With redirect=1, clicking the Products step link loads its URL directly. The new trail
        // has two links.
        site.Browser.Navigate().GoToUrl(site.BaseUrl + "Default.aspx?tree=xml&path=/products/tools&redirect=1");
        site.Browser.FindElement(By.LinkText("Products")).Click();
        Assert.Equal(site.BaseUrl + "Default.aspx?tree=xml&path=/products", site.Browser.Url);
        Assert.Equal(2, site.Browser.FindElements(By.CssSelector(".vab .vabUrl")).Count);
    }

    [Fact]
    public void ScriptsThatThePageNamesAreServed()
    {
        // Script tags write & as &amp; in their URLs, and this must be undone before the handler
        // URL can be requested.
        string[] urls = Regex.Matches(site.Get("").Html, "src=\"/((Web|Script)Resource\\.axd[^\"]*)\"").Cast<Match>()
            .Select(m => m.Groups[1].Value.Replace("&amp;", "&")).ToArray();
        // The expected texts are checked against all the served scripts joined together, so it
        // does not matter which resource holds each one.
        string scripts = string.Concat(urls.Select(u => new HttpClient().GetStringAsync(site.BaseUrl + u).Result));
        Assert.Contains("jQuery JavaScript Library v1.12.4", scripts);
        Assert.Contains("hiddenCoords", scripts);
        Assert.Contains("registerClass('com.syvoto.items.navigationstrip.RollOverImageButton', Sys.UI.Control)", scripts);
        Assert.Contains("Sys.UI.Control", scripts);
    }

    [Fact]
    public void RollOverImageButtonSwapsItsPictureUnderThePointer()
    {
        site.Browser.Navigate().GoToUrl(site.BaseUrl + "Default.aspx");
        IWebElement button = site.Browser.FindElement(By.Id("rollover"));
        // Hovering must set the over image, and leaving must bring back the plain one. Moving the
        // pointer to #picked takes it off the button.
        new Actions(site.Browser).MoveToElement(button).Perform();
        Assert.Equal(site.BaseUrl + "images/button_over.gif", button.GetAttribute("src"));
        new Actions(site.Browser).MoveToElement(site.Browser.FindElement(By.Id("picked"))).Perform();
        Assert.Equal(site.BaseUrl + "images/button.gif", button.GetAttribute("src"));
    }
}
