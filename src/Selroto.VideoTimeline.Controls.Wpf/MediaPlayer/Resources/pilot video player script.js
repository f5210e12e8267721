// The page side of HtmlMediaPlayer. C# reads and writes the video element through
// invokeMediaPlayerGetter, invokeMediaPlayerSetter and invokeMediaPlayerMethod, and the page
// reports events through window.external.Callback(action, argument).
var player = null;

// Methods callable through invokeMediaPlayerMethod; the overlay script adds its own.
var mediaPlayerMethods = {};

function notifyHost(action, argument) {
    try {
        window.external.Callback(action, argument === undefined ? null : argument);
    } catch (e) {
        // The host is gone (disposed): nothing left to tell.
    }
}

// The browser hands whole numbers to .NET as Int32, while the C# getters unbox doubles.
// Whole values are therefore nudged by a nanosecond, which no caller can notice.
function asDouble(value) {
    return (typeof value === 'number' && isFinite(value) && value % 1 === 0) ? value + 1e-9 : value;
}

window.onerror = function (message, url, row, column) {
    notifyHost('ScriptError', { errorMessage: String(message), row: row || 0, column: column || 0 });
    return true;
};

var mediaPlayerGetters = {
    AutoPlay: function () { return player.autoplay; },
    Volume: function () { return asDouble(player.volume); },
    IsAudioTrackSelectionSupported: function () { return !!player.audioTracks; },
    MediaError: function () { return player.error ? player.error.code : 0; },
    MediaPosition: function () { return asDouble(player.currentTime); },
    Source: function () { return player.getAttribute('src') || ''; },
    MediaDuration: function () { return asDouble(player.duration); },
    Width: function () { return asDouble(player.offsetWidth); },
    Height: function () { return asDouble(player.offsetHeight); },
    PlaybackRate: function () { return asDouble(player.playbackRate); },
    MediaReadyState: function () { return player.readyState; },
    IsPaused: function () { return player.paused; },
    AudioTrackCount: function () { return player.audioTracks ? player.audioTracks.length : 0; }
};

var mediaPlayerSetters = {
    AutoPlay: function (value) { player.autoplay = !!value; },
    Volume: function (value) { player.volume = Math.max(0, Math.min(1, value)); },
    MediaPosition: function (value) { player.currentTime = value; },
    Source: function (value) {
        // An empty source unloads the media, which raises emptied.
        if (value) {
            player.src = value;
        } else {
            player.removeAttribute('src');
        }
        player.load();
    },
    Width: function (value) { player.style.width = value + 'px'; },
    Height: function (value) { player.style.height = value + 'px'; },
    PlaybackRate: function (value) { player.playbackRate = value; }
};

mediaPlayerMethods.play = function () { player.play(); };
mediaPlayerMethods.pause = function () { player.pause(); };
mediaPlayerMethods.getAudioTrack = function (index) {
    var track = player.audioTracks[index];
    return { id: String(track.id), label: String(track.label), language: String(track.language), enabled: !!track.enabled };
};
mediaPlayerMethods.setAudioTrackEnabled = function (index, enabled) {
    player.audioTracks[index].enabled = !!enabled;
};
// The snapshot copies the ranges, so count, starts and ends are read from one state.
mediaPlayerMethods.getBufferedRangesSnapshot = function () {
    var ranges = [];
    for (var i = 0; i < player.buffered.length; i++) {
        ranges.push({ start: player.buffered.start(i), end: player.buffered.end(i) });
    }
    return ranges;
};
mediaPlayerMethods.getBufferedRangesCount = function (snapshot) { return snapshot.length; };
mediaPlayerMethods.getBufferedRangeStart = function (snapshot, index) { return snapshot[index].start; };
mediaPlayerMethods.getBufferedRangeEnd = function (snapshot, index) { return snapshot[index].end; };

function invokeMediaPlayerGetter(name) {
    return mediaPlayerGetters[name]();
}

function invokeMediaPlayerSetter(name, value) {
    mediaPlayerSetters[name](value);
}

function invokeMediaPlayerMethod(name) {
    var args = Array.prototype.slice.call(arguments, 1);
    return mediaPlayerMethods[name].apply(null, args);
}

function forwardEvent(eventName, action, withEventName) {
    player.addEventListener(eventName, function () {
        notifyHost(action, withEventName ? eventName : null);
    }, false);
}

window.onload = function () {
    player = document.getElementById('player');
    player.addEventListener('click', function () { notifyHost('Click'); }, false);
    document.addEventListener('contextmenu', function (e) {
        e.preventDefault();
        notifyHost('ContextMenuRequested');
    }, false);
    forwardEvent('loadstart', 'LoadingStarted');
    forwardEvent('loadedmetadata', 'MetadataLoaded');
    forwardEvent('durationchange', 'DurationChanged');
    forwardEvent('error', 'LoadingFailed');
    forwardEvent('emptied', 'Emptied');
    forwardEvent('seeking', 'Seeking');
    forwardEvent('seeked', 'Seeked');
    forwardEvent('play', 'PlayingStateChanged', true);
    forwardEvent('playing', 'PlayingStateChanged', true);
    forwardEvent('pause', 'PlayingStateChanged', true);
    forwardEvent('ended', 'PlayingStateChanged', true);
    notifyHost('ReadyToUse');
};
