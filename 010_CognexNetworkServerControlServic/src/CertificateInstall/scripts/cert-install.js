// Puts the texts of the browser's language (languages/<xx>.json, else English) into the page.
(function () {
    function apply(texts) {
        var elements = document.querySelectorAll('[data-text]');
        for (var i = 0; i < elements.length; i++) {
            var text = texts[elements[i].getAttribute('data-text')];
            if (text) {
                elements[i].textContent = text;
            }
        }
    }

    function load(language, fallback) {
        var request = new XMLHttpRequest();
        request.open('GET', 'languages/' + language + '.json');
        request.onload = function () {
            if (request.status === 200 && request.responseText) {
                apply(JSON.parse(request.responseText));
            } else if (fallback) {
                load(fallback);
            }
        };
        request.send();
    }

    var language = (navigator.language || 'en').substring(0, 2);
    load(language, language === 'en' ? null : 'en');
})();
