/*
 * Button states for a store item and its ownership stage.
 */
using UnityEngine;

public enum StoreActionButtonState {
    Undefined,
    Buy,
    Wait,
    Download,
    Pause,
    Open
}

public enum StoreItemState {

    Stored = 0,
    StoreItemBought = 1,
    Installed = 2

}
