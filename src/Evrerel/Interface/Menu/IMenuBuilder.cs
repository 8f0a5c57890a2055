/*
 * Creates typed menu controls from a prefab path under a parent.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface.Menu {
    public interface IMenuBuilder {
        T Create<T>(String path, Control parent = null, bool isEnabled = true) where T : Control;
        T CreateWithFullPath<T>(String path, Transform parent = null, bool isEnabled = true) where T : Control;
    }
}
