// Stand-in for com.evrerel.unityedittext.EditTextPlugin: a native text field keeping its text and caret, reporting each change to TextChangedMessage.
namespace UnityEngine.Java
{
    [JavaClass("com.evrerel.unityedittext.EditTextPlugin")]
    internal class EditTextPlugin
    {
        private string gameObjectName;
        private string text = string.Empty;
        private int caret;

        public void Init(string gameObjectName)
        {
            this.gameObjectName = gameObjectName;
        }

        public void Destroy()
        {
            gameObjectName = null;
        }

        // The field is not drawn: its place, visibility, size and colour change nothing here.
        public void SetMargins(int left, int top, int right, int bottom)
        {
        }

        public void SetVisibility(bool visible)
        {
        }

        public void SetTextSize(float textSize)
        {
        }

        public void SetColor(float r, float g, float b, float a)
        {
        }

        public string GetText()
        {
            return text;
        }

        public void SetText(string text)
        {
            SetText(text, (text ?? string.Empty).Length);
        }

        public void SetText(string text, int caret)
        {
            this.text = text ?? string.Empty;
            this.caret = caret;
            if (gameObjectName != null)
            {
                UnityPlayer.UnitySendMessage(gameObjectName, "TextChangedMessage", this.text);
            }
        }

        public int GetSelectionStart()
        {
            return caret;
        }

        public int GetSelectionEnd()
        {
            return caret;
        }
    }
}
