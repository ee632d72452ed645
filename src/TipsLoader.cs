using UnityEngine;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Reads the loading and patching tip files into lists of lines, once each.
/// </summary>
internal class TipsLoader 
{
    private readonly List<string> m_tipsText = new List<string>();
    private readonly List<string> m_patchTipsText = new List<string>();

    /// <summary>
    /// Initializes a new TipsLoader.
    /// </summary>
    public TipsLoader()
    {
        // Nothing, just a marker
    }

    /// <summary>
    /// Gets the text in the tips file, separated by line.
    /// </summary>
    /// <returns>
    /// A <see cref="List`1"/>
    /// </returns>
    public List<string> TipsText 
    {
        get 
        {
            return m_tipsText;
        }
    }

    /// <summary>
    /// Gets the text in the patching tips file, separated by line.
    /// </summary>
    /// <returns>
    /// A <see cref="List`1"/>
    /// </returns>
    public List<string> PatchTipsText 
    {
        get 
        {
            return m_patchTipsText;
        }
    }

    /// <summary>
    /// Loads the tips text, which are the tips that show below the rotating image.
    /// </summary>
    public void loadTipsText()
    {
        // Loads only while the list is empty, so repeat calls keep the lines already read; an
        // empty file is read again on every call.
        if(TipsText.Count == 0)
        {
            TextAsset loadedTextAsset = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/loading_tips.txt");

            using (StringReader reader = new StringReader(loadedTextAsset.text))
            {
                string line;
                // Every line is kept, blank ones included, in file order.
                do
                {
                    line = reader.ReadLine();
                    if (line != null)
                    {
                        TipsText.Add(line);
                    }
                } while (line != null);
            }
        }
    }

    /// <summary>
    /// Loads the patching tips text, which are the tips that show below the rotating image.
    /// </summary>
    public void loadPatchTipsText()
    {
        // Same one-time rule as the loading tips.
        if (PatchTipsText.Count == 0)
        {
            TextAsset loadedTextAsset = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/patching_tips.txt");

            using (StringReader reader = new StringReader(loadedTextAsset.text))
            {
                string line;
                do
                {
                    line = reader.ReadLine();
                    if (line != null)
                    {
                        PatchTipsText.Add(line);
                    }
                } while (line != null);
            }
        }
    }
}
