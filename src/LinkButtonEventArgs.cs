/*
 * Carries the UrlTreeNode tied to a link event; it is set by the constructor and can be replaced
 * through the property.
 */
using System;
using System.Web;

namespace com.syvoto.items.navigationstrip
{
    public class LinkButtonEventArgs : EventArgs
    {
        private UrlTreeNode treeNode;
        public UrlTreeNode TreeNode { get { return treeNode; } set { treeNode = value; } }

        public LinkButtonEventArgs(UrlTreeNode node)
        {
            treeNode = node;
        }
    }
}
