/*
 * Contract for panels that open and close, animated or instantly.
 */
using UnityEngine;

public interface IAnimating
{
    Evrerel.Animator Open(bool fromCurrent);
    void OpenImmediately();
    Evrerel.Animator Close(bool fromCurrent);
    void CloseImmediately();
}
