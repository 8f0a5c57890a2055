/*
 * Singleton that instantiates interface prefabs from Resources for the menu items. Its constructor
 * loads four frequently used prefabs once, instantiates them under an inactive holder and keys
 * them by resource path. CreateWithFullPath clones a cached instance when the path matches
 * exactly, and otherwise loads and instantiates the resource itself. Create adds the interface
 * folder prefix, plus a Disabled suffix for disabled items.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.Interface.Menu
{
    public class MenuBuilder : IMenuBuilder
    {
        private GameObject objInstances;
        private static IMenuBuilder _instance;
        private Dictionary<string, GameObject> instantiatedObjects = new Dictionary<string, GameObject>();

        private MenuBuilder()
        {
            // cache instances
            objInstances = new GameObject();
            objInstances.name = "MenuBuilderCache";
            // The holder is inactive, so the cached templates under it are never active in the
            // hierarchy.
            objInstances.SetActive(false);
            CacheResourceObject("Prefabs/Interface/ListItem");
            CacheResourceObject("Prefabs/Interface/Switcher");
            CacheResourceObject("Prefabs/Interface/SwitcherDisabled");
            CacheResourceObject("Prefabs/Interface/Menu/Icons/Icon");
        }

        //Singleton
        public static IMenuBuilder Instance
        {
            get { return _instance ?? (_instance = new MenuBuilder()); }
        }

        private void CacheResourceObject(string path)
        {
            Object prefab = null;
            try
            {
                prefab = Resources.Load(path);
            }
            catch (System.Exception)
            {
                Debug.LogWarning("Unexisting prefab: " + path);
            }

            // A missing prefab is simply left out of the cache. CreateWithFullPath then loads that
            // path directly.
            if (prefab == null) return;

            var obj = (GameObject)Object.Instantiate(prefab);
            var cont = obj.GetComponent<Control>();

            // need this to let controls to be bundled with gameobject instance
            cont.Layout(null);

            // Each path can be cached only once, since Dictionary.Add throws on a duplicate key.
            instantiatedObjects.Add(path, obj);

            obj.transform.parent = objInstances.transform;
        }

        public T Create<T>(string path, Control parent, bool isEnabled) where T : Control
        {
            // For example, Create("Switcher", p, false) resolves to
            // Prefabs/Interface/SwitcherDisabled, which is one of the cached paths.
            var fullpath = "Prefabs/Interface/" + path + (isEnabled ? string.Empty : "Disabled");

            return CreateWithFullPath<T>(fullpath, parent != null ? parent.transform : null, isEnabled);
        }

        public T CreateWithFullPath<T>(string fullpath, Transform parent, bool isEnabled) where T : Control
        {
            var go = default(GameObject);

            if (instantiatedObjects.ContainsKey(fullpath))
            {
                go = Object.Instantiate(instantiatedObjects[fullpath]);
            }
            else
            {
                // The path must name an existing resource, and the prefab must carry a T
                // component, because the result is used without a null check.
                go = (GameObject)Object.Instantiate(Resources.Load(fullpath));
            }

            if (parent != null)
                go.transform.parent = parent;

            var item = go.GetComponent<T>();

            // MouseControl can only be turned off here. A prefab with it on takes isEnabled, and
            // one with it off stays off.
            if (item.MouseControl) item.MouseControl = isEnabled;

            return item;
        }

    }
}
