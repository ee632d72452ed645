/*
 * Describes a body part as a model ID template plus a list of mesh entries, each naming a mesh,
 * two textures, a tint, a slot, range values, a shader specification and an alpha cutoff. Mesh
 * entries are compared with a three-level match and duplicated field by field.
 */
using UnityEngine;
using System.Collections.Generic;

internal class CMeshData {
    internal enum MatchLevel {
        no_match,
        colour_different,
        full_match
    }
    
    private string m_meshname;
    private string m_texture0;
    private string m_texture1;
    private Color m_tint;
    private int m_slot;
    /// <summary>
    /// The setters store the range values as given, and nothing clamps m_range between m_minRange
    /// and m_maxRange.
    /// </summary>
    private int m_maxRange;
    private int m_minRange;
    private int m_range;
    
    internal ShaderSpecification m_ShaderSpecification;
    internal float m_alphaCutoff;
    
    /// <summary>
    /// The range fields, shader specification and alpha cutoff keep their default values here, so
    /// the maximum range is 0 rather than the 100 set by the other constructor.
    /// </summary>
    public CMeshData(){
        m_meshname = string.Empty;
        m_texture0 = string.Empty;
        m_texture1 = string.Empty;
        m_tint = Color.white;
        m_slot = 0;
    }
    
    internal CMeshData(string meshname, string texture0, string texture1, int slot, ShaderSpecification shaderSpecification, Color tint, float alphaCutoff) {
        m_meshname = meshname;
        m_texture0 = texture0;
        m_texture1 = texture1;
        m_tint = tint;
        m_slot = slot;
        m_ShaderSpecification = shaderSpecification;
        m_alphaCutoff = alphaCutoff;
        
        // Every entry built this way starts at range 0 within a span of 0 to 100.
        SetRange(0);
        SetMaxRange(100);
        SetMinRange(0);
    }
    
    internal string GetMeshName() {
        return m_meshname;
    }
    
    internal string GetTexture0() {
        return m_texture0;
    }
    
    internal string GetTexture1() {
        return m_texture1;
    }
    
    internal Color GetTint() {
        return m_tint;
    }
    
    internal int GetSlot() {
        return m_slot;
    }
    
    internal int GetRange() {
        return m_range;
    }
    
    internal void SetRange(int newVal) {
        m_range = newVal;
    }
    
    internal int GetMaxRange() {
        
        return m_maxRange;
    }
    
    internal int GetMinRange() {
        
        return m_minRange;
    }
    
    internal void SetMaxRange(int newVal) {
        m_maxRange = newVal;
    }
    
    internal void SetMinRange(int newVal) {
        m_minRange = newVal;
    }
    
    internal void SetMeshName(string meshname) {
        m_meshname = meshname;
    }   

    internal void SetTexture0(string texture0) {
        m_texture0 = texture0;
    }
    
    internal void SetTexture1(string texture1) {
        m_texture1 = texture1;
    }
    
    internal void SetTint(Color tint) {
        m_tint = tint;
    }
    
    internal void SetSlot(int newVal ) {
        m_slot = newVal;
    }
    
    /// <summary>
    /// Slot, shader specification and alpha cutoff are not compared, so two entries that differ
    /// only in slot give full_match. otherData must not be null.
    /// </summary>
    internal MatchLevel Equals(CMeshData otherData) {
        if (m_meshname != otherData.m_meshname) {return MatchLevel.no_match;}
        if (m_texture0 != otherData.m_texture0) {return MatchLevel.no_match;}
        if (m_texture1 != otherData.m_texture1) {return MatchLevel.no_match;}
        if (m_range != otherData.m_range) {return MatchLevel.no_match;}
        if (m_maxRange != otherData.m_maxRange) {return MatchLevel.no_match;}
        if (m_minRange != otherData.m_minRange) {return MatchLevel.no_match;}
        
        // Tint is checked only after all other fields agree. For example, a red and a white entry
        // with the same mesh, textures and ranges give colour_different.
        if (m_tint != otherData.m_tint) {return MatchLevel.colour_different;}
        
        return MatchLevel.full_match;
    }
    
    internal CMeshData Copy() {
        CMeshData copy = new CMeshData(m_meshname, m_texture0, m_texture1, m_slot, m_ShaderSpecification, m_tint, m_alphaCutoff);
        
        // The constructor resets the ranges to 0, 100 and 0, so the source's values must be copied
        // after it.
        copy.m_minRange = m_minRange;
        copy.m_maxRange = m_maxRange;
        copy.m_range = m_range;
        
        return copy;
    }
}

internal class CBodyPartData {
    
    internal CModelIDTemplate m_modelIDTemplate;
    
    private List<CMeshData> m_meshData = new List<CMeshData>();
    
    internal CBodyPartData(CModelIDTemplate modelIDTemplate) {
        m_modelIDTemplate = modelIDTemplate;
    }
    
    /// <summary>
    /// This returns the part's own list, so changes made by the caller change this body part.
    /// </summary>
    internal List<CMeshData> GetMeshData() {
        return m_meshData;
    }
    
    internal void AddMeshData(CMeshData newData) {
        m_meshData.Add(newData);
    }
}
