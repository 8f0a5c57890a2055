// Stand-in for com.renranix.common.TextToSpeechPlugin: prints what it is asked to say.
namespace UnityEngine.Java
{
    [JavaClass("com.renranix.common.TextToSpeechPlugin")]
    internal class TextToSpeechPlugin
    {
        private static TextToSpeechPlugin instance;
        private string enginePackage;
        private bool started;
        private float speechRate = 1f;
        private float pitch = 1f;
        private float volume = 1f;

        public static TextToSpeechPlugin getInstance()
        {
            if (instance == null)
            {
                instance = new TextToSpeechPlugin();
            }
            return instance;
        }

        public void setPreferredEnginePackageName(string package)
        {
            enginePackage = package;
        }

        public bool start(Activity activity)
        {
            started = true;
            Debug.Log("TextToSpeech: started" + (enginePackage == null ? "" : " (preferred engine " + enginePackage + ")"));
            return true;
        }

        public void stop()
        {
            started = false;
        }

        public bool speak(string text)
        {
            if (started)
            {
                Debug.Log("TextToSpeech: says \"" + text + "\" (rate " + speechRate + ", pitch " + pitch + ", volume " + volume + ")");
            }
            return started;
        }

        public float getSpeechRate()
        {
            return speechRate;
        }

        public void setSpeechRate(float value)
        {
            speechRate = value;
        }

        public float getPitch()
        {
            return pitch;
        }

        public void setPitch(float value)
        {
            pitch = value;
        }

        public float getVolume()
        {
            return volume;
        }

        public void setVolume(float value)
        {
            volume = value;
        }
    }
}
