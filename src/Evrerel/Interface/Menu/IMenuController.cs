/*
 * Back end for menu items: the enabled state, click sound, actions, and named boolean, string and
 * float values.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface.Menu {

    public interface IMenuController {

        event Action OrientationChanged;

        bool IsItemEnabled(String name);
        void PlayClick();
        void PerformAction(string name, string parameter);
        bool PerformResultAction(String name, String parameter);
        bool GetBoolean(String name);
        void SetBoolean(String name, bool value);
        String GetString(String name);
        void SetString(String name, String value);
        float GetFloat(String name);
        void SetFloat(String name, float value);
    }
}
