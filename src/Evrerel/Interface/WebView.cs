/*
 * Wraps an Android Java plugin object that shows a web page over a rectangle of the screen. Init
 * runs from Start, or earlier if a caller invokes it. It creates the object keyed by the instance
 * id and adds the component to a static list. Before Init, every call that needs the object does
 * nothing. The plugin reports loading URLs to the static OnLoadingMessage, which finds the
 * instance by id and lets its OnUrlLoading handler decide. OnLayout turns the control's centred
 * position and size into screen margins. LoadURL tracks the last URL so a temporary file can be
 * deleted later.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Evrerel.Interface
{
    public class WebView : Control
    {
        public delegate bool OnUrlLoadingDelegate(WebView who, string url);
        public OnUrlLoadingDelegate OnUrlLoading;

        private string loadedURL = String.Empty;
        /// <summary>
        /// When true, a local file loaded earlier is deleted once a different URL loads or the
        /// component is destroyed.
        /// </summary>
        public bool isTMP = false;

        private string webViewId = null;
        private System.Action<string> callback = null;
        private bool initDone = false;

        /// <summary>
        /// Last rectangle given to SetRect, in screen pixels from the top-left, kept to skip
        /// identical repeat updates.
        /// </summary>
        private int pLeft = 0;
        private int pTop = 0;
        private int pWidth = 0;
        private int pHeight = 0;

        private AndroidJavaObject webView = null;

        [DllImport("WebViewPluginJNI")]
        private static extern void _WebViewPlugin_RegisterCallback(OnLoadingMessageDelegate onLoadingMessage);

        public delegate bool OnLoadingMessageDelegate(string webViewId, string url);
        private static List<WebView> instanceList = new List<WebView>();

        public void Start()
        {
            Init();
        }

        public void Init()
        {
            if (initDone) {
                return;
            }
            initDone = true;
            // The instance id, as a string, is the key shared with the Java object and with
            // OnLoadingMessage.
            webViewId = GetInstanceID().ToString();
            Debug.Log("WebView init " + webViewId);
            // Used by CallFromJS; the handler's return value is ignored here.
            callback = (string msg) => {
                if (this.OnUrlLoading != null) {
                    this.OnUrlLoading(this, msg);
                }
            };

            webView = new AndroidJavaObject("net.gree.unitywebview.WebViewPlugin");
            webView.Call("Init", new object[]{webViewId});

            // Every instance registers the same static method, which looks up its target by id.
            _WebViewPlugin_RegisterCallback(OnLoadingMessage);
            instanceList.Add(this);
        }

        void OnDestroy()
        {
            DeleteTMP(String.Empty);
            if (null == webView) {
                return;
            }
            webView.Call("Destroy");
            webView = null;
            instanceList.Remove(this);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            SetVisibility(false);
        }

        public void SetRect(int left, int top, int width, int height)
        {
            if (left == pLeft && top == pTop && width == pWidth && height == pHeight) {
                return;
            }

            pLeft = left;
            pTop = top;
            pWidth = width;
            pHeight = height;

            // The rectangle is stored even before Init, but reaches the plugin only through a
            // later call with different values.
            if (null == webView) {
                return;
            }
            // Margins count from each screen edge: on a 1080-pixel-wide screen, left 40 and width
            // 1000 give a right margin of 40.
            webView.Call("SetMargins", left, top, Screen.width - left - width, Screen.height - top - height);
        }
        public void SetVisibility(bool v)
        {
            if (null == webView) { return; }
            webView.Call("SetVisibility", v);
        }

        /// <summary>
        /// 一時ファイルを処理再読み込みの時に削除する
        /// isTMP := 読み込んだ一時ファイルを、別ページ読み込み時に削除するかどうか
        /// </summary>
        /// <param name="url">次に読み込むURL。</param>
        private void DeleteTMP(string url)
        {
            // The empty-string call on destroy removes the file of the last load as well.
            if (String.IsNullOrEmpty(loadedURL)) { return; }

            Uri info = new Uri( loadedURL );
            // Nothing is deleted when reloading the same URL, for a non-file URL, or while isTMP
            // is false.
            if (loadedURL != url && info.IsFile && isTMP) {
                System.IO.File.Delete( info.LocalPath );
            }
        }

        /// <summary>
        /// Load URL on webView
        /// </summary>
        /// <param name="url">URL to load; 'about:blank' is not remembered as the loaded URL</param>
        /// <returns>true if the URL was passed to the webView</returns>
        public bool LoadURL(string url)
        {
            if (String.IsNullOrEmpty(url)) {
                Debug.Log("WebView loadURL url is empty or null");
                return false;
            }
            if (url != "about:blank") {
                DeleteTMP( url );
                loadedURL = url;
            }
            // loadedURL is updated even when the Java object is missing.
            if (null == webView) { return false; }


            webView.Call("LoadURL", url);
            return true;
        }

        /// <summary>
        /// Folder of the local pages inside StreamingAssets; LoadLocalURL takes paths below it.
        /// </summary>
        public string LocalHtmlUrl()
        {
            return "Html";
        }

        /// <summary>
        /// Loads a page from StreamingAssets, path relative to that folder.
        /// </summary>
        public bool LoadLocalURL(string path)
        {
            // The combined path then goes through LoadURL's empty check and temp-file handling
            // like any other URL.
            return LoadURL(Utils.AddFileScheme(System.IO.Path.Combine(Application.streamingAssetsPath, path)));
        }

        public void EvaluateJS(string js)
        {
            if (null == webView) { return; }

            // Runs script by loading a javascript: URL directly, bypassing LoadURL, so loadedURL
            // stays unchanged.
            webView.Call("LoadURL", "javascript:" + js);
        }

        /// <summary>
        /// InHTML文字列から表示をする
        /// </summary>
        /// <param name="htmlString">In html string.</param>
        public void LoadHTMLstring(string htmlString)
        {
            // Every call overwrites the same file; reloading it skips deletion in DeleteTMP
            // because the URL is unchanged.
            string tmpPath = System.IO.Path.Combine( Application.temporaryCachePath, "tmp.html" );
            Utils.WriteAllText( tmpPath, htmlString );
            LoadURL( tmpPath );
        }

        // ウェブビューから文字列が伝わる
        public void CallFromJS(string message)
        {
            Debug.Log(message);
            if (null != this.callback)
            {
                this.callback(message);
            }
        }

        public void SetAlpha(float alpha)
        {
            if (null == webView) { return; }
            webView.Call("SetAlpha", alpha);
        }

        public void Update()
        {
        }


        [MonoPInvokeCallback (typeof(OnLoadingMessageDelegate))]
        private static bool OnLoadingMessage(string webViewId, string message)
        {
            // The null test also skips components Unity has already destroyed.
            WebView v = instanceList.Find((WebView obj)=>{
                return (obj != null && obj.webViewId == webViewId);
            });
            if (v != null)
            {
                // True when the instance has no handler or its handler returns true; false for an
                // unknown id or a handler returning false.
                if (v.OnUrlLoading == null || v.OnUrlLoading(v, message))
                {
                    return true;
                }
            }
            return false;
        }

        public override void OnLayout()
        {
            Vector2 leftbot, topright;
            // position is the control's centre, with the screen centre as origin and y growing
            // upward. E.g. a 1000x1600 control at (0,0) on a 1080x1920 screen gives left 40 and
            // top 160.
            leftbot = position - size / 2f;
            topright = position + size / 2f;
            // avoid zero size
            int w = Math.Max(1, (int)size.x), h = Math.Max(1, (int)size.y);
            this.SetRect((int)(leftbot.x + Screen.width / 2f), 
                         (int)(Screen.height / 2f - topright.y), 
                         w, h);
        }

        public override bool IsScrollable()
        {
            return true;
        }
    }
}
