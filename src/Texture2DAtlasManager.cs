/*
 * Packs textures loaded from Resources into shared atlas textures and lets UI textures draw from
 * them by name. Texture2DAtlasManager gathers file names through AddTextureNameToLoadList.
 * BuildAtlasList then loads those files and splits them into batches, and a Texture2DAtlas packs
 * each batch into one texture with its own material. GenerateUIAtlas can also wrap each packed
 * texture as a sprite atlas. Lookups compare against each loaded texture's name property, not the
 * path passed in, and use the first atlas in build order that holds a match.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Texture2DAtlas
{
	/// <summary>
    /// Counter used to name each generated atlas object as atlas_#; it is increased for every atlas that is created.
    /// </summary>
    private static int CurrentDynamicAtlasID = 0;
  
    /// <summary>
    /// Name and normalized rectangle of one texture inside the packed texture.
    /// </summary>
    internal class AtlasTexture
    {		
        private string m_filename = string.Empty;
        
        // The uv for here is like a normalized percent.
        private Rect m_texRect = new Rect();

		internal AtlasTexture(string filename, Rect texRect, Texture2DAtlas atlas)
        {
            m_filename = filename;
			m_texRect = texRect;
        }

        internal string Filename {
            get { return m_filename; }
        }
        
		internal Rect TexRect {
			get { return m_texRect; }
		}
    }

    private List<AtlasTexture> m_textures;   //includes the upcs & extra's in the texture atlas
    private Material m_material;
    private Texture2D m_packedTexture;
    private UIAtlas m_classicAtlas;
    
    /// <summary>
    /// PackTextures returns one normalized rectangle per input texture, in input order, which is
    /// what lets texIndex pair a rectangle with its source. Padding is the gap between packed
    /// textures in pixels.
    /// </summary>
    internal Texture2DAtlas(Texture2D[] texturesForAtlas, int padding, string shaderName)
    {
        // A texture must be assigned to a temporary variable before using it, or else you'll
        // get errors about accessing unreadabletexture data.
        Texture2D tempTexture = new Texture2D(8, 8);
        tempTexture.GetPixels();
        Rect[] packedTexCoord = tempTexture.PackTextures(texturesForAtlas,padding);

        // Rectangles are paired with textures only as far as both arrays go.
        int count = Math.Min(packedTexCoord.Length,texturesForAtlas.Length);
        m_textures = new List<AtlasTexture>(count);
        for(int texIndex = 0; texIndex < count; ++texIndex)
        {
            Rect rect = packedTexCoord[texIndex];
            Texture2D tex = texturesForAtlas[texIndex];
            
            string texName = tex.name;
            // AtlasTexture constructor will centrally define this class based on data above.
            AtlasTexture atlasTex = new AtlasTexture(texName, rect, this);
            m_textures.Add(atlasTex);
        }
    
        m_packedTexture = tempTexture;
	    // One material is shared by every UITexture and sprite drawn from this atlas.
	    m_material = new Material(Shader.Find(shaderName));
        m_material.SetTexture("_MainTex",m_packedTexture);
    }

    internal UIAtlas ClassicAtlas
    {
        get { return m_classicAtlas; }
    }

    // Checks our texture list for the texture
    internal AtlasTexture GetTextureForName(string textureName)
    {
        // This should be fairly ok without references
        for(int i = 0; i < m_textures.Count; i++)
        {   
            AtlasTexture checkTexture = m_textures[i];
            if(checkTexture.Filename == textureName)
            {
                return checkTexture;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// On success the UITexture draws the shared material cropped to the sub-rectangle through
    /// uvRect; otherwise it is left unchanged and false is returned.
    /// </summary>
    internal bool LoadTexture(UITexture baseTex, string textureName)
    {
        bool loaded = false;
        AtlasTexture atlasTex = GetTextureForName(textureName);
        if(atlasTex != null)
        {   
            baseTex.material = m_material;
            baseTex.uvRect = atlasTex.TexRect;
            
            loaded = true;
        }
        
        return loaded;
    }

    /// <summary>
    /// Builds a sprite atlas over the same material, converting each normalized rectangle to pixel
    /// coordinates. Each call creates another GameObject and replaces ClassicAtlas.
    /// </summary>
    internal void AttemptToCreateUIAtlas(GameObject parent)
    {
        float fullTexWidth = m_packedTexture.width;
        float fullTexHeight = m_packedTexture.height;
        
        List<UISpriteData> spriteList = new List<UISpriteData>(m_textures.Count);
        
        for(int i = 0; i < m_textures.Count; i++)
        {   
            AtlasTexture atlasTex = m_textures[i];
            
            UISpriteData sprite = new UISpriteData();
            
            sprite.name = atlasTex.Filename;
            sprite.paddingBottom = 0;
            sprite.paddingLeft = 0;
            sprite.paddingRight = 0;
            sprite.paddingTop = 0;
            sprite.width = (int)(atlasTex.TexRect.width * fullTexWidth);
            sprite.height = (int)(atlasTex.TexRect.height * fullTexHeight);
            sprite.x = (int)(atlasTex.TexRect.x * fullTexWidth);
            // Packed rectangles measure y up from the bottom, while sprite y runs down from the
            // top. In a 512-pixel-high texture, a rectangle at y 0.25 with height 0.125 is 64
            // pixels tall and gets y = 512 - 128 - 64 = 320.
            sprite.y = (int)(fullTexHeight - (atlasTex.TexRect.y * fullTexHeight) - sprite.height);
			
            spriteList.Add(sprite);
        }
        
        // The counter is static, so atlas names stay distinct across every instance.
        GameObject uiAtlas = new GameObject("atlas_" + CurrentDynamicAtlasID);
        CurrentDynamicAtlasID++;
        uiAtlas.AddComponent<UIAtlas>();
        UIAtlas atlas = uiAtlas.GetComponent<UIAtlas>();
        
        atlas.spriteMaterial = m_material;
        atlas.spriteList = spriteList;
        
        m_classicAtlas = atlas;
        
        // Without a parent the atlas object stays unparented.
        if(parent != null)
        {
            uiAtlas.transform.parent = parent.transform;
            uiAtlas.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
        }   
    }
}

public class Texture2DAtlasManager
{          
    private List<Texture2DAtlas> m_atlasList = new List<Texture2DAtlas>();
    
    // Any file in Contains list objects that are already built,
    // we should add content beyond the initial content list later on.
    private List<string> m_unbuiltContentsList = new List<string>();
    /// <summary>
    /// Names already packed; with the unbuilt list this keeps any name from being queued twice.
    /// </summary>
    private List<string> m_builtContentsList = new List<string>();
    
    // When bool m_limitSize is false, the atlas manager will generate atlases that can theoretically be one massive texture,
    // but should those become too massive to allocate, the caller will need to request that an additional atlas be built.
    private bool m_limitSize = true;
    #pragma warning disable 414 // Assigned value 512 to find sqrImage numTexs per atlas
    /// <summary>
    /// Side length in pixels that BuildAtlasList uses to estimate how many textures fit in one
    /// batch.
    /// </summary>
    private int maxAtlasSize = 512;
    
    public Texture2DAtlasManager()
    {   
        // Nothing to see here
    }
    
    /// <summary>
    /// Clears all three lists when the garbage collector finalizes the manager.
    /// </summary>
    ~Texture2DAtlasManager()
    {
		CUtilities.logDebug("Texture Atlas Destructor has been called");
			
        for(int i = 0; i < m_atlasList.Count; ++i)
        {   
            m_atlasList[i] = null;
        }
        m_atlasList.Clear();
        
        for(int i = 0; i < m_builtContentsList.Count; ++i)
        {   
            m_builtContentsList[i] = null;
        }
        m_builtContentsList.Clear();
		
        for(int i = 0; i < m_unbuiltContentsList.Count; ++i)
        {   
            m_unbuiltContentsList[i] = null;
        }
        m_unbuiltContentsList.Clear();
    }
    
    /// <summary>
    /// Read only by BuildAtlasList, so it has to be set before building.
    /// </summary>
    internal bool LimitSize {
        get { return m_limitSize; }
        set { m_limitSize = value; }
    }
    
    internal void AddTextureNameToLoadList(string filename)
    {
        if(!m_unbuiltContentsList.Contains(filename) && !m_builtContentsList.Contains(filename))
        {
            m_unbuiltContentsList.Add(filename);
        }
    }
    
    /// <summary>
    /// Loads every queued name and packs the loaded textures into one or more new atlases, which
    /// are appended to m_atlasList.
    /// </summary>
    internal void BuildAtlasList(string shaderName)
    {
        int padding = 2;
        List<Texture2D> listToPass = new List<Texture2D>();
        int maxImageDim = 0;
        Texture2D texLoaded; 
        
        for(int i = 0; i < m_unbuiltContentsList.Count; i++)
        {
            string filename = m_unbuiltContentsList[i];
            texLoaded = (Texture2D)Resources.Load(filename, typeof(Texture2D));
            
            // Names that fail to load are skipped here but still move to the built list below.
            if(texLoaded != null)
            {
                int imageWidth = texLoaded.width;
                int imageHeight = texLoaded.height;
                int imageSize = Math.Max(imageWidth,imageHeight);
                int newMax = Math.Max(imageSize,maxImageDim);
                
                // Capacity is floor(512 / largest side) squared, counting the new texture. With
                // 128-pixel textures that is 4 × 4 = 16 per batch, but a 200-pixel texture drops
                // it to 2 × 2 = 4, so a batch already holding 4 or more is packed and the new
                // texture starts the next one.
                int sqrImage = (int)Math.Floor(maxAtlasSize/(float)newMax);
                int numTexs = sqrImage * sqrImage;
                
                // With LimitSize false, every texture joins a single batch.
                if(listToPass.Count < numTexs || !m_limitSize)
                {
                    listToPass.Add(texLoaded);
                    maxImageDim = newMax;
                }
                else
                {
                    Texture2D[] texArray = listToPass.ToArray();
                    CUtilities.logDebug("building atlas with "+ listToPass.Count +" and texArray Len " + texArray.Length);
                       
                    Texture2DAtlas texAtlasLoaded = new Texture2DAtlas(texArray, padding,shaderName);
                    m_atlasList.Add(texAtlasLoaded);
                    
                    listToPass.Clear();
                    // The texture that did not fit opens the next batch, and its side becomes
                    // the batch's largest side so far.
                    listToPass.Add(texLoaded);
                    maxImageDim = imageSize;
                }
            }
        }
        
        // Packs the final partial batch.
        if(listToPass.Count > 0)
        {
            Texture2D[] texArray = listToPass.ToArray();
            CUtilities.logDebug("building atlas with "+ listToPass.Count +" and texArray Len " + texArray.Length);
               
            Texture2DAtlas texAtlasLoaded = new Texture2DAtlas(texArray, padding,shaderName);
            m_atlasList.Add(texAtlasLoaded);
            
            listToPass.Clear();
        }
        
        // All names move to the built list, so a later call packs only names added since then,
        // into atlases of their own.
        m_builtContentsList.AddRange(m_unbuiltContentsList);
        m_unbuiltContentsList.Clear();
    }
    
    /// <summary>
    /// Gives every atlas another UIAtlas object on each call.
    /// </summary>
    internal void GenerateUIAtlas(GameObject parent)
    {
        for(int i = 0; i < m_atlasList.Count; ++i)
        {
            Texture2DAtlas atlas = m_atlasList[i];
            atlas.AttemptToCreateUIAtlas(parent);
        }
    }

    /// <summary>
    /// Returns the first atlas in build order that holds the name, or null; the loop stops as soon
    /// as one is found.
    /// </summary>
    internal Texture2DAtlas GetAtlasContainingFile(string filename)
    {
        Texture2DAtlas returnAtlas = null;
        for(int i = 0; i < m_atlasList.Count && returnAtlas == null; i++)
        {   
            Texture2DAtlas atlas = m_atlasList[i];
            if(atlas != null && atlas.GetTextureForName(filename) != null)
            {
                returnAtlas = atlas;
            }
        }
        
        return returnAtlas;
    }
    
    /// <summary>
    /// Tries the atlases in build order and stops at the first success; false means no atlas holds
    /// the name.
    /// </summary>
    internal bool LoadTexture(UITexture baseTex, string textureName)
    {
        bool loaded = false;
        for(int i = 0; i < m_atlasList.Count && !loaded; ++i)
        {
            Texture2DAtlas singleAtlas = m_atlasList[i];
            loaded = singleAtlas.LoadTexture(baseTex,textureName);
        }
        
        return loaded;
    }
}
