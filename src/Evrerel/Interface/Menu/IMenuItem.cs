/*
 * A menu entry: initialized once with controller, builder and parent, then opened and refreshed.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu {

    public interface IMenuItem {
        void Init(IMenuController controller, IMenuBuilder builder, Transform parent);
        void Open();
        void Update(IMenuController controller);
        Control Control { get; }
        float Space { get; }
        string Name { get; }
        bool IsEnabled { set; }
    }
}
