using System;

class CPatcherFile
{
    /// <summary>
    /// Declares one private constructor over a file's name, version, sizes, hash and reset flag.
    /// </summary>
    CPatcherFile(String filename, int patchVersion, int compressedSize, int uncompressedSize, string hashStr, bool requiresReset)
    { }
}
