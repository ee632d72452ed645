/*
 * Culls and fades scene renderers by camera distance and files them into a quadtree over the
 * ground plane. RenderChild wraps one renderer and caches its bounds as a 2D box and circle on X
 * and Z. As the camera moves, it toggles the renderer or blends its alpha, and enable and disable
 * keep m_isEnabled in step with the renderer. CRendererQuadTreeNode places each RenderChild in the
 * deepest square node whose centre lines it does not straddle, creates child nodes on demand and
 * records that node in m_containerNode. testList hides any enabled renderer whose m_inList flag is
 * false, so the flag must be set before it runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class RenderChild
{
    private GameObject      m_gameObject;
    /// <summary>
    /// Node whose pObjList holds this object, set by insertObject when the object comes to rest.
    /// </summary>
    internal CRendererQuadTreeNode  m_containerNode;
    internal CCircle                m_boundingCircle;
    internal Vector2                m_minpos, m_maxpos, m_centrePoint;
    private float           m_size, m_prevDistance,m_fadeRange;
    private Vector3         m_boundsCentre;
    private bool            m_isEnabled;
    internal bool           m_inList;
    /// <summary>
    /// Last alpha applied: 1 means the shared opaque materials are in use, and below 1 means the
    /// instanced copies carry a fade.
    /// </summary>
    private float           m_prevAlpha;
    private int             m_renderQueue;
    private Renderer        m_renderer;
    internal bool           m_isDetail;
    private ShaderSpecification[] m_shaders;
    /// <summary>
    /// Each material's original _Cutoff, kept as the base value that the fade alpha scales.
    /// </summary>
    private float[]         m_alphaCutoffs;
    private Material[]      m_sharedMaterials, m_instancedMaterials;

    public RenderChild(ShaderManager shaderManager, GameObject gameObj, bool isDetail, float fadeRange)
    {
        m_gameObject = gameObj;
        m_fadeRange = fadeRange;
        m_prevDistance = 0;
        m_isEnabled = true;
        m_prevAlpha = 1f;
        m_renderer = gameObj.renderer;
        m_isDetail = isDetail;
        if (m_renderer != null)
        {
            // Bounds, materials and shaders are read only when a renderer exists; testList, enable
            // and disable use m_renderer without a null check, so they expect an object built with
            // a renderer.
            m_renderQueue = m_renderer.sharedMaterial.renderQueue;
            m_boundsCentre = m_renderer.bounds.center;
            m_size = C3DMath.Magnitude2D(m_renderer.bounds.extents);
            // Bounds are flattened onto X and Z, so the quadtree, box and circle work on the
            // ground plane and height is ignored.
            m_centrePoint = new Vector2(m_boundsCentre.x, m_boundsCentre.z);
            Vector2 tr = new Vector2(m_renderer.bounds.extents.x, m_renderer.bounds.extents.z);
            m_minpos = m_centrePoint - tr;
            m_maxpos = m_centrePoint + tr;

            m_boundingCircle = new CCircle(m_centrePoint, m_size);
            m_shaders = new ShaderSpecification[m_renderer.sharedMaterials.Length];
            m_sharedMaterials = m_renderer.sharedMaterials;
            // Reading materials makes Unity create per-renderer copies and assign them; writing
            // sharedMaterials back keeps the renderer on the shared set until a fade needs the
            // copies.
            m_instancedMaterials = m_renderer.materials;
            m_renderer.sharedMaterials = m_sharedMaterials;
            m_alphaCutoffs = new float[m_renderer.sharedMaterials.Length];
            for (int i = 0; i < m_renderer.sharedMaterials.Length; i++)
            {
                m_shaders[i] = shaderManager.findShader(m_sharedMaterials[i].shader);
                if (m_shaders[i] != null)
                {
                    if (m_shaders[i].m_hasAlphaCutoff)
                    {
                        // Read here, before any fade changes it, as the base that testDistance
                        // scales.
                        m_alphaCutoffs[i] = m_sharedMaterials[i].GetFloat("_Cutoff");
                    }
                    if (CController.m_SelectedDeviceSpecification.m_use_deferred == true)
                    {
                        // On deferred devices the shared material's shader is swapped, which
                        // reaches every renderer using that material.
                        m_sharedMaterials[i].shader = m_shaders[i].m_deferredShader;
                    }
                }
            }
        }
    }

    public void testList()
    {
        if (!m_inList && m_isEnabled)
        {
            m_isEnabled = false;
            m_renderer.enabled = false;
        }
    }

    public void testDistance(Vector3 cameraPos)
    {
        if (m_renderer != null)
        {
            float fadeStart = CGame.m_buildingsFadeStart;
            if (m_isDetail == true) fadeStart = CGame.m_detailFadeStart;


            // Distance is taken from the bounds centre, and everything below is skipped when it
            // has not changed since the last call.
            float newDist = C3DMath.Magnitude2D(m_boundsCentre - cameraPos);
            if (newDist != m_prevDistance)
            {
                m_prevDistance = newDist;
                // d1 is the gap from the camera to the edge of the bounding radius, clamped at 0
                // when the camera is inside it.
                float d1 = newDist - m_size;
                if (d1 < 0) d1 = 0;
                // Near band: the renderer is fully opaque and goes back to the shared materials if
                // a fade had been applied.
                if (d1 < fadeStart)
                {
                    
                    if (!m_isEnabled) enable();
                    if (m_prevAlpha < 1.0f)
                    {
                        m_prevAlpha = 1.0f;
                        m_renderer.sharedMaterials = m_sharedMaterials;
                    }
                }
                else if (d1 < fadeStart + m_fadeRange)
                {
                    m_renderer.sharedMaterials = m_instancedMaterials;
                    if (!m_isEnabled) enable();
                    // Alpha falls linearly across the fade band; with fadeStart 100, m_fadeRange
                    // 20, m_size 5 and newDist 115, d1 is 110 and alpha is 1 - 10/20 = 0.5.
                    float newAlpha = 1.0f - (newDist - m_size - fadeStart) / m_fadeRange;
                    if (newAlpha != m_prevAlpha)
                    {
                        for (int i = 0; i < m_instancedMaterials.Length; i++)
                        {
                            m_instancedMaterials[i].color = new Color(1f, 1f, 1f, newAlpha);
                            if (m_shaders[i] != null)
                            {
                                // Transparent shaders are set only on the first step away from
                                // full opacity, and later steps change only the colour and cutoff.
                                if (m_prevAlpha == 1.0f)
                                {
                                    if (CController.m_SelectedDeviceSpecification.m_use_deferred == true)
                                    {
                                        m_instancedMaterials[i].shader = m_shaders[i].m_deferredShaderTransparent;
                                    }
                                    else
                                    {
                                        m_instancedMaterials[i].shader = m_shaders[i].m_shaderTransparent;
                                    }
                                }
                                if (m_shaders[i].m_hasAlphaCutoff)
                                {
                                    // The cutoff shrinks with alpha, so a base of 0.6 at alpha 0.5
                                    // becomes 0.3.
                                    float alphaCut = m_alphaCutoffs[i] * newAlpha;
                                    m_instancedMaterials[i].SetFloat("_Cutoff", alphaCut);
                                }
                            }
                        }
                        m_prevAlpha = newAlpha;
                    }
                }
                else
                {
                    // Past the fade band the renderer is hidden, but m_prevAlpha keeps its last
                    // value, so re-entering the band skips the shader swap.
                    disable();
                }
            }
        }
    }
    public void testDistanceLandscape(Vector3 cameraPos, float minRange, float maxRange)
    {
        if (m_renderer != null)
        {
            float newDist = C3DMath.Magnitude2D(m_boundsCentre - cameraPos);
            if (newDist != m_prevDistance)
            {
                m_prevDistance = newDist;
                float d1 = newDist - m_size;
                if (d1 < 0) d1 = 0;
                // Landscape shows only between minRange and maxRange; at exactly maxRange neither
                // branch runs and the current state stays.
                if (d1 < minRange || d1 > maxRange)
                {
                    disable();
                }
                else if (d1 < maxRange) // no alpha fade as landscape is never transparent
                {
                    if (!m_isEnabled)
                    {
                        m_renderer.enabled = true;
                        m_isEnabled = true;
                    }
                    if (m_prevAlpha < 1.0f)
                    {
                        m_prevAlpha = 1.0f;
                        m_renderer.sharedMaterials = m_sharedMaterials;
                    }
                }
            }
        }
    }

    internal void reset()
    {
        // Zeroing the cached distance makes the next distance test recompute instead of treating
        // the position as unchanged.
        m_prevDistance = 0.0f;
        disable();
    }

    internal void disable()
    {
        if (m_isEnabled)
        {
            m_renderer.enabled = false;
            m_isEnabled = false;
        }
    }

    internal void enable()
    {
        if (!m_isEnabled)
        {
            m_renderer.enabled = true;
            m_isEnabled = true;
        }
    }
}

class CRendererQuadTreeNode
{
    private Vector2             m_centre;
    private float               m_halfWidth;
    /// <summary>
    /// Children are indexed by quadrant bits: bit 0 for positive x and bit 1 for positive y, and
    /// slots stay null until an object needs them.
    /// </summary>
    internal CRendererQuadTreeNode[]    pChild = new CRendererQuadTreeNode[4];
    internal List<RenderChild>    pObjList = new List<RenderChild>();
    internal CCircle            m_boundingCircle;

    internal CRendererQuadTreeNode(Vector2 centre, float halfWidth)
    {
        m_centre = centre;
        m_halfWidth = halfWidth;
        // A radius of sqrt(2) * halfWidth reaches the node's corners, so the circle encloses the
        // whole square; halfWidth 4 gives about 5.66.
        m_boundingCircle = new CCircle(centre, (float)(Math.Sqrt(2) * halfWidth));
    }

    internal void insertObject(RenderChild pObject)
    {
        // Example: in a node at (0,0) with halfWidth 8, an object centred at (3,-5) with radius 1
        // crosses neither centre line, so x3 > 0 sets bit 0 and y3 < 0 leaves bit 1 clear, giving
        // index 1 and a child at (4,-4) with halfWidth 4.
        int nChildIndex = 0;	// NW
        bool bCentreContained = false;
        float x1 = pObject.m_boundingCircle.m_centre.x;
        float x2 = m_centre.x;
        float x3 = x1 - x2;
        float x4 = pObject.m_centrePoint.x - m_centre.x;
        // The object stays in this node when both its circle and its box cross the vertical centre
        // line, and the y test is then skipped.
        if (Math.Abs(x3) < pObject.m_boundingCircle.m_radius &&
            Math.Abs(x4) < pObject.m_centrePoint.x - pObject.m_minpos.x)
        {
            bCentreContained = true;
        }
        else
        {
            if (x3 > 0)
            {
                nChildIndex |= 1;
            }

            float y3 = pObject.m_boundingCircle.m_centre.y - m_centre.y;
            float y4 = pObject.m_centrePoint.y - m_centre.y;
            if (Math.Abs(y3) < pObject.m_boundingCircle.m_radius &&
                Math.Abs(y4) < pObject.m_centrePoint.y - pObject.m_minpos.y)
            {
                bCentreContained = true;
            }
            else if (y3 > 0)
            {
                nChildIndex |= 2;
            }
        }

        // Subdivision stops once halfWidth is 1 or less, so such nodes keep every object that
        // reaches them.
        int MIN_QUAD = 1;
        if (!bCentreContained && m_halfWidth > MIN_QUAD)
        {
            if (pChild[nChildIndex] == null)
            {

                float newCentreX, newCentreY;
                float HW = m_halfWidth / 2;

                if ((nChildIndex & 1) == 0)	// W
                {
                    newCentreX = -HW;
                }
                else	// E
                {
                    newCentreX = HW;
                }

                if ((nChildIndex & 2) == 0)	// N
                {
                    newCentreY = -HW;
                }
                else	// S
                {
                    newCentreY = HW;
                }

                Vector2 newCentre = m_centre + new Vector2(newCentreX, newCentreY);

                pChild[nChildIndex] = new CRendererQuadTreeNode(newCentre, HW);
            }
            pChild[nChildIndex].insertObject(pObject);
        }
        else
        {
            pObject.m_containerNode = this;
            pObjList.Add(pObject);
        }
    }

    internal void removeObject(RenderChild obj)
    {
        // This only detaches the object from this node's list and leaves its m_containerNode as it
        // was.
        pObjList.Remove(obj);
    }
}
