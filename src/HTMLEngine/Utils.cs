/*
 * Declares four log levels, Debug to Error, and a bool delegate over Reader.
 */
using UnityEngine;

namespace HTMLEngine
{
    public enum HtLogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }
}

namespace HTMLEngine.Core
{
    delegate bool ReaderDelegate(Reader reader);
}
