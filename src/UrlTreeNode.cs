/*
 * Builds an XML-serializable tree of nodes, each holding a name, URL, tag and clickable flag, and
 * turns a node's position into a slash-separated path. AddChildNode links a child both ways,
 * setting its parent and appending it to a child list created on first use; AddParentNode goes
 * through the same call. Parent is excluded from XML, so a deserialized tree has only downward
 * links until parents are set again. GetNodeUrl and GetTagUrl walk up through parents, joining the
 * root's name with the names or tags below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

namespace com.syvoto.items.navigationstrip
{
    /// <summary>
    /// Implementation of a tree of Url's
    /// </summary>
    [Serializable]
    [XmlRoot("UrlTreeNode")]
    public class UrlTreeNode
    {
        private string name;
        private string url;
        private string tag;
        private UrlTreeNode parent;
        private List<UrlTreeNode> children;
        /// <summary>
        /// Nodes are clickable unless a constructor or the property sets otherwise.
        /// </summary>
        private bool clickable = true;

        public UrlTreeNode() { }
        public UrlTreeNode(string nodeName, string nodeUrl) { name = nodeName; url = nodeUrl; }
        public UrlTreeNode(string nodeName, string nodeUrl, string nodeTag) { name = nodeName; url = nodeUrl; tag = nodeTag; }
        public UrlTreeNode(string nodeName, string nodeUrl, string nodeTag, Boolean isClickable) { name = nodeName; url = nodeUrl; tag = nodeTag; clickable = isClickable; }


        [XmlAttribute]
        public virtual string Name { get { return name; } set { name = value; } }

        [XmlAttribute]
        public virtual string Url { get { return url; } set { url = value; } }

        [XmlAttribute]
        public string Tag { get { return tag; } set { tag = value; } }

        [XmlAttribute]
        public bool Clickable { get { return clickable; } set { clickable = value; } }

        [XmlElement]
        public virtual List<UrlTreeNode> Children { get { return children; } set { children = value; } }

        /// <summary>
        /// Left out of XML because a back link would make the serialized graph cyclic, so after
        /// deserialization it stays null.
        /// </summary>
        [XmlIgnore]
        public virtual UrlTreeNode Parent { get { return parent; } set { parent = value; } }


        public virtual void AddParentNode(UrlTreeNode parentNode)
        {
            if (parentNode == null)
                return;

            parentNode.AddChildNode(this);
            this.parent = parentNode;
        }
        public virtual void AddChildNode(UrlTreeNode node)
        {
            if (node == null)
                return;

            // The child is pointed at this node, but it is not removed from the list of any
            // earlier parent.
            node.parent = this;

            if (children == null)
                children = new List<UrlTreeNode>();

            children.Add(node);
        }

        public virtual void AddChildNode(string nodeName, string nodeUrl)
        {
            // A null or empty name or URL adds nothing.
            if (string.IsNullOrEmpty(nodeName) || string.IsNullOrEmpty(nodeUrl))
                return;

            UrlTreeNode node = new UrlTreeNode(nodeName, nodeUrl);
            AddChildNode(node);
        }

        public virtual void RemoveChildNode(UrlTreeNode node)
        {
            // Matching is by name, so every child with the same name is removed, not only this
            // instance.
            RemoveChildNode(node.Name);
        }

        public virtual void RemoveChildNode(string nodeName)
        {
            if (children == null)
                return;

            UrlTreeNode node;
            // Walking a copy lets matches be removed from children without shifting the positions
            // still to be visited, so adjacent children with the same name are all removed.
            UrlTreeNode[] childrenarray = children.ToArray();
            for (int i = 0; i < childrenarray.Length; i++)
            {
                node = childrenarray[i];
                if (node.Name.Equals(nodeName))
                {
                    children.Remove(node);
                }
            }
        }

        public virtual string GetNodeUrl() { return GetUrl(this, false); }
        public virtual string GetTagUrl() { return GetUrl(this, true); }

        /// <summary>
        /// The root always contributes its Name, even when useTag is true; a root "site" with child
        /// (name "news", tag "n") and grandchild (name "today", tag "t") gives "site/news/today" or
        /// "site/n/t".
        /// </summary>
        protected virtual string GetUrl(UrlTreeNode node, bool useTag)
        {
            if (node == null)
                return string.Empty;

            if (node.Parent == null)
                return node.Name;

            return GetUrl(node.Parent, useTag) + @"/" + (useTag ? node.Tag : node.Name);
        }
    }
}
