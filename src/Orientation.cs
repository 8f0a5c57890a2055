using UnityEngine;

/// <summary>
/// Checks the screen size every frame and raises OrientationChanged when the width or height
/// changes, except on the first frame, which only records the starting size.
/// </summary>
public class Orientation : MonoBehaviour {
  public event System.Action OrientationChanged;
  private const int UNDEFINED_SIZE = -1;
  private int _previousScreenWidth = UNDEFINED_SIZE;
  private int _previousScreenHeight = UNDEFINED_SIZE;

  private void Update() {
    var width = Screen.width;
    var height = Screen.height;
    if (width != _previousScreenWidth || height != _previousScreenHeight) {
      if (_previousScreenWidth != UNDEFINED_SIZE && _previousScreenHeight != UNDEFINED_SIZE) {
	    OrientationChanged.Raise();
      }
      _previousScreenWidth = width;
      _previousScreenHeight = height;
    }
  }
}
