<%@ Page Language="C#" %>
<%@ Register Assembly="NavigationStrip" Namespace="com.syvoto.items.navigationstrip" TagPrefix="nav" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        bar.AutoRedirect = Request.QueryString["redirect"] == "1";
        if (IsPostBack) return;
        if (Request.QueryString["tree"] == "xml")
        {
            bar.CreateTreeFromXml(System.IO.File.ReadAllText(Server.MapPath("~/tree.xml")));
            bar.SetAddressByTagUrl(Request.QueryString["path"] ?? "/");
        }
        else
        {
            bar.CreateTreeFromSiteMap();
            bar.SetAddressByNamedUrl(Request.QueryString["path"] ?? "/");
        }
    }

    protected void ShowPath(object sender, LinkButtonEventArgs e)
    {
        picked.Text = e.TreeNode.GetNodeUrl();
    }
</script>
<html>
<head>
    <title>Navigation strip</title>
    <style type="text/css">
        body { padding-left: 150px; }
        .vabUrl, .vabNonClickableNode { margin: 0 4px; }
        .vabFloatingPanel { background: #fff; border: 1px solid #888; width: 100px; }
        .vabListButton, .vabListButton_over, .vabListButton_down { border: 0; background: none; text-align: left; width: 100%; }
        .vabListButton_over { background: #cde; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="scripts" runat="server" />
        <nav:VistaAddressBar ID="bar" runat="server" ClosedImageUrl="images/closed.gif" OpenImageUrl="images/open.gif"
            ListImageUrl="images/item.gif" ListWidth="100" ListSize="3"
            OnLinkButtonEvent="ShowPath" OnNewLinkEvent="ShowPath" />
        <p>Picked: <asp:Label ID="picked" runat="server" /></p>
        <nav:RollOverImageButton ID="rollover" runat="server" ImageUrl="~/images/button.gif" OverImageUrl="~/images/button_over.gif" />
    </form>
</body>
</html>
