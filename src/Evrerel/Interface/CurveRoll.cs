/*
 * Lays out a scrolling roll of items along a curve that subclasses define through CurveOffset and
 * CurveSize. OnLayout creates items through CreateItem as they enter the visible range and
 * destroys them as they leave it. scrollPosition counts items, and each index maps to a curve
 * progress that decides where its item is placed. Drags in OnMove shift scrollPosition by the
 * change in the nearest curve progress under the pointer. Releases and ScrollToItem set a speed
 * that Update decays exponentially, so coasting stops at scrollPosition + speed / scrollFriction.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Evrerel.Interface {
  public class CurveRoll : Control, ICurveRoll {
    const float scrollFriction = 5.0f;
    
    public float ColliderMargin = 20.0f;
    public int VisibleCount = 5;
    
    /// <summary>
    /// Scroll offset measured in items: item i sits at curve progress (i + 0.5 - scrollPosition) /
    /// VisibleCount.
    /// </summary>
    public float scrollPosition = 0;
    float scrollSpeed;
    
    float releasePosition;
    float releaseSpeed;
    /// <summary>
    /// Seconds since the last release, used for coasting in Update; -1 means no coasting is in
    /// progress.
    /// </summary>
    float scrollTime = -1;
    
    /// <summary>
    /// Items currently laid out, keyed by item index. An entry may hold null when CreateItem
    /// returned null, which keeps CreateItem from being called again for that index while it stays
    /// in range.
    /// </summary>
    Dictionary<int, Control> visibleItems = new Dictionary<int, Control>();

    public CurveRoll() {
    }
    
    public virtual Control CreateItem(int index) {
      return null;
    }
    
    public virtual bool WillItemDestroy(Control ctrl, int index) {
      return true;
    }
    
    public virtual void OnItemClick(int index) {
    }
    
    public virtual Vector2 CurveOffset(float progress) {
      return Vector2.zero;
    }
    
    public virtual Vector2 CurveSize(float progress) {
      return Vector2.zero;
    }
    
    /// <summary>
    /// Finds the nearest progress value.
    /// </summary>
    public float NearestProgress(Vector2 pos) {
      // This point and the curve points below are both measured from the screen center.
      Vector2 relPos = pos - new Vector2(Screen.width, Screen.height) / 2.0f;
      
      float distance = size.magnitude;
      float guess = 0.5f;
      float guessDistance = Mathf.Infinity;
      
      // Stage 1: kindof binary search
      for (int depth = 0; depth < 5; depth++) {
        // Coarse-to-fine search. Pass 0 scans guess ± 1 in steps of 0.1, pass 1 scans ± 0.1 in
        // steps of 0.01, and so on, all clamped to [-0.5, 1.5]. It stops once a step covers less
        // than about one pixel of the control's diagonal; e.g. a 300 px diagonal gives 30, then 3,
        // then 0.3, so it stops after three passes.
        float step = Mathf.Pow(10, -depth - 1);
        float start = Mathf.Clamp(guess - Mathf.Pow(10, -depth), -0.5f, 1.5f);
        float end = Mathf.Clamp(guess + Mathf.Pow(10, -depth), -0.5f, 1.5f);
        
        // Go through numbers with step
        for (float progress = start; progress <= end; progress += step) {
          // Curve offsets are scaled by PixelScale and measured from the control's corner at
          // position - size / 2.
          Vector2 curvePos = CurveOffset(progress) * PixelScale + position - size / 2.0f;
          
          float squareDistance = (curvePos - relPos).sqrMagnitude;
          if (squareDistance < guessDistance) {
            guessDistance = squareDistance;
            guess = progress;
          }
        }
        
        if (distance * step < 1) {
          break;
        }
      }
      
      return guess;
    }
    
    public float DistanceToCurve(Vector2 pos) {
      float progress = NearestProgress(pos);
      
      Vector2 curvePos = CurveOffset(progress) * PixelScale + position - size / 2.0f;
      Vector2 curveSize = CurveSize(progress) * PixelScale;
      Vector2 relPos = pos - new Vector2(Screen.width, Screen.height) / 2.0f;
      
      // Negative when the point falls inside the item's footprint, which is approximated as a
      // circle whose radius is half the item's diagonal.
      return (curvePos - relPos).magnitude - curveSize.magnitude / 2.0f;
    }
    
    public override void OnClick(Vector2 pos) {
      Vector2 relPos = pos - new Vector2(Screen.width, Screen.height) / 2.0f;
      
      int nearestItem = 0;
      float minDistance = Mathf.Infinity;
      
      foreach (int index in visibleItems.Keys) {
        Control ctrl = visibleItems[index];
        if (ctrl == null) {
          continue;
        }
        // Picks the non-null item nearest to the click; squared distances are enough for finding
        // the minimum.
        float dist = (ctrl.get_position() - relPos).sqrMagnitude;
        if (dist < minDistance) {
          minDistance = dist;
          nearestItem = index;
        }
      }
      
      if (visibleItems.ContainsKey(nearestItem)) {
        OnItemClick(nearestItem);
      }
    }
    
    /// <summary>
    /// Restarts the coasting in Update from the current position and speed; the gesture and scroll
    /// methods end with this call.
    /// </summary>
    void SaveReleaseState() {
      releasePosition = scrollPosition;
      releaseSpeed = scrollSpeed;
      scrollTime = 0;
    }
    
    public override void OnMove(Vector2 pos, Vector2 deltaPos) {
      float progress0 = NearestProgress(pos - deltaPos);
      float progress1 = NearestProgress(pos);
      
      // Multiplying the progress difference by VisibleCount converts it to items. Moving the
      // pointer toward higher progress lowers scrollPosition, so the items follow the pointer.
      float moved = (progress0 - progress1) * VisibleCount;
      scrollPosition += moved;
      
      if (moved != 0 && Time.deltaTime != 0) {
        scrollSpeed = moved / Time.deltaTime;
      }
      
      SaveReleaseState();
    }
    
    float TargetPos() {
      // This is where coasting would stop, because integrating speed * e^(-friction * t) over time
      // gives speed / friction. E.g. position 2.3 and speed 4 give 3.1, which rounds to 3.
      float pos = scrollPosition + scrollSpeed / scrollFriction;
      return Mathf.Floor(pos + 0.5f); // Nearest int
    }
    
    public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
      float progress0 = NearestProgress(pos - deltaPos);
      float progress1 = NearestProgress(pos);
      
      if (progress0 != progress1 && deltaTime != 0) {
        scrollSpeed = (progress0 - progress1) * VisibleCount / deltaTime;
      }
      
      // The gesture speed only chooses the target item. It is then replaced by a speed whose
      // coasting ends exactly on that target: 2.3 with target 3 gets speed 3.5, and 2.3 + 3.5 / 5
      // = 3.
      scrollSpeed = (TargetPos() - scrollPosition) * scrollFriction;
      SaveReleaseState();
    }
    
    public override bool IsScrollable() {
      return true;
    }
    
    public override void OnLayout() {
      // At most VisibleCount + 1 indices from here can be in range. With VisibleCount 5 and
      // scrollPosition 0, item 0 gets progress 0.1 and item 4 gets 0.9. Item 5 gets 1.1, which
      // equals visibilityMax and is skipped.
      int currentIndex = (int)Math.Floor(scrollPosition);
      
      // The bounds are exclusive and reach half an item beyond each end of the curve.
      float visibilityMin = -0.5f / VisibleCount;
      float visibilityMax = 1 + 0.5f / VisibleCount;

      // Create an item if there is no one. Setup item layout and visuals.
      for (int index = currentIndex; index <= currentIndex + VisibleCount; ++index) {
        float progress = (index + 0.5f - scrollPosition) / VisibleCount;
        
        if (progress <= visibilityMin || progress >= visibilityMax) {
          continue;
        }
        
        if (!visibleItems.ContainsKey(index)) {
          visibleItems[index] = CreateItem(index);
          
          if (visibleItems[index] != null) {
            visibleItems[index].transform.parent = gameObject.transform;
            
            Utils.SetLayerRecursively(visibleItems[index].gameObject, gameObject.layer);
          }
        }
        
        if (visibleItems[index] != null) {
          // Anchors are cleared and BorderMin is set so that the item's center lands on the curve
          // point.
          visibleItems[index].Anchor = new Control.anchor[2];
          visibleItems[index].DesignSize = CurveSize(progress);
          
          Vector2 size = visibleItems[index].get_expected_size(this, true);
          visibleItems[index].BorderMin = CurveOffset(progress) - size / 2.0f;
          
          ICurveRollItem curveItem = visibleItems[index] as ICurveRollItem;
          if (curveItem != null) {
            curveItem.VisualProgressDidChanged(progress);
          }
        }
      }
      
      // Destroy invisible items
      List<int> destroyList = new List<int>();
      // Indices are collected first because removing from the dictionary while enumerating its
      // keys would throw.
      foreach (int index in visibleItems.Keys) {
        float progress = (index + 0.5f - scrollPosition) / VisibleCount;
        
        if (progress <= visibilityMin || progress >= visibilityMax) {
          destroyList.Add(index);
        }
      }
      
      for (int destroyListIndex = 0; destroyListIndex != destroyList.Count; ++destroyListIndex) {
        int index = destroyList[destroyListIndex];
        
        if (visibleItems.ContainsKey(index)) {
          // When WillItemDestroy returns false, the game object stays alive but the roll no longer
          // tracks it.
          if (visibleItems[index] != null && WillItemDestroy(visibleItems[index], index)) {
            GameObject.Destroy(visibleItems[index].gameObject);
          }
          
          visibleItems.Remove(index);
        }
      }
    }
    
    public virtual void Update() {
      // Coasting runs only while the pointer is not scrolling this control and a release state
      // exists.
      if (MouseManager.ScrolledControl != this && scrollTime >= 0) {
        // Frame time is capped at 0.025 s, so a long frame slows the animation instead of making
        // it jump.
        scrollTime += Mathf.Min(Time.deltaTime, 0.025f);
        scrollSpeed = releaseSpeed * Mathf.Exp(-scrollFriction * scrollTime);
        
        float maxSize = Mathf.Max(1.0f, (size.x + size.y) / PixelScale);
		  var speedThreshold = maxSize / VisibleCount;
        
        // Coasting stops when the speed, scaled by the control's size per item, drops below 0.5.
        // The position then snaps to the exact resting point, so no drift is left over.
        if (Mathf.Abs(scrollSpeed) * speedThreshold < 0.5f) {
          scrollSpeed = 0;
          scrollPosition = releasePosition + releaseSpeed / scrollFriction;
          scrollTime = -1;
        } else {
          // This is the closed-form integral of the decaying speed, so the position depends only
          // on elapsed time and not on how frames were split.
          scrollPosition = releasePosition + releaseSpeed / scrollFriction * (1f - Mathf.Exp(-scrollFriction * scrollTime));
        }
      }
    }
    
    public Control GetItem(int index) {
      if (visibleItems.ContainsKey(index)) {
        return visibleItems[index];
      } else {
        return null;
      }
    }
    
    public void ResetContent() {
      // The dictionary is cleared after the loop because removing entries during enumeration would
      // throw.
      foreach (int index in visibleItems.Keys) {
        if (visibleItems[index] != null && WillItemDestroy(visibleItems[index], index)) {
          GameObject.Destroy(visibleItems[index].gameObject);
        }
      }
      
      visibleItems.Clear();
    }
    
    public void ScrollToItem(int index, bool animated) {
      if (animated) {
        float diff = index - scrollPosition;
        // The speed is chosen so that the coasting end point, scrollPosition + speed /
        // scrollFriction, is exactly index.
        scrollSpeed = diff * scrollFriction;
      } else {
        scrollPosition = index;
        scrollSpeed = 0;
      }
      
      SaveReleaseState();
    }
    
    public void StopScrolling() {
      scrollPosition = TargetPos();
      scrollSpeed = 0;
      SaveReleaseState();
    }
    
    protected override void OnDisable() {
      base.OnDisable();
      // Leaves the roll resting on a whole item instead of partway through a coast.
      StopScrolling();
    }
    
    public override bool HitTest(Vector2 pos) {
      // The cheap rectangle test, widened by the margin, runs first; the curve search in
      // DistanceToCurve runs only when it passes.
      return InRect(position, size + Vector2.one * ColliderMargin * PixelScale, pos) && 
        DistanceToCurve(pos) < ColliderMargin * PixelScale;
    }
  }
}
