using System.Web.UI;

// The client scripts that VistaAddressBar and RollOverImageButton register, served from this assembly.
[assembly: WebResource("com.syvoto.items.navigationstrip.jquery-1.2.3.js", "text/javascript")]
[assembly: WebResource("com.syvoto.items.navigationstrip.VistaAddressBar.VistaAddressBar.js", "text/javascript")]
[assembly: WebResource("com.syvoto.items.navigationstrip.RollOverImageButton.RollOverImageButton.js", "text/javascript")]
