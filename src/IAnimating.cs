/*
 * Contract for panels that open and close, animated or instantly.
 */
using UnityEngine;

public interface IAnimating
{
    Animator Open(bool fromCurrent);
    void OpenImmediately();
    Animator Close(bool fromCurrent);
    void CloseImmediately();
}
