// Vertical sectioned list that keeps controls only for the slots inside its view.
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.Interface {
  /// <summary>
  /// Each section is a header slot followed by its item slots, stacked from the list's top edge.
  /// Slot heights come from GetHeaderSpace and GetItemSpace in design units. Controls are created
  /// only for slots inside the view (the clipping panel when set, else the list itself) and are
  /// handed back through WillHeaderDestroy or WillItemDestroy when they leave it. The content
  /// scrolls by drag and fling; with discreteMagnet a fling settles on a slot edge.
  /// </summary>
  public class ListControl : Control, IListControl {
    const float scrollFriction = 5.0f;

    public bool discreteMagnet = true;
    public ClippingPanel clippingPanel;

    // Pixels the content is moved up from the list's top edge.
    float scrollPosition = 0;
    float scrollSpeed;

    float releasePosition;
    float releaseSpeed;
    float scrollTime = -1;

    // One entry per slot in display order; an index of -1 is the section's header. Tops and
    // spaces are in design units.
    List<int> slotSection = new List<int>();
    List<int> slotIndex = new List<int>();
    List<float> slotTop = new List<float>();
    List<float> slotSpace = new List<float>();
    float contentHeight;
    bool offsetsValid;

    // Created slots by slot number; null marks a slot whose creator returned nothing.
    Dictionary<int, Control> visibleSlots = new Dictionary<int, Control>();

    public virtual int SectionCount() {
      return 0;
    }

    public virtual int ItemCount(int section) {
      return 0;
    }

    public virtual Control CreateHeader(int section) {
      return null;
    }

    public virtual Control CreateItem(int section, int index) {
      return null;
    }

    public virtual bool WillHeaderDestroy(Control ctrl, int section) {
      return true;
    }

    public virtual bool WillItemDestroy(Control ctrl, int section, int index) {
      return true;
    }

    public virtual float GetHeaderSpace(int section) {
      return 0;
    }

    public virtual float GetItemSpace(int section, int index) {
      return 0;
    }

    public virtual void OnItemClick(int section, int index) {
    }

    public virtual void OnHeaderClick(int section) {
    }

    public virtual void OnBesideClick() {
    }

    /// <summary>
    /// Asks the data source for every count and space again. Slots keep their numbers, so call
    /// ResetContent instead when the counts change.
    /// </summary>
    public void CalculateOffsets() {
      slotSection.Clear();
      slotIndex.Clear();
      slotTop.Clear();
      slotSpace.Clear();
      contentHeight = 0;
      for (int section = 0, sections = SectionCount(); section < sections; ++section) {
        AddSlot(section, -1, GetHeaderSpace(section));
        for (int index = 0, items = ItemCount(section); index < items; ++index) {
          AddSlot(section, index, GetItemSpace(section, index));
        }
      }
      offsetsValid = true;
    }

    void AddSlot(int section, int index, float space) {
      slotSection.Add(section);
      slotIndex.Add(index);
      slotTop.Add(contentHeight);
      slotSpace.Add(space);
      contentHeight += space;
    }

    public bool IsLastItemInSection(int section, int index) {
      return index == ItemCount(section) - 1;
    }

    /// <summary>
    /// Furthest scroll in pixels: the content's bottom reaches the list's bottom edge.
    /// </summary>
    float MaxScroll {
      get {
        if (!offsetsValid) {
          CalculateOffsets();
        }
        return Mathf.Max(0, contentHeight * PixelScale - size.y);
      }
    }

    /// <summary>
    /// Hands every created control back to the data source and forgets the slots; the scroll
    /// position stays. The data source is asked again at the next layout.
    /// </summary>
    public void ResetContent() {
      foreach (int slot in new List<int>(visibleSlots.Keys)) {
        ReleaseSlot(slot);
      }
      offsetsValid = false;
    }

    // Destroys the slot's control only when the data source allows it, else just hides it.
    void ReleaseSlot(int slot) {
      Control ctrl = visibleSlots[slot];
      visibleSlots.Remove(slot);
      if (ctrl == null) {
        return;
      }
      bool destroy = slotIndex[slot] < 0
        ? WillHeaderDestroy(ctrl, slotSection[slot])
        : WillItemDestroy(ctrl, slotSection[slot], slotIndex[slot]);
      if (destroy) {
        GameObject.Destroy(ctrl.gameObject);
      } else {
        ctrl.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Index 0 scrolls to the section's start, its header included.
    /// </summary>
    public void ScrollToItem(int section, int index, bool animated = false) {
      float maxScroll = MaxScroll;
      float target = 0;
      for (int slot = 0; slot < slotTop.Count; ++slot) {
        if (slotSection[slot] == section && slotIndex[slot] == (index == 0 ? -1 : index)) {
          target = Mathf.Min(slotTop[slot] * PixelScale, maxScroll);
          break;
        }
      }
      if (animated) {
        // This speed decays to exactly the distance to the target.
        releasePosition = scrollPosition;
        releaseSpeed = (target - scrollPosition) * scrollFriction;
        scrollTime = 0;
      } else {
        scrollPosition = target;
        scrollTime = -1;
      }
      scrollSpeed = 0;
    }

    public override void OnLayout() {
      base.OnLayout();
      float scale = PixelScale;
      scrollPosition = Mathf.Clamp(scrollPosition, 0, MaxScroll);

      Control view = clippingPanel != null ? (Control)clippingPanel : this;
      float viewTop = view.get_position().y + view.get_size(false).y / 2;
      float viewBottom = viewTop - view.get_size(false).y;
      float contentTop = position.y + size.y / 2 + scrollPosition;
      int layer = clippingPanel != null ? LayerMask.NameToLayer(clippingPanel.layerName) : gameObject.layer;

      for (int slot = 0; slot < slotTop.Count; ++slot) {
        float top = contentTop - slotTop[slot] * scale;
        bool visible = slotSpace[slot] > 0 && top > viewBottom && top - slotSpace[slot] * scale < viewTop;
        Control ctrl;
        bool created = visibleSlots.TryGetValue(slot, out ctrl);
        if (!visible) {
          if (created) {
            ReleaseSlot(slot);
          }
          continue;
        }
        if (!created) {
          ctrl = slotIndex[slot] < 0 ? CreateHeader(slotSection[slot]) : CreateItem(slotSection[slot], slotIndex[slot]);
          // A null result is kept too, so the slot is not asked for again while it stays visible.
          visibleSlots[slot] = ctrl;
          if (ctrl != null) {
            ctrl.transform.parent = transform;
            Utils.SetLayerRecursively(ctrl.gameObject, layer);
            ctrl.gameObject.SetActive(true);
            ctrl.Anchor = new Control.anchor[] { anchor.BOTH_SIDE, anchor.MAX_SIDE };
          }
        }
        if (ctrl != null) {
          // Children are laid out right after OnLayout, so the slot takes effect this frame.
          ctrl.DesignSize.y = slotSpace[slot];
          ctrl.BorderMax.y = slotTop[slot] - scrollPosition / scale;
        }
      }
    }

    public override bool IsScrollable() {
      return MaxScroll > 0;
    }

    public override void OnMove(Vector2 pos, Vector2 deltaPos) {
      // Dragging up moves the content up.
      scrollPosition = Mathf.Clamp(scrollPosition + deltaPos.y, 0, MaxScroll);
      if (Time.deltaTime != 0) {
        scrollSpeed = deltaPos.y / Time.deltaTime;
      }
      scrollTime = -1;
    }

    public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
      if (deltaTime != 0) {
        scrollSpeed = deltaPos.y / deltaTime;
      }
      Release();
    }

    public override void OnEnd() {
      // A drag that ended without a slide still settles.
      if (scrollTime < 0) {
        Release();
      }
    }

    /// <summary>
    /// Starts the momentum: with speed decaying as exp(-friction*t) the content travels
    /// speed/friction more, so the speed is set to land exactly on the chosen target.
    /// </summary>
    void Release() {
      float maxScroll = MaxScroll;
      float target = Mathf.Clamp(scrollPosition + scrollSpeed / scrollFriction, 0, maxScroll);
      if (discreteMagnet) {
        // The nearest slot edge, or the end of the list.
        float nearest = maxScroll;
        for (int slot = 0; slot < slotTop.Count; ++slot) {
          float edge = slotTop[slot] * PixelScale;
          if (Mathf.Abs(edge - target) < Mathf.Abs(nearest - target)) {
            nearest = edge;
          }
        }
        target = Mathf.Min(nearest, maxScroll);
      }
      releasePosition = scrollPosition;
      releaseSpeed = (target - scrollPosition) * scrollFriction;
      scrollTime = 0;
    }

    public virtual void Update() {
      // Momentum runs only while the list is not being dragged; a scrollTime of -1 marks the idle
      // state.
      if (MouseManager.ScrolledControl != this && scrollTime >= 0) {
        // Each step is capped so a long frame does not jump the animation forward.
        scrollTime += Mathf.Min(Time.deltaTime, 0.025f);
        scrollSpeed = releaseSpeed * Mathf.Exp(-scrollFriction * scrollTime);
        if (Mathf.Abs(scrollSpeed) / scrollFriction < 0.5f) {
          // Under half a pixel is left: land on the target.
          scrollSpeed = 0;
          scrollPosition = releasePosition + releaseSpeed / scrollFriction;
          scrollTime = -1;
        } else {
          scrollPosition = releasePosition + releaseSpeed / scrollFriction * (1f - Mathf.Exp(-scrollFriction * scrollTime));
        }
      }
    }

    /// <summary>
    /// Reached only for slots whose control does not take clicks itself.
    /// </summary>
    public override void OnClick(Vector2 pos) {
      float contentTop = position.y + size.y / 2 + scrollPosition;
      float y = (contentTop - (pos.y - Screen.height / 2f)) / PixelScale;
      if (!offsetsValid) {
        CalculateOffsets();
      }
      for (int slot = 0; slot < slotTop.Count; ++slot) {
        if (y >= slotTop[slot] && y < slotTop[slot] + slotSpace[slot]) {
          if (slotIndex[slot] < 0) {
            OnHeaderClick(slotSection[slot]);
          } else {
            OnItemClick(slotSection[slot], slotIndex[slot]);
          }
          return;
        }
      }
      OnBesideClick();
    }
  }
}
