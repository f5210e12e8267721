// Evaluated after every page load (WebWrapper). The host bridge is registered for page scripts
// as "external"; this makes each of its members callable at global scope as well, so a page may
// call OnOrderCreated(entry) as well as external.OnOrderCreated(entry).
(function (global) {
    var names = ["GetLoggedInUser", "OnOrderCreated", "OnImageOrderCreated", "OnOrderCanceled", "GetHostKeys", "GetHostValue"];
    for (var i = 0; i < names.length; i++) {
        (function (name) {
            global[name] = function () {
                return global.external[name].apply(global.external, arguments);
            };
        })(names[i]);
    }
})(window);
