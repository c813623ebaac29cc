/*
 * Tests how VistaAddressBar loads its tree from XML and sets its trail from a path. Each part of a
 * path is looked up among the current step's children, by name or by tag. A part with no match is
 * skipped, and the search goes on from the same step. A trailing slash adds nothing.
 */
using System;
using System.Linq;
using com.syvoto.items.navigationstrip;
using Xunit;

public class VistaAddressBarTests
{
    /// <summary>
    /// The root element is UrlTreeNode, and each child is a Children element. The name Dé checks
    /// that a name outside ASCII survives loading.
    /// </summary>
    const string Xml =
        "<UrlTreeNode Name=\"Home\" Url=\"\" Tag=\"home\">" +
        "<Children Name=\"A\" Url=\"a.aspx\" Tag=\"a\">" +
        "<Children Name=\"B\" Url=\"a/b.aspx\" Tag=\"b\" /><Children Name=\"C\" Url=\"a/c.aspx\" Tag=\"c\" />" +
        "</Children>" +
        "<Children Name=\"Dé\" Url=\"d.aspx\" Tag=\"d\" />" +
        "</UrlTreeNode>";

    static VistaAddressBar Loaded()
    {
        VistaAddressBar bar = new VistaAddressBar();
        bar.CreateTreeFromXml(Xml);
        return bar;
    }

    static string[] Names(VistaAddressBar bar)
    {
        return bar.Address.Select(n => n.Name).ToArray();
    }

    [Fact]
    public void XmlGivesTheTree()
    {
        VistaAddressBar bar = Loaded();
        Assert.Equal("Home", bar.Tree.Name);
        Assert.Equal(new[] { "A", "Dé" }, bar.Tree.Children.Select(n => n.Name));
        Assert.Equal(new[] { "B", "C" }, bar.Tree.Children[0].Children.Select(n => n.Name));
        // The root contributes its Name, Home, and each later step contributes its Tag.
        Assert.Equal("Home/a/c", bar.Tree.Children[0].Children[1].GetTagUrl());
        // Leaves have a null Children list, not an empty one.
        Assert.Null(bar.Tree.Children[0].Children[1].Children);
        Assert.Null(bar.Tree.Children[1].Children);
    }

    [Fact]
    public void IllformedXmlIsAnApplicationException()
    {
        ApplicationException e = Assert.Throws<ApplicationException>(() => new VistaAddressBar().CreateTreeFromXml("<UrlTreeNode Name="));
        Assert.StartsWith("Illformed XML : ", e.Message);
    }

    [Fact]
    public void NamedUrlSetsTheTrailAndSkipsUnknownParts()
    {
        VistaAddressBar bar = Loaded();
        bar.SetAddressByNamedUrl("/A/B");
        Assert.Equal(new[] { "Home", "A", "B" }, Names(bar));
        // X and Y match no child, so the trail goes Home, then A, then C under A.
        bar.SetAddressByNamedUrl("/X/A/Y/C");
        Assert.Equal(new[] { "Home", "A", "C" }, Names(bar));
        bar.SetAddressByNamedUrl("/A/B/");
        Assert.Equal(new[] { "Home", "A", "B" }, Names(bar));
    }

    [Fact]
    public void TagUrlSetsTheTrailAndSkipsUnknownParts()
    {
        VistaAddressBar bar = Loaded();
        bar.SetAddressByTagUrl("/a/b");
        Assert.Equal(new[] { "Home", "A", "B" }, Names(bar));
        bar.SetAddressByTagUrl("/a/x/c");
        Assert.Equal(new[] { "Home", "A", "C" }, Names(bar));
        bar.SetAddressByTagUrl("/a/c/x");
        Assert.Equal(new[] { "Home", "A", "C" }, Names(bar));
    }
}
