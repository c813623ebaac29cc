/*
 * An image button that also acts as an ASP.NET AJAX script control, handing its resolved normal
 * and over image URLs to a client-side component of the same type name. The component's script is
 * loaded from a resource embedded in this assembly. During pre-render it finds the page's
 * ScriptManager and registers itself. During render it registers its descriptors. The
 * ScriptManager found in OnPreRender is kept in a field and reused in Render, so Render depends on
 * pre-render having run first outside design mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

namespace com.syvoto.items.navigationstrip
{
    public class RollOverImageButton : ImageButton, IScriptControl
    {
        [Localizable(true), Bindable(false), Category("Target Control Appearance")]
        [DefaultValue("")]
        public string OverImageUrl
        {
            get { return this.overImageUrl; } 
            set { this.overImageUrl = value; }
        }


        protected override void OnPreRender(EventArgs e)
        {
            if (!DesignMode)
            {
                // Find the script manager
                sm = ScriptManager.GetCurrent(Page);
                // Registration cannot happen without a ScriptManager, so the page fails here
                // rather than rendering the button without its client component.
                if (sm == null)
                    throw new HttpException(
                        "A script manager control must exist in the page");

                // Register the control
                sm.RegisterScriptControl(this);
            }
            base.OnPreRender(e);
        }


        protected override void Render(HtmlTextWriter writer)
        {
            // In design mode OnPreRender skipped the lookup, so sm is still null at this point.
            if (!DesignMode)
            {
                // Register the control descriptors
                sm.RegisterScriptDescriptors(this);
            }
            base.Render(writer);
        }


        #region IScriptControl Members

        IEnumerable<ScriptDescriptor> IScriptControl.GetScriptDescriptors()
        {
            ScriptControlDescriptor descriptor =
                new ScriptControlDescriptor(
                    "com.syvoto.items.navigationstrip.RollOverImageButton", this.ClientID);

            // The property names must match the client-side property names exactly. The URLs are
            // resolved as the button's own src is, so "~/..." paths load in the browser.
            descriptor.AddProperty("overImageUrl", ResolveClientUrl(this.OverImageUrl ?? ""));
            descriptor.AddProperty("imageUrl", ResolveClientUrl(this.ImageUrl));

            yield return descriptor;
        }


        IEnumerable<ScriptReference> IScriptControl.GetScriptReferences()
        {
            // The resource name must match a script embedded in the assembly that defines this
            // control's runtime type, and the assembly's full name tells the ScriptManager where
            // to find it.
            yield return new ScriptReference(
                    "com.syvoto.items.navigationstrip.RollOverImageButton.RollOverImageButton.js",
                    this.GetType().Assembly.FullName);
        }

        #endregion

        /// <summary>
        /// Assigned only in OnPreRender outside design mode, and read again in Render.
        /// </summary>
        private ScriptManager sm;
        private string overImageUrl;
    }
}
