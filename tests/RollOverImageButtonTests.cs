/*
 * Checks that a RollOverImageButton on a page with no ScriptManager throws an HttpException with a
 * fixed message when prerendered. The nested subclass makes the protected OnPreRender callable.
 */
using System;
using System.Web;
using System.Web.UI;
using com.syvoto.items.navigationstrip;
using Xunit;

public class RollOverImageButtonTests
{
    class PreRenderedButton : RollOverImageButton
    {
        public void RunPreRender() { OnPreRender(EventArgs.Empty); }
    }

    [Fact]
    public void PageWithoutScriptManagerFails()
    {
        PreRenderedButton button = new PreRenderedButton();
        new Page().Controls.Add(button);
        HttpException e = Assert.Throws<HttpException>(() => button.RunPreRender());
        Assert.Equal("A script manager control must exist in the page", e.Message);
    }
}
