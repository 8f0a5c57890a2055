/*
 * Cached versus fresh data lookup with a freshness check.
 */
using UnityEngine;

namespace Evrerel.MathLib
{
    public interface ICacheData<O, T, R>
    {
        R CachedData(O obj, T param);
        R Data(O obj, T param);
        bool IsNew(O obj, T param);
    }
}
