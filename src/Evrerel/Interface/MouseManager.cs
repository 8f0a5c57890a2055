/*
 * Turns Unity mouse, touch and axis input into gesture callbacks on UI controls. Update must be
 * called once per frame: it keeps the last two pointer samples, and a press start, a move, a
 * two-finger gesture or a release calls the matching handler. On a press, HitTest picks the
 * deepest, nearest registered control under the pointer as _currentControl and the nearest
 * scrollable ancestor as _scrolledControl. Later moves can hand the press from the first to the
 * second. SetFocus keeps _focusControl, and Register and Unregister keep the control and clipping
 * panel lists that HitTest searches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface {

  public static class MouseManager {
    private static List<Control> _controls = new List<Control>();
    private static List<ClippingPanel> _panels = new List<ClippingPanel>();
    /// <summary>
    /// The old focus keeps its focus when it is the new control or one of its ancestors; otherwise
    /// it gets OnLoseFocus. Passing null always makes the old focus lose it.
    /// </summary>
    public static void SetFocus(Control control) {
      if (_focusControl != null) {
        var isFound = false;
        if (control != null) {
          var parent = control.transform;
          while (true) {
            if (parent == _focusControl.transform) {
              isFound = true;
              break;
            }
            if (parent.parent == null) {
              break;
            }
            parent = parent.parent;
          }
        }
        if (!isFound) {
          _focusControl.OnLoseFocus();
        }
      }
      _focusControl = control;
    }
    /// <summary>
    /// _currentControl receives press, click and two-finger events. _scrolledControl receives
    /// drags, slides and wheel input. Both are cleared when a press ends.
    /// </summary>
    private static Control _currentControl = null, _scrolledControl = null, _focusControl = null;
    public static Control CurrentControl {
      get {
        return _currentControl;
      }
    }
    public static Control ScrolledControl {
      get {
        return _scrolledControl;
      }
    }
    public static Control FocusControl {
      get {
        return _focusControl;
      }
    }
    /// <summary>
    /// A control qualifies only if it takes mouse input, is active, contains the point and is drawn
    /// at alpha 0.5 or more. Controls whose ancestor also qualified are then dropped, and the one
    /// with the smallest world z wins. For example, if a list and a row inside it are both hit,
    /// only the row remains.
    /// </summary>
    private static void HitTest(Vector2 pos) {
      _currentControl = null;
      _scrolledControl = null;
      // A layer counts as hit when any active registered panel on that layer contains the point.
      // Controls on layers with no registered panel are not filtered at all.
      var layer2Panels = new Dictionary<int, bool>();
      foreach(var panel in _panels) {
        var layer = LayerMask.NameToLayer(panel.layerName);
        var isPanelHit = false;
        layer2Panels.TryGetValue(layer, out isPanelHit);
        layer2Panels[layer] = isPanelHit || (panel.gameObject.activeInHierarchy && panel.HitTest(pos));
      }
      var transforms = new List<Transform>();
      foreach (var control in _controls) {
        bool isPanelHit;
        if (control != null && control.MouseControl && control.gameObject != null && control.gameObject.activeInHierarchy && control.HitTest(pos) && control.FinalAlpha >= 0.5f) {
          if (layer2Panels.TryGetValue(control.gameObject.layer, out isPanelHit)) {
            if (!isPanelHit) {
              continue;
            }
          }
          transforms.Add(control.transform);
        }
      }
      if (transforms.Count == 0) {
        return;
      }
      // Every hit transform that is an ancestor of another hit ends up in parents, so only the
      // innermost hits compete on depth.
      var parents = new List<Transform>();
      foreach (var transform in transforms) {
        var parent = transform;
        while (parent.parent != null) {
          if (transforms.Contains(parent.parent)) {
            parents.Add(parent.parent);
          }
          parent = parent.parent;
        }
      }
      Transform minTransform = null;
      var minZPos = float.PositiveInfinity;
      foreach (var transform in transforms) {
        if (parents.Contains(transform)) {
          continue;
        }
        var zPos = transform.position.z;
        if (minZPos > zPos) {
          minZPos = zPos;
          minTransform = transform;
        }
      }
      if (minTransform == null) {
        return;
	  }
      _currentControl = minTransform.GetComponent<Control>();
      _scrolledControl = _currentControl;
      // When the pressed control cannot scroll, the walk goes up through parents that carry a
      // Control, looking for one that takes mouse input and can scroll. If none is found,
      // _scrolledControl stays equal to _currentControl.
      if (!_scrolledControl.IsScrollable()) {
        for (var control = _currentControl; control != null; control = control.transform.parent.GetComponent<Control>()) {
          if (control.mouseControl && control.IsScrollable()) {
            _scrolledControl = control;
            break;
          }
          if (control.transform.parent == null) {
            break;
          }
        }
      }
      // A scrollable ancestor with ScrollMousePriority takes the press itself, so the child under
      // the pointer gets nothing.
      if (_scrolledControl != null && _scrolledControl.ScrollMousePriority) {
        _currentControl = _scrolledControl;
      }
    }
    private static Vector2 beginPos = Vector2.zero;
    private static void OnBegin(Vector2 pos) {
      beginPos = pos;
      // The largest distance seen is reset for each press so that MouseEnd can judge a click by
      // this press alone.
      maxMoveDistance = 0f;
      HitTest(pos);
      if (_currentControl != null) {
        SetFocus(_currentControl);
        _currentControl.OnBegin(pos);
      }
    }
    private static void OnEnd() {
      if (_currentControl != null) {
        _currentControl.OnEnd();
      }
      _currentControl = null;
      _scrolledControl = null;
    }
    private static void On3dTouch(Vector2 pos, float pressure, float maxPressure) {
      if (_currentControl != null) {
        _currentControl.On3DTouch(pos, pressure, maxPressure);
      }
    }
    private static void OnClick(Vector2 pos, float clickDistance) {
      // A click fires only when the distance moved is strictly below the control's limit. For
      // example, with a limit of 10, a press that moved 12 does not click.
      if (_currentControl != null && _currentControl.ClickLimit() > clickDistance) {
        _currentControl.OnClick(pos);
      }
    }
    private static float maxMoveDistance;
    private static void OnMove(Vector2 pos, Vector2 deltaPos, float moveDistance) {
		  if (_scrolledControl != null) {
        _scrolledControl.OnMove(pos, deltaPos);
        if (_scrolledControl != _currentControl) {
          // Once the drag passes the click limit, or the pressed child has gone, the press moves
          // from the child to the scrolling ancestor, which then gets OnBegin and focus.
          if (_currentControl == null || moveDistance >= _currentControl.ClickLimit()) {
            if (_currentControl != null) {
              _currentControl.OnEnd();
            }
            _currentControl = _scrolledControl;
            _currentControl.OnBegin(pos);
            SetFocus(_currentControl);
          }
        }
		  }
    }
    private static void OnMoveRight(Vector2 pos, Vector2 deltaPos) {
      if (_scrolledControl != null) {
        _scrolledControl.OnMoveRight(pos, deltaPos);
      }
    }
    private static void OnMove2(Vector2[] pos, Vector2[] deltaPos) {
      if (_currentControl != null) {
        _currentControl.OnMove2(pos, deltaPos);
      }
    }
    /// <summary>
    /// Unlike OnMove, a release with speed always hands the press to the scrolling control, without
    /// checking any distance.
    /// </summary>
    private static void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
      if (_scrolledControl != null) {
        _scrolledControl.OnSlide(pos, deltaPos, deltaTime);
        if (_scrolledControl != _currentControl) {
          if (_currentControl != null) {
            _currentControl.OnEnd();
          }
          _currentControl = _scrolledControl;
          _currentControl.OnBegin(pos);
          SetFocus(_currentControl);
        }
      }
    }
    private static void OnSlide2(Vector2[] pos, Vector2[] speed) {
      if (_currentControl != null) {
        _currentControl.OnSlide2(pos, speed);
      }
    }
    private static void OnWheel(float wheel) {
      if (_scrolledControl != null) {
        _scrolledControl.OnWheel(wheel);
        if (_scrolledControl != _currentControl) {
          _currentControl = _scrolledControl;
          SetFocus(_scrolledControl);
        }
      }
    }
    public static void Register(Control control) {
      if (!_controls.Contains(control)) {
        _controls.Add(control);
      }
    }
    /// <summary>
    /// The control is also dropped as a current, scrolled or focused target. Clearing focus calls
    /// its OnLoseFocus before it is forgotten.
    /// </summary>
    public static void Unregister(Control control) {
      _controls.Remove(control);
      if (control == _currentControl) {
        _currentControl = null;
      }
      if (control == _scrolledControl) {
        _scrolledControl = null;
      }
      if (control == _focusControl) {
        SetFocus(null);
      }
    }
    public static void RegisterPanel(ClippingPanel panel) {
      if (!_panels.Contains(panel)) {
        _panels.Add(panel);
      }
    }
    public static void UnregisterPanel(ClippingPanel panel) {
      _panels.Remove(panel);
    }
    public static void UnregisterAll() {
      _controls.Clear();
      _currentControl = null;
    }
    public static Vector2 Track {
      get {
        // This is the offset from the press start to the latest sample, and only while exactly one
        // touch is down. A mouse drag reports zero, because the touch count is then 0.
        if (mousePos.Count > 1 && Input.touchCount == 1) {
          return mousePos[1] - beginPos;
        }
        return Vector2.zero;
      }
    }
    /// <summary>
    /// Ending a press can also report a click and a slide. The click distance is the larger of the
    /// distance at release and the farthest distance seen during the press, so a drag that went 30
    /// out and came back to 2 still counts as 30. Once two fingers have been down, clicking stays
    /// disabled.
    /// </summary>
    private static void MouseEnd() {
      if (Input.touchCount < 2 && mousePos.Count > 0) {
        float arcDistance = 0;
        if (mousePos.Count > 1) {
          var len = beginPos - mousePos[1];
          arcDistance = Mathf.Max(len.magnitude, (mousePos[0] - mousePos[1]).magnitude); // BUG: Not Arc actually
        }
        if (clickEnabled && previousTouchCount == 1) {
          OnClick(beginPos, Mathf.Max(arcDistance, maxMoveDistance));
        }
        // A slide is reported only when two samples exist, using the last step and this frame's
        // delta time, so a press that never moved ends without a slide.
        if (mousePos.Count == 2) {
          OnSlide(mousePos[1], mousePos[1] - mousePos[0], Time.deltaTime);
        }
      }
      OnEnd();
      previousTouchCount = 0;
      mousePos.Clear();
      mousePos2.Clear();
    }
    private static List<Vector2> mousePos = new List<Vector2>();
    private static List<Vector2[]> mousePos2 = new List<Vector2[]>();
    private static bool clickEnabled = true;
    private static Vector2 previousDirection;
    private static int previousTouchCount = 0;
    public static void Update() {
      // Axis input is treated as a drag only while no touch, mouse button or key is held. The
      // first non-zero frame begins a press at the origin, and each frame then moves by 50 times
      // the axis. For example, (1, 0) moves by (50, 0). When the axis returns to zero, MouseEnd
      // ends the press with no samples, so it neither clicks nor slides.
      if (Input.touchCount == 0 && !Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.anyKeyDown && !Input.anyKey) {
        var direction = new Vector2(
          Input.GetAxisRaw("Horizontal"),
          Input.GetAxisRaw("Vertical")
        );
        if (direction != Vector2.zero) {
          if (previousDirection == Vector2.zero) {
            OnBegin(Vector2.zero);
            previousDirection = direction;
          }
          direction *= 50f;
          OnMove(Vector2.zero, direction, Mathf.Max(maxMoveDistance, direction.magnitude));
          return;
        } else if (previousDirection != Vector2.zero) {
          previousDirection = Vector2.zero;
          MouseEnd();
          return;
        }
      }
      if (Input.GetMouseButton(0) || Input.GetMouseButton(1)) {
        if (Input.touchCount < 2) {
          mousePos2.Clear();
          var mp = (Vector2)Input.mousePosition;
          mousePos.Add(mp);
          // Only the previous and current positions are kept, so index 0 is last frame's sample
          // and index 1 is this frame's.
          if (mousePos.Count > 2) {
            mousePos.RemoveAt(0);
          }
          if (mousePos.Count == 1) {
            // A press begins only from a fully released state. When one finger stays down after a
            // two-finger gesture, previousTouchCount is still 2 and no new press starts.
            if (previousTouchCount == 0) {
              OnBegin(mp);
              previousTouchCount = 1;
              clickEnabled = true;
            }
          } else if (mousePos.Count == 2) {
            // Frames where the pointer did not move send no move. The left button drags through
            // OnMove and the right button through OnMoveRight.
            if (mp != mousePos[0]) {
              if (Input.GetMouseButton(0)) {
                float arcDistance = 0;
                if (mousePos.Count > 1) {
                  var len = beginPos - mousePos[1];
                  arcDistance = Mathf.Max(len.magnitude, (mousePos[0] - mousePos[1]).magnitude); // BUG: Not Arc actually
                  maxMoveDistance = Mathf.Max(maxMoveDistance, arcDistance);
                }
                OnMove(mp, mp - mousePos[0], arcDistance);
              } else {
                OnMoveRight(mp, mp - mousePos[0]);
              }
              previousTouchCount = 1;
            }
          }
          if (Input.touchCount > 0 && Input.touchPressureSupported) {
            var mt = Input.GetTouch(0);
            On3dTouch(mp, mt.pressure, mt.maximumPossiblePressure);
          }
        } else if (Input.touchCount == 2) {
          mousePos.Clear();
          clickEnabled = false;
          var touches = new Touch[2] { Input.GetTouch(0), Input.GetTouch(1) };
          var pos = new Vector2[2] { touches[0].position, touches[1].position };
          mousePos2.Add(new Vector2[] { new Vector2(pos[0].x, pos[0].y), new Vector2(pos[1].x, pos[1].y) });
          if (mousePos2.Count > 2) {
            mousePos2.RemoveAt(0);
          }
          // The two-finger press begins at the midpoint of the fingers, and only when nothing was
          // pressed before.
          if (mousePos2.Count == 1 && previousTouchCount == 0) {
            OnBegin((mousePos2[0][0] + mousePos2[0][1]) / 2);
          }
          var deltaPos = new Vector2[2] { touches[0].deltaPosition, touches[1].deltaPosition };
          // On the first two-finger frame Unity's own touch deltas are used; after that the deltas
          // come from the stored samples.
          if (mousePos2.Count == 2) {
            deltaPos = new Vector2[2] { mousePos2[1][0] - mousePos2[0][0], mousePos2[1][1] - mousePos2[0][1] };
          }
          var deltaTime = Mathf.Max(touches[0].deltaTime, touches[1].deltaTime);
          if (deltaPos[0].magnitude > 0f || deltaPos[1].magnitude > 0f) {
            if (touches[0].phase == TouchPhase.Moved || touches[1].phase == TouchPhase.Moved) {
              OnMove2(pos, deltaPos);
            }
            if (deltaTime > 0f) {
              if (touches[0].phase == TouchPhase.Ended || touches[1].phase == TouchPhase.Ended) {
                // Speed is the delta divided by the longer of the two touch delta times. For
                // example, a delta of (6, 0) over 0.02 seconds gives (300, 0) per second.
                OnSlide2(pos, new Vector2[2] { deltaPos[0] / deltaTime, deltaPos[1] / deltaTime });
              }
            }
          }
          previousTouchCount = 2;
        }
      } else {
        MouseEnd();
      }
    }
  }
}
