mergeInto(LibraryManager.library, {
    OpenCurrentTab: function (url) {
        window.open(UTF8ToString(url), "_self");
    }
});
