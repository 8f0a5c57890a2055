/* Stand-in for the web view plug-in's native library: keeps the page-loading check C# registers for the Java stand-in to call. */
typedef int (*OnLoadingMessage)(const char *webViewId, const char *url);

static OnLoadingMessage onLoadingMessage;

void _WebViewPlugin_RegisterCallback(OnLoadingMessage callback)
{
    onLoadingMessage = callback;
}

/* Whether the page may load: yes when no check is registered. */
int _WebViewPlugin_CallOnLoading(const char *webViewId, const char *url)
{
    return onLoadingMessage == 0 || onLoadingMessage(webViewId, url);
}
