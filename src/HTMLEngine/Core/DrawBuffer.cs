/*
 * Enums for drawing text: effect kind, style and decoration bit flags, and horizontal and vertical
 * alignment.
 */
using UnityEngine;


namespace HTMLEngine.Core
{
    public enum DrawTextEffect
    {
        None,
        Shadow,
        Outline
    }

    /// <summary>
    /// Powers of two combine: Bold|Underline is 5, and Normal, 0, sets none.
    /// </summary>
    [System.Flags]
    enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strike = 8
    }

    [System.Flags]
    enum DrawTextDeco
    {
        None = 0,
        Underline = 1,
        Strike = 2
    }

    enum TextAlign
    {
        Left,
        Right,
        Center,
        Justify
    }

    enum VertAlign
    {
        Top,
        Middle,
        Bottom
    }
}
