// Stand-in for com.renranix.speechrecognition.SpeechRecognitionPlugin: hears no speech, so recognition ends in Android's "no speech input" error.
using System.Runtime.InteropServices;

namespace UnityEngine.Java
{
    [JavaClass("com.renranix.speechrecognition.SpeechRecognitionPlugin")]
    internal class SpeechRecognitionPlugin
    {
        private const int ErrorSpeechTimeout = 6;

        private static SpeechRecognitionPlugin instance;
        private bool listening;

        [DllImport("SpeechRecognitionPluginJNI")]
        private static extern void _Recognizer_CallError(int code, string message);

        public static bool Available(Activity activity)
        {
            return true;
        }

        public static SpeechRecognitionPlugin getInstance(Activity activity)
        {
            if (instance == null)
            {
                instance = new SpeechRecognitionPlugin();
            }
            return instance;
        }

        public void Start(string localeId)
        {
            Debug.Log("SpeechRecognition: listening (" + localeId + ")");
            listening = true;
            EngineHost.Post(() =>
            {
                if (listening)
                {
                    listening = false;
                    _Recognizer_CallError(ErrorSpeechTimeout, "No speech input");
                }
            });
        }

        public void Stop()
        {
            listening = false;
        }
    }
}
