// ASP.NET AJAX client control of RollOverImageButton: shows overImageUrl while the pointer is over
// the button and imageUrl again when it leaves. The server sends both through its descriptor.
Type.registerNamespace('com.syvoto.items.navigationstrip');

com.syvoto.items.navigationstrip.RollOverImageButton = function (element) {
    com.syvoto.items.navigationstrip.RollOverImageButton.initializeBase(this, [element]);
    this._imageUrl = null;
    this._overImageUrl = null;
};

com.syvoto.items.navigationstrip.RollOverImageButton.prototype = {
    initialize: function () {
        com.syvoto.items.navigationstrip.RollOverImageButton.callBaseMethod(this, 'initialize');
        $addHandlers(this.get_element(), { mouseover: this._onMouseOver, mouseout: this._onMouseOut }, this);
    },

    dispose: function () {
        $clearHandlers(this.get_element());
        com.syvoto.items.navigationstrip.RollOverImageButton.callBaseMethod(this, 'dispose');
    },

    _onMouseOver: function () {
        if (this._overImageUrl) this.get_element().src = this._overImageUrl;
    },

    _onMouseOut: function () {
        if (this._imageUrl) this.get_element().src = this._imageUrl;
    },

    get_imageUrl: function () { return this._imageUrl; },
    set_imageUrl: function (value) { this._imageUrl = value; },

    get_overImageUrl: function () { return this._overImageUrl; },
    set_overImageUrl: function (value) { this._overImageUrl = value; }
};

com.syvoto.items.navigationstrip.RollOverImageButton.registerClass('com.syvoto.items.navigationstrip.RollOverImageButton', Sys.UI.Control);

if (typeof (Sys) !== 'undefined') Sys.Application.notifyScriptLoaded();
