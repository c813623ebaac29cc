// Client side of VistaAddressBar (needs jQuery). When a drop arrow is pressed, its place on the page
// goes into the bar's hidden field hiddenCoords as "buttonLeft,imageLeft,buttonRight" in whole
// pixels; CalculatePanelPosition reads it on the postback to open the list under that arrow.
$(function () {
    $('.vab .vabArrow').mousedown(function () {
        var arrow = $(this);
        var left = Math.round(arrow.offset().left);
        var imageLeft = left + (parseInt(arrow.css('borderLeftWidth'), 10) || 0) + (parseInt(arrow.css('paddingLeft'), 10) || 0);
        var right = left + Math.round(arrow.outerWidth());
        arrow.closest('.vab').find('input[type=hidden][id$=hiddenCoords]').val(left + ',' + imageLeft + ',' + right);
    });
});
