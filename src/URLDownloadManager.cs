/*
 * Declares a public delegate type with no parameters returning void.
 */
using UnityEngine;

public delegate void OnEndCallback();
