// Stand-in for com.renranix.speechrecognition.SpeechRecognitionPlugin: hears the words of the setting STUB_SPEECH, one a frame as partial results, then the whole as the result; hearing nothing ends in Android's "no speech input" error.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine.Java
{
    [JavaClass("com.renranix.speechrecognition.SpeechRecognitionPlugin")]
    internal class SpeechRecognitionPlugin
    {
        private const int ErrorSpeechTimeout = 6;

        private static SpeechRecognitionPlugin instance;
        private bool listening;
        private string[] words;
        private int heard;

        [DllImport("SpeechRecognitionPluginJNI")]
        private static extern void _Recognizer_CallError(int code, string message);

        [DllImport("SpeechRecognitionPluginJNI")]
        private static extern void _Recognizer_CallResult(string[] values, int count);

        [DllImport("SpeechRecognitionPluginJNI")]
        private static extern void _Recognizer_CallPartialResult(string[] values, int count);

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
            // The locale is only logged: the words heard are those of STUB_SPEECH whatever
            // language is asked for, where Android's recognizer listens for the language it is
            // given.
            Debug.Log("SpeechRecognition: listening (" + localeId + ")");
            words = AndroidBridge.Setting("STUB_SPEECH", "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            heard = 0;
            listening = true;
            Listen();
        }

        // As Android's stopListening: nothing more is heard, and what was heard so far is recognised on the next frame.
        public void Stop()
        {
            if (listening)
            {
                Array.Resize(ref words, heard);
            }
        }

        private void Listen()
        {
            EngineHost.Post(() =>
            {
                if (listening && heard < words.Length)
                {
                    heard++;
                    _Recognizer_CallPartialResult(new string[] { string.Join(" ", words, 0, heard) }, 1);
                    Listen();
                }
                else
                {
                    Finish();
                }
            });
        }

        private void Finish()
        {
            if (!listening)
            {
                return;
            }
            listening = false;
            if (heard == 0)
            {
                _Recognizer_CallError(ErrorSpeechTimeout, "No speech input");
            }
            else
            {
                _Recognizer_CallResult(new string[] { string.Join(" ", words, 0, heard) }, 1);
            }
        }
    }
}
