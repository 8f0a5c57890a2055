// Stand-in for net.gree.unitywebview.WebViewPlugin: draws nothing; asks the registered native page-loading check before it loads a page.
using System.Runtime.InteropServices;

namespace UnityEngine.Java
{
    [JavaClass("net.gree.unitywebview.WebViewPlugin")]
    internal class WebViewPlugin
    {
        private string id;
        private string url;

        [DllImport("WebViewPluginJNI")]
        private static extern bool _WebViewPlugin_CallOnLoading(string webViewId, string url);

        public void Init(string id)
        {
            this.id = id;
        }

        public void Destroy()
        {
            id = null;
        }

        public void LoadURL(string url)
        {
            if (url.StartsWith("javascript:"))
            {
                Debug.Log("WebView " + id + ": no script runs on " + this.url + ": " + url);
            }
            else if (_WebViewPlugin_CallOnLoading(id, url))
            {
                this.url = url;
                Debug.Log("WebView " + id + ": loads " + url);
            }
        }

        // The view is not drawn: its place, visibility and alpha change nothing here.
        public void SetMargins(int left, int top, int right, int bottom)
        {
        }

        public void SetVisibility(bool visible)
        {
        }

        public void SetAlpha(float alpha)
        {
        }
    }
}
