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
        return string.Join(" ", Regex.Matches(page.Html, "class=\"(vabUrl|vabNonClickableNode|vabArrow)\"").Cast<Match>().Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void SiteMapTrailHasALinkAStepAndAnArrowAfterEachStepWithChildren()
    {
        ExampleSite.Page page = site.Get("?path=/A/C");
        Assert.Equal(new[] { "Home", "A", "C" }, page.Trail);
        Assert.Equal("vabUrl vabArrow vabUrl vabArrow vabUrl", Parts(page));
        Assert.Contains("name=\"bar$hiddenCoords\"", page.Html);
    }

    [Fact]
    public void StepLinkDropsTheLaterStepsAndRaisesLinkButtonEvent()
    {
        ExampleSite.Page page = site.Get("?path=/A/B").Post("__EVENTTARGET", "bar$btnText1");
        Assert.Equal(new[] { "Home", "A" }, page.Trail);
        Assert.Equal("Home/A", page.Picked);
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
        site.Browser.Navigate().GoToUrl(site.BaseUrl + "Default.aspx?tree=xml&path=/products/tools&redirect=1");
        site.Browser.FindElement(By.LinkText("Products")).Click();
        Assert.Equal(site.BaseUrl + "Default.aspx?tree=xml&path=/products", site.Browser.Url);
        Assert.Equal(2, site.Browser.FindElements(By.CssSelector(".vab .vabUrl")).Count);
    }

    [Fact]
    public void ScriptsThatThePageNamesAreServed()
    {
        string[] urls = Regex.Matches(site.Get("").Html, "src=\"/((Web|Script)Resource\\.axd[^\"]*)\"").Cast<Match>()
            .Select(m => m.Groups[1].Value.Replace("&amp;", "&")).ToArray();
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
        new Actions(site.Browser).MoveToElement(button).Perform();
        Assert.EndsWith("/images/button_over.gif", button.GetAttribute("src"));
        new Actions(site.Browser).MoveToElement(site.Browser.FindElement(By.Id("picked"))).Perform();
        Assert.EndsWith("/images/button.gif", button.GetAttribute("src"));
    }
}
