// Overlay groups over the video: one group per secondary event, covering [inTime, inTime +
// duration) in seconds. Each group holds preview images at positions relative to its in time,
// and an error line. updateOverlayVisibility(position) shows what applies at the position.
var overlayGroups = [];
var lastOverlayPosition = 0;

function overlayContainer() {
    return document.getElementById('overlays');
}

function updateGroupError(group) {
    var messages = [];
    if (group.previewError) messages.push(group.previewError);
    if (group.inOutMarkerError) messages.push(group.inOutMarkerError);
    if (group.intersectingError) messages.push(group.intersectingError);
    group.errorElement.innerText = messages.join(' ');
    group.errorElement.style.display = messages.length > 0 ? 'block' : 'none';
}

function updateGroupVisibility(group, position) {
    var relative = position - group.inTime;
    var inside = relative >= 0 && relative < group.duration;
    group.element.style.display = inside ? 'block' : 'none';
    for (var i = 0; i < group.overlays.length; i++) {
        var overlay = group.overlays[i];
        var shown = inside && relative >= overlay.relativeInTime && relative < overlay.relativeInTime + overlay.duration;
        overlay.element.style.display = shown ? 'block' : 'none';
    }
}

mediaPlayerMethods.addOverlayGroup = function (inTime, duration) {
    var element = document.createElement('div');
    element.className = 'overlay-group';
    var errorElement = document.createElement('div');
    errorElement.className = 'overlay-error';
    element.appendChild(errorElement);
    overlayContainer().appendChild(element);
    var group = {
        element: element, errorElement: errorElement, inTime: inTime, duration: duration, overlays: [],
        previewError: '', inOutMarkerError: '', intersectingError: ''
    };
    overlayGroups.push(group);
    updateGroupVisibility(group, lastOverlayPosition);
    return group;
};

mediaPlayerMethods.changeOverlayGroup = function (group, inTime, duration) {
    group.inTime = inTime;
    group.duration = duration;
    updateGroupVisibility(group, lastOverlayPosition);
};

mediaPlayerMethods.removeOverlayGroup = function (group) {
    for (var i = 0; i < overlayGroups.length; i++) {
        if (overlayGroups[i] === group) {
            overlayGroups.splice(i, 1);
            break;
        }
    }
    overlayContainer().removeChild(group.element);
};

mediaPlayerMethods.clearOverlayGroup = function (group) {
    for (var i = 0; i < group.overlays.length; i++) {
        group.element.removeChild(group.overlays[i].element);
    }
    group.overlays = [];
};

mediaPlayerMethods.beginPopulatingOverlayGroup = function (group) {
    mediaPlayerMethods.clearOverlayGroup(group);
};

mediaPlayerMethods.addOverlay = function (group, imageUrl, relativeInTime, duration, hostAndPort) {
    var image = document.createElement('img');
    image.className = 'overlay-image';
    image.onerror = function () {
        notifyHost('PreviewError', {
            Group: group,
            PreviewErrorMessage: 'The preview image could not be loaded from ' + hostAndPort + '.'
        });
    };
    image.src = imageUrl;
    group.element.insertBefore(image, group.errorElement);
    group.overlays.push({ element: image, relativeInTime: relativeInTime, duration: duration });
};

mediaPlayerMethods.endPopulatingOverlayGroup = function (group) {
    updateGroupVisibility(group, lastOverlayPosition);
};

mediaPlayerMethods.setPreviewErrorMessageOnOverlayGroup = function (group, message) {
    group.previewError = message;
    updateGroupError(group);
};

mediaPlayerMethods.setInOutMarkerErrorMessageOnOverlayGroup = function (group, message) {
    group.inOutMarkerError = message;
    updateGroupError(group);
};

mediaPlayerMethods.setIntersectingErrorMessageOnOverlayGroup = function (group, message) {
    group.intersectingError = message;
    updateGroupError(group);
};

mediaPlayerMethods.updateOverlayVisibility = function (position) {
    lastOverlayPosition = position;
    for (var i = 0; i < overlayGroups.length; i++) {
        updateGroupVisibility(overlayGroups[i], position);
    }
};
