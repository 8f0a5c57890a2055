/*
 * Wraps a text input that either drives a native Android edit view through AndroidJavaObject or,
 * when viaGUI is set, draws a Unity IMGUI TextField in OnGUI. Init finds the optional ClearButton
 * and PlaceHolder children and creates the plugin. OnLayout, SetTextSize and UpdateColor then push
 * the screen rect, scaled text size and color to whichever backend is active. Update keeps size
 * and color in step with PixelScale and alpha, and handles Backspace for the native view. On the
 * IMGUI path it detects edits by comparing the text with the previous string.
 */
using UnityEngine;

namespace Evrerel.Interface {
  public class EditText : Colored {
    public delegate void OnTextChangedDelegate(EditText who, string text);
    public OnTextChangedDelegate OnTextChanged;
    public Button clearButton;
    public SpriteText placeHolder;
    public float textSize = 20.0f;
    /// <summary>
    /// The last size sent to the backend; Update compares it with textSize * PixelScale to notice
    /// changes in scale.
    /// </summary>
    float textSizeInPixels = 0.0f;
    
    Rect editRect = new Rect(0, 0, 0, 0);
    string editString = string.Empty;
    /// <summary>
    /// The text seen at the last Update on the IMGUI path, used to detect edits.
    /// </summary>
    string prevString = string.Empty;
    bool editActive = false; 
    bool viaGUI;
    /// <summary>
    /// Handle to the native plugin; it stays null on the IMGUI path.
    /// </summary>
    AndroidJavaObject editText;
    
    public EditText() {
    }
    
    override public void Awake()
    {
      base.Awake();
      Init();
    }
    
    public void Init() {
      Transform clearButtonHolder = transform.Find("ClearButton");
      if (clearButtonHolder != null) {
        clearButton = clearButtonHolder.GetComponent<Button>();
      }
      if (clearButton != null) {
        clearButton.OnButtonClick = delegate(Button who) {
          SetText(string.Empty);
        };
        
        // The clear button stays hidden until the text becomes non-empty.
        clearButton.alpha = 0;
      }

      Transform placeHolderHolder = transform.Find("PlaceHolder");
      if (placeHolderHolder != null) {
        placeHolder = placeHolderHolder.GetComponent<SpriteText>();
      }
      if (placeHolder != null) {
        placeHolder.SetActive(true);
      }
      
      if (viaGUI) {
        editActive = true;
      } else {
        editText = new AndroidJavaObject("com.evrerel.unityedittext.EditTextPlugin"); 
        editText.Call("Init", gameObject.name);
      }
      SetTextSize(textSize);
      UpdateColor();
    }
    
    void OnDestroy()
    {
      if (viaGUI) {
        editActive = false;
      } else {
        if (editText != null) {
          editText.Call("Destroy");
        }
      }
    }
    
    public void SetRect(int left, int top, int width, int height) {
      if (viaGUI) {
        editRect = new Rect(left, top, width, height);
      } else {
        if (editText != null) {
          // The plugin takes margins from each screen edge, so the right and bottom margins are
          // derived from the screen size.
          editText.Call("SetMargins", left, top, Screen.width - left - width, Screen.height - top - height);
        }
      }
    }
    
    public void SetVisibility(bool v) {
      if (viaGUI) {
        editActive = v;
      } else {
        if (editText != null) {
          editText.Call("SetVisibility", v);
        }
      }
    }
    
    public void SetTextSize(float textSize) {
      this.textSize = textSize;
      textSizeInPixels = textSize * PixelScale;

      if (!viaGUI) {
        if (editText != null) {
          editText.Call("SetTextSize", textSizeInPixels);
        }
      }
    }
    
    public void UpdateColor() {
      // Stored so that Update can detect later changes to color or alpha.
      finalColor = color * finalAlpha;
      
      if (!viaGUI) {
        if (editText != null) {
          editText.Call("SetColor", finalColor.r, finalColor.g, finalColor.b, finalColor.a);
        }
      }
    }
    
    public string GetText() {
      if (viaGUI) {
        return editString;
      } else {
        if (editText != null) {
          return editText.Call<string>("GetText");
        } else {
          return null;
        }
      }
    }
    
    public void SetText(string text) {
      if (viaGUI) {
        editString = text;
      } else {
        if (editText != null) {
          editText.Call("SetText", text);
        }
      }
    }

    public override void OnLayout() {
      Vector2 from = position - size / 2;
      Vector2 to = position + size / 2;
      
      // Control coordinates are centered with y pointing up; this converts them to a top-left
      // origin with y pointing down. E.g. on an 800x600 screen, a 200x50 control at (0,0) gives
      // left 300 and top 275.
      SetRect((int)(from.x + Screen.width / 2f), (int)(Screen.height / 2f - to.y), (int)(to.x - from.x), (int)(to.y - from.y));
    }
    
    public void Update() {
      if (viaGUI && prevString != editString) {
        prevString = editString;
        TextChangedMessage(editString);
      }
      
      // For the native view, Backspace deletes the selection, or else the character before the
      // caret, and moves the caret to match.
      if (Input.GetKeyDown(KeyCode.Backspace) && editText != null) {
        string s = GetText();
        
        if (s.Length > 0) {
          int selectionStart = editText.Call<int>("GetSelectionStart");
          int selectionEnd = editText.Call<int>("GetSelectionEnd");
          
          // The selection ends can arrive in reverse order, so they are put in order first.
          if (selectionEnd < selectionStart) {
            int t = selectionEnd;
            selectionEnd = selectionStart;
            selectionStart = t;
          }
          
          if (selectionStart != selectionEnd) {
            s = s.Remove(selectionStart, selectionEnd - selectionStart);
            editText.Call("SetText", s, selectionStart);
          } else if (selectionStart > 0) {
            // E.g. text "abc" with the caret at 2 becomes "ac" with the caret at 1.
            s = s.Remove(selectionStart - 1, 1);
            editText.Call("SetText", s, selectionStart - 1);
          }
        }
      }

      // Reapplies the color whenever color or alpha has changed since the last UpdateColor.
      if (finalColor != color * finalAlpha) {
        UpdateColor();
      }
      
      if (textSizeInPixels != textSize * PixelScale) {
        SetTextSize(textSize);
      }
    }
    
    public void OnGUI() {
      if (viaGUI && gameObject != null && editActive) {
        // The style is rebuilt on every OnGUI call from the current text size, scale and color.
        GUIStyle textFieldStyle = new GUIStyle();
        textFieldStyle.clipping = TextClipping.Clip;
        textFieldStyle.padding = new RectOffset(0, 0, 0, 2);
        textFieldStyle.alignment = TextAnchor.MiddleLeft;
        textFieldStyle.fontSize = (int)(textSize * PixelScale);
        textFieldStyle.normal.textColor = color;
        GUI.skin.settings.cursorColor = color;
        
        editString = GUI.TextField(editRect, editString, textFieldStyle);
      }
    }
    
    public void TextChangedMessage(string message) {
      // The UI updates and the OnTextChanged call are queued through Dispatcher.Add instead of
      // running inline; the delegate captures message.
      Dispatcher.Add(delegate {
        if (clearButton != null) {
          // Empty or null text hides the clear button and shows the placeholder; any other text
          // does the reverse.
          clearButton.alpha = (message != null && message.Length > 0) ? 1 : 0;
        }
        if (placeHolder != null) {
          placeHolder.SetActive(message == null || message.Length == 0);
        }
        if (OnTextChanged != null) {
          OnTextChanged(this, message);
        }
      });
    }
    
    public void TextChangedMessageWin(string message) {
      TextChangedMessage(message);
    }
  }
}
