using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Xml;

namespace com.syvoto.items.navigationstrip
{
    public delegate void LinkButtonHandler(Object sender, LinkButtonEventArgs e);

    /// <summary>
    /// INamingContainer prefixes the IDs of the child controls, so several bars on one page do not
    /// clash. The parsing of ID suffixes depends on the plain IDs that are set here.
    /// </summary>
    [Serializable()]
    public class VistaAddressBar : WebControl, INamingContainer
    {
        private ClientScriptManager cs;

        //Custom events for address link and list button clicks.
        public event LinkButtonHandler LinkButtonEvent;
        public event LinkButtonHandler NewLinkEvent;
        
        //Main address bar container
        private Panel outerPanel;
        private Panel floatingPanel;

        //ViewState stored objects 
        private List<UrlTreeNode> address;
        private UrlTreeNode tree;

        //Custom properties

        /// <summary>
        /// Gets/Sets the address using a list of UrlTreeNodes
        /// </summary>
        public List<UrlTreeNode> Address
        {
            get
            {
                // The same list object is written back to ViewState below. Changes made through
                // Add, Clear or RemoveAt on the returned list are therefore kept across postbacks
                // without using the setter again.
                address = (List<UrlTreeNode>)ViewState["UrlTreeNodeList"];
                if (address == null)
                {
                    // When nothing is stored yet, the trail starts with the root of Tree alone.
                    // This is null if Tree has not been set.
                    address = new List<UrlTreeNode>();
                    address.Add(Tree);
                }
                ViewState["UrlTreeNodeList"] = address;
                return address;
            }
            set
            {
                address = value;
                ViewState["UrlTreeNodeList"] = address;
            }
        }

        /// <summary>
        /// Gets/Sets the site tree represented by UrlTreeNodes
        /// </summary>
        public UrlTreeNode Tree
        {
            get
            {
                tree = (UrlTreeNode)ViewState["AddressTree"];
                return tree;
            }
            set
            {
                tree = value;
                ViewState["AddressTree"] = tree;
            }
        }

        /// <summary>
        /// Gets/Sets the ImageUrl for the closed arrow images
        /// </summary>
        [Bindable(false), Category("Target Control Appearance"), DefaultValue(""), Localizable(true)]
        public string ClosedImageUrl
        {
            get
            {
                return closedImageUrl;
            }
            set
            {
                closedImageUrl = value;
            }
        }

        /// <summary>
        /// Gets/Sets the ImageUrl for the opened arrow images
        /// </summary>
        [Bindable(false), Category("Target Control Appearance"), DefaultValue(""), Localizable(true)]
        public string OpenImageUrl
        {
            get
            {
                return openImageUrl;
            }
            set
            {
                openImageUrl = value;
            }
        }

        /// <summary>
        /// Gets/Sets the image used to represent each item in the current levels children list.
        /// </summary>
        [Bindable(false), Category("Target Control Appearance"), DefaultValue(""), Localizable(true)]
        public string ListImageUrl
        {
            get
            {
                return listImageUrl;
            }
            set
            {
                listImageUrl = value;
            }
        }

        /// <summary>
        /// Gets/Sets the width of the expanded list panel.
        /// </summary>
        [Bindable(false), Category("Target Control Appearance"), DefaultValue(100), Localizable(true)]
        public int ListWidth
        {
            get
            {
                return listWidth;
            }
            set
            {
                listWidth = value;
            }
        }

        /// <summary>
        /// Gets/Sets a value that represents the max number of items the
        /// expanded list will show before narrowing and scrolling.
        /// </summary>
        [Bindable(false), Category("Target Control Appearance"), DefaultValue(""), Localizable(true)]
        public int ListSize
        {
            get
            {
                return listSize;
            }
            set
            {
                listSize = value;
            }
        }

        /// <summary>
        /// Gets/Sets a value that determines whether or not the user-control
        /// will manage navigation to the various nodes.
        /// </summary>
        [Bindable(false), Category("Target Control Appearance"), DefaultValue(false), Localizable(true)]
        public bool AutoRedirect
        {
            get
            {
                return autoRedirect;
            }
            set
            {
                autoRedirect = value;
            }
        }

        /// <summary>
        /// Gets/Sets a value that defines the amount the floating list
        /// will be offset from the active drop button.
        /// </summary>
        [Bindable(false), Category("Target Control Appearance"), DefaultValue(25), Localizable(true)]
        public int ListOffsetLeft
        {
            get
            {
                // Zero or a negative value falls back to 25 pixels, so the list is always shifted
                // left of the button.
                if(listOffsetLeft <= 0)
                    listOffsetLeft = 25;
                return listOffsetLeft;
            }
            set
            {
                listOffsetLeft = value;
            }
        }

        public string DropButtonClicked
        {
            get
            {
                return (string)ViewState["DropButtonClicked"];
            }
            set
            {
                ViewState["DropButtonClicked"] = value;
            }
        }

        /// <summary>
        /// Gets/Sets the UrlTreeNode list from the active drop button click
        /// persisted in the ViewState
        /// </summary>
        public List<UrlTreeNode> ChildList
        {
            get
            {
                if(childList == null)
                    childList = (List<UrlTreeNode>)ViewState["ChildList"];
                return childList;
            }
            set
            {
                childList = value;
                ViewState["ChildList"] = childList;
            }
        }

        /// <summary>
        /// Child controls are created before they are accessed, so FindControl and event wiring can
        /// see them on postback.
        /// </summary>
        public override ControlCollection Controls
        {
            get
            {
                EnsureChildControls();
                return base.Controls;
            }
        }        

        //Member & style variables

        private const char TREE_DELIMITER = '/';

        private string closedImageUrl;
        private string openImageUrl;
        private string listImageUrl;
        private int listWidth;
        private int listSize;
        private bool autoRedirect;
        private int listOffsetLeft;
        private List<UrlTreeNode> childList;

        /// <summary>
        /// Function that creates the floating panel of sub categories
        /// for a given drop-button.  This currently has the desired
        /// location hard-coded into a style object (see below).
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected virtual Panel CreateFloatingPanel(UrlTreeNode node)
        {            
            //Return null if the node doesn't contain any children
            Panel floatingPanel;
            // A step with no children gets no list. Callers must allow for a null result.
            if (node.Children == null)
                return null;

            floatingPanel = new Panel();
            floatingPanel.ID = "vabFloatingPanel"; //Key for the viewstate of this control
            floatingPanel.CssClass = "vabFloatingPanel";
            floatingPanel.Style.Add(HtmlTextWriterStyle.Position, "absolute");
            // The largest short value is used so the list sits above the other page content.
            floatingPanel.Style.Add(HtmlTextWriterStyle.ZIndex, short.MaxValue.ToString());

            Table tbl = new Table();
            tbl.CellPadding = 0;
            tbl.CellSpacing = 0;
            tbl.CssClass = "vabFloatingList";
            int index = 0;
            foreach (UrlTreeNode n in node.Children)
            {
                TableRow row = new TableRow();

                TableCell imgCell = new TableCell();
                imgCell.VerticalAlign = VerticalAlign.Middle;
                imgCell.HorizontalAlign = HorizontalAlign.Center;
                imgCell.CssClass = "vavListImageCellPadding";
                Image img = new Image();
                img.ImageUrl = ListImageUrl;
                imgCell.Controls.Add(img);

                TableCell textCell = new TableCell();
                textCell.VerticalAlign = VerticalAlign.Middle;
                textCell.HorizontalAlign = HorizontalAlign.Left;

                Button btn = new Button();
                // The row number in this ID is what ListButton_Click parses to find the chosen
                // child. Rows must stay in the same order as node.Children.
                btn.ID = "vabListBtn" + index;
                btn.CssClass = "vabListButton";
                btn.Attributes.Add("onmouseover", "this.className = 'vabListButton_over';");
                btn.Attributes.Add("onmouseout", "this.className = 'vabListButton';");
                btn.Attributes.Add("onmousedown", "this.className = 'vabListButton_down';");
                btn.CausesValidation = false;
                btn.Text = n.Name;
                btn.Attributes.Add("Url", n.Url);
                btn.Click += new EventHandler(ListButton_Click);

                textCell.Controls.Add(btn);

                row.Cells.Add(imgCell);
                row.Cells.Add(textCell);
                tbl.Rows.Add(row);

                index++;
            }

            //For lists larger than ListSize (if it's not 0) create a scrollable list
            if (ListSize > 0 && index > ListSize)
            {
                // Each visible row is counted as 20 pixels, so a ListSize of 5 gives a 100 pixel
                // tall list that scrolls. When ListSize is 0, the list is never limited.
                floatingPanel.Height = Unit.Pixel(ListSize * 20);
                floatingPanel.Style.Add(HtmlTextWriterStyle.Height, floatingPanel.Height.Value.ToString());
                floatingPanel.Style.Add(HtmlTextWriterStyle.Overflow, "auto");
            }

            floatingPanel.Controls.Add(tbl);
            return floatingPanel;
        }

        /// <summary>
        /// Renders the address bar with all the drop-buttons and links
        /// for all items in the current "Address" list.
        /// </summary>
        /// <returns></returns>
        protected virtual Panel CreateAddressBar()
        {
            Panel outerPanel = new Panel();
            outerPanel.ID = "vabOuterPanel"; //Key for the viewstate of this control
            outerPanel.Style.Add(HtmlTextWriterStyle.Position, "relative");
            outerPanel.Style.Add(HtmlTextWriterStyle.Left, "0px");
            outerPanel.CssClass = "vab";

            HiddenField hiddenCoords = new HiddenField();
            hiddenCoords.ID = "hiddenCoords";
            outerPanel.Controls.Add(hiddenCoords);

            Panel innerPanel = new Panel(); //The panel that lays out all images and links
            innerPanel.CssClass = "vabTable";
            innerPanel.Style.Add(HtmlTextWriterStyle.ZIndex, short.MaxValue.ToString());
            int index = 0;
            foreach (UrlTreeNode node in Address)
            {
                LinkButton lb = new LinkButton();
                lb.ID = "btnText" + index;                
                lb.Attributes.Add("Url", node.Url);
                lb.Text = node.Name;
                lb.CssClass = "vabUrl";
                lb.CausesValidation = false;
                lb.EnableTheming = false;

                // A step that cannot be clicked is shown as plain text. The position counter still
                // moves on, so the button IDs keep matching the positions in Address.
                if (node.Clickable)
                {
                    if (autoRedirect)
                    {
                        // The onclick handler navigates in the browser and returns false, so no
                        // postback is made and TextButton_Click never runs.
                        lb.Attributes.Add("onclick", "location.href='" + HttpContext.Current.Request.ApplicationPath + node.Url + "'; return false;");
                    }
                    else
                    {
                        lb.Click += new EventHandler(TextButton_Click);
                    }
                    innerPanel.Controls.Add(lb);
                }
                else
                {
                    //Case where a non named url tag exists like: navigation.standard.aspx?type=standard&cat=standard
                    Label lbl = new Label()
                    {
                        EnableTheming = false,
                        Text = lb.Text,
                        CssClass = "vabNonClickableNode"
                    };
                    innerPanel.Controls.Add(lbl);
                }

                // A drop arrow is added only for steps that have a Children list.
                if (node.Children != null)
                {
                    //If this address item has a list we add a drop button; the arrow of the open list shows OpenImageUrl
                    ImageButton btn = new ImageButton();
                    btn.ID = "btn" + index;
                    btn.CssClass = "vabArrow";
                    btn.ImageAlign = ImageAlign.AbsMiddle;
                    btn.ImageUrl = btn.ID.Equals(DropButtonClicked) ? OpenImageUrl : ClosedImageUrl;
                    btn.CausesValidation = false;
                    btn.Click += new ImageClickEventHandler(DropButton_Click);
                    innerPanel.Controls.Add(btn);
                }

                index++;
            }
            outerPanel.Controls.Add(innerPanel);
            
            //Return the pre-formatted panel
            return outerPanel;
        }

        /// <summary>
        /// Removes the floating panel from view and deletes it from the viewstate.
        /// (This also clears the ChildList viewstate object as it is only used by
        /// the floating panel.
        /// </summary>
        protected virtual void RemoveFloatingPanel()
        {
            Panel vabFloatingPanel = (Panel)FindControl("vabFloatingPanel");
            if (vabFloatingPanel != null)
            {
                Controls.Remove(vabFloatingPanel);
                ChildList = null;
                floatingPanel = null;
            }
            //Sets the active drop button to none.
            DropButtonClicked = null;
        }

        /// <summary>
        /// Calculates a left offset amount of coordinates for a given button where the
        /// coordinates are from a hidden field using the onmousedown javascript event.
        /// </summary>
        /// <returns></returns>
        protected virtual int[] CalculatePanelPosition()
        {
            int imgLeft = 0;
            int btnLeft = 0;
            int btnRight = 0;

            HiddenField coords = (HiddenField)FindControl("hiddenCoords");
            if (coords != null)
            {
                string newCoords = coords.Value;
                if (!string.IsNullOrEmpty(newCoords))
                {
                    // The hidden field holds "buttonLeft,imageLeft,buttonRight" as whole numbers,
                    // separated by commas. When the field is missing or empty, all three stay 0.
                    string[] info = newCoords.Split(',');
                    btnLeft = int.Parse(info[0]);
                    imgLeft = int.Parse(info[1]);
                    btnRight = int.Parse(info[2]);
                }
            }

            // A list wider than the button is moved left by the extra width, so its right edge
            // lines up with the button. For example, left 100, right 140 and ListWidth 100 give
            // 100 - 60 = 40, then 40 - 25 = 15.
            if (ListWidth > (btnRight - btnLeft))
            {
                btnLeft -= ListWidth - (btnRight - btnLeft);
            }

            int[] result = new int[3];
            // The result can be zero or negative, for instance when no coordinates were posted.
            // The caller only sets Left when the value is above 0.
            result[0] = btnLeft - (ListOffsetLeft > 0 ? ListOffsetLeft : 25);
            result[1] = imgLeft;
            result[2] = btnRight;

            return result;
        }

        private void DropButton_Click(object sender, ImageClickEventArgs e)
        {
            ImageButton btn = (ImageButton)sender;

            // A second click on the drop button that is already open closes its list. A click on
            // any other drop button opens that one's list instead.
            if (DropButtonClicked != null && btn.ID.Equals(DropButtonClicked))
            {
                RemoveFloatingPanel();
                btn.ImageUrl = closedImageUrl;
            }
            else
            {
                btn.ImageUrl = openImageUrl;
                DropButtonClicked = btn.ID;

                //Get the list of items to show
                int index = int.Parse(btn.ID.Substring("btn".Length));
                
                //Close other drop-button images
                for (int i = 0; i < Address.Count; i++)
                {
                    if (i != index)
                    {
                        ImageButton pBtn = (ImageButton)outerPanel.FindControl("btn" + i);
                        if (pBtn != null)
                            pBtn.ImageUrl = closedImageUrl;
                    }
                }

                //Get Panel Positions from HiddenField
                int[] pos = CalculatePanelPosition();

                //Create the floating panel
                if (Address != null && Address.Count > index)
                {
                    floatingPanel = CreateFloatingPanel(Address[index]);
                    if (pos[0] > 0 && floatingPanel != null)
                    {
                        //Set floating panel to the correct position
                        floatingPanel.Style.Add(HtmlTextWriterStyle.Left, pos[0] + "px");
                    }

                    //We store the index of the active drop button
                    ViewState["SelectedChildList"] = index;

                    //We store the viewstate value of the current list of children
                    //which is used when the panel is created after viewstate (otherwise
                    //the floating panel would disappear after controls are created where
                    //the childeren list is set to null upon postback.
                    ChildList = Address[index].Children;
                }
            }
        }

        private void ListButton_Click(object sender, EventArgs e)
        {
            //Determine which button was clicked and redirect accordingly
            int selectedIndex = (int)ViewState["SelectedChildList"];
            // This trims the trail back to the step whose list was opened. With 4 steps and a
            // selected index of 1, steps 3 and 2 are removed, so that step becomes the last one.
            for (int i = Address.Count - 1; i > selectedIndex; i--)
                Address.RemoveAt(i);
            Button senderBtn = (Button)sender;
            // This suffix is the row number set in CreateFloatingPanel, so "vabListBtn4" gives 4.
            int index = int.Parse(senderBtn.ID.Substring("vabListBtn".Length));
            // The new step comes from the children of the last remaining step. That step is the
            // one the list was built from, so the row number matches the "vabListBtn" suffix given
            // in CreateFloatingPanel.
            Address.Add(Address[Address.Count - 1].Children[index]);
            if (NewLinkEvent != null)
            {
                LinkButtonEventArgs ea = new LinkButtonEventArgs(
                    Address[Address.Count - 1]);

                NewLinkEvent(this, ea);
            }
            // The list is closed before the bar is rebuilt, so the new trail is not drawn with the
            // old list of sub-pages still open.
            RemoveFloatingPanel();
            Controls.Clear();
            Controls.Add(CreateAddressBar());
        }

        private void TextButton_Click(object sender, EventArgs e)
        {
            //Determine which button was clicked and redirect accordingly
            LinkButton btn = (LinkButton)sender;
            // The suffix is the position set as "btnText" + index in CreateAddressBar. Every step
            // after the clicked one is dropped, so the clicked step becomes the last.
            int index = int.Parse(btn.ID.Substring("btnText".Length));
            for (int i = Address.Count - 1; i > index; i--)
                Address.RemoveAt(i);
            RemoveFloatingPanel();
            if (LinkButtonEvent != null)
            {
                LinkButtonEvent(this, new LinkButtonEventArgs(Address[index]));
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            outerPanel = CreateAddressBar();
            Controls.Add(outerPanel);

            // The list is rebuilt from ViewState on postback so that its buttons exist again and
            // their Click events can fire. ChildList must hold at least one node with its Parent
            // set.
            if (ChildList != null)
            {
                // The list is rebuilt from the parent of the first stored child, which is the step
                // whose drop button was opened.
                floatingPanel = CreateFloatingPanel(ChildList[0].Parent);
                Controls.Add(floatingPanel);
            }

            base.CreateChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            //Register any client scripts
            base.OnPreRender(e);
            cs = Page.ClientScript;
            cs.RegisterClientScriptResource(
                typeof(VistaAddressBar), 
                "com.syvoto.items.navigationstrip.jquery-1.2.3.js");
            cs.RegisterClientScriptResource(
                typeof(VistaAddressBar),
                "com.syvoto.items.navigationstrip.VistaAddressBar.VistaAddressBar.js");
        }
        
        protected override void Render(HtmlTextWriter writer)
        {
            // The bar is built again at render time, so changes made to Address in click handlers
            // during this request show up in the output.
            Controls.Clear();
            Controls.Add(CreateAddressBar());
            if (floatingPanel != null && ChildList != null)
                Controls.Add(floatingPanel);
            base.Render(writer);
        }

        /// <summary>
        /// Converts an xml document into a UrlTreeNode tree.
        /// </summary>
        /// <param name="xml">Valid xml representing a tree of UrlTreeNode items.</param>
        public void CreateTreeFromXml(string xml)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(UrlTreeNode));
                UTF8Encoding encoder = new UTF8Encoding();
                Byte[] byteArray = encoder.GetBytes(xml);
                MemoryStream ms = new MemoryStream(byteArray);
                UrlTreeNode root = (UrlTreeNode)xs.Deserialize(ms);
                LinkChildNodes(root);
                Tree = root;
            }
            catch(Exception e)
            {
                // Any failure, including a wrong root element, is reported as an
                // ApplicationException that carries the inner message.
                throw new ApplicationException("Illformed XML : " + e.Message);
            }
        }

        /// <summary>
        /// Makes a deserialized tree match one built by AddChildNode: XmlSerializer leaves every Parent
        /// null and gives a leaf an empty Children list, so each child is linked to its parent and a
        /// leaf's Children is set to null.
        /// </summary>
        private static void LinkChildNodes(UrlTreeNode node)
        {
            if (node.Children == null || node.Children.Count == 0)
            {
                node.Children = null;
                return;
            }
            foreach (UrlTreeNode child in node.Children)
            {
                child.Parent = node;
                LinkChildNodes(child);
            }
        }

        /// <summary>
        /// Returns a tree of SiteMapNodes in UrlTreeNode format.
        /// </summary>
        /// <param name="mapNode"></param>
        /// <returns></returns>
        protected UrlTreeNode RecursiveAddNode(SiteMapNode mapNode)
        {
            // Children are added depth first in site map order, so sibling order matches the site
            // map.
            UrlTreeNode node = new UrlTreeNode(mapNode.Title, mapNode.Url, mapNode.ResourceKey);

            if (mapNode.HasChildNodes)
            {
                for (int i = 0; i < mapNode.ChildNodes.Count; i++)
                {
                    SiteMapNode child = mapNode.ChildNodes[i];
                    node.AddChildNode(RecursiveAddNode(child));
                }
            }
            return node;
        }

        /// <summary>
        /// Chains alll SiteMapNodes together into a Tree in UrlTreeNode format.
        /// </summary>
        public void CreateTreeFromSiteMap()
        {
            SiteMapNode root = SiteMap.RootNode;
            // The root is converted here and its children go through RecursiveAddNode. The
            // resulting tree replaces Tree in ViewState.
            Tree = new UrlTreeNode(root.Title, root.Url, root.ResourceKey);
            if (!root.HasChildNodes) return;
            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                SiteMapNode child = root.ChildNodes[i];
                Tree.AddChildNode(RecursiveAddNode(child));
            }
        }

        /// <summary>
        /// Sets the address based on a given "name" type url.
        /// </summary>
        /// <param name="namedUrl"></param>
        public void SetAddressByNamedUrl(string namedUrl)
        {
            string[] urlValues = namedUrl.Split(TREE_DELIMITER);            
            // A path that starts with "/" splits into an empty first part, for example "/A/B"
            // gives "", "A", "B". That empty part stands for the root.
            if (string.IsNullOrEmpty(urlValues[0].Trim())) urlValues[0] = "Home";    //Hack for default SiteMapProvider root.

            if (urlValues != null && urlValues.Length > 0)
            {
                UrlTreeNode parent = Tree;
                // The trail is rebuilt from the root each time, never added to the existing one.
                Address.Clear();
                Address.Add(Tree);
                
                //Skip first element since it will always be "Home"
                for (int i = 1; i < urlValues.Length; i++)
                {
                    // A leaf has no Children, so parts past it match nothing.
                    if (parent.Children == null) break;
                    foreach (UrlTreeNode node in parent.Children.ToList<UrlTreeNode>())
                    {
                        // The first child with a matching name wins. A part that matches no child
                        // is skipped, and parent stays the same, so the next part is searched
                        // among the same children.
                        if (node.Name.Equals(urlValues[i]))
                        {
                            parent = node;
                            Address.Add(node);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the address based on a given "tag" type url.
        /// </summary>
        /// <param name="tagUrl"></param>
        public void SetAddressByTagUrl(string tagUrl)
        {
            string[] urlValues = tagUrl.Split(TREE_DELIMITER);
            if (string.IsNullOrEmpty(urlValues[0].Trim())) urlValues[0] = "Home";    //Hack for default SiteMapProvider root.

            if (urlValues != null && urlValues.Length > 0)
            {
                UrlTreeNode parent = Tree;
                Address.Clear();
                Address.Add(Tree);

                //Skip first element since it will always be "Home"
                for (int i = 1; i < urlValues.Length; i++)
                {
                    // A leaf has no Children, so parts past it match nothing.
                    if (parent.Children == null) break;
                    foreach (UrlTreeNode node in parent.Children.ToList<UrlTreeNode>())
                    {
                        // This matches on Tag instead of Name but works the same way: the first
                        // match wins and parts that do not match are skipped.
                        if (node.Tag.Equals(urlValues[i]))
                        {
                            parent = node;
                            Address.Add(node);
                            break;
                        }
                    }
                }
            }
        }        
    }
}
