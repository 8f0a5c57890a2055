/*
 * Exposes a menu definition as a parsed key-value dictionary.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.Interface.Menu {
    public interface IMenuDescription {
        Dictionary<String, object> DJson { get; }
    }
}
