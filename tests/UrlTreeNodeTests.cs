/*
 * Builds a small UrlTreeNode tree by linking nodes from either end, then checks parents, child
 * order and both path forms. Duplicate child names are kept, and RemoveChildNode drops every child
 * with the given name.
 */
using com.syvoto.items.navigationstrip;
using Xunit;

public class UrlTreeNodeTests
{
    [Fact]
    public void TreeIsBuiltEditedAndGivesPaths()
    {
        UrlTreeNode home = new UrlTreeNode("home", "/", "h");
        UrlTreeNode docs = new UrlTreeNode("docs", "/docs", "d");
        home.AddChildNode(docs);
        UrlTreeNode api = new UrlTreeNode("api", "/docs/api", "a");
        api.AddParentNode(docs);
        docs.AddChildNode("faq", "/docs/faq");
        docs.AddChildNode("faq", "/docs/faq2");

        Assert.Same(docs, api.Parent);
        Assert.Equal(new[] { "api", "faq", "faq" }, docs.Children.ConvertAll(n => n.Name));
        Assert.Equal("home/docs/api", api.GetNodeUrl());
        // The root adds its name, home, rather than its tag, h.
        Assert.Equal("home/d/a", api.GetTagUrl());

        docs.RemoveChildNode("faq");
        Assert.Equal(new[] { "api" }, docs.Children.ConvertAll(n => n.Name));
    }
}
