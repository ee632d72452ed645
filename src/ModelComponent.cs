/*
 * Manages the piece of a skinned character model for one equipment slot while its mesh and
 * textures load in the background. MeshTemplate wraps a background load of a skinned prefab,
 * exposes its first SkinnedMeshRenderer and keeps, per rig, a table from renderer bone index to
 * the rig's bone-name index. ModelComponent asks CResourceManager for the mesh and up to four
 * textures at construction, then depends on repeated checkComplete calls to bind each finished
 * texture into its own Material, have the owning CMD5_Model copy the renderer, and finally set
 * m_finishedDownload. destroy releases every resource reference and Unity object, after which the
 * check methods stop doing work.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


//------------------------------------------------------------------
//------------------------------------------------------------------
class RigBoneLookups
{
	public string m_rigname;
	public string[] m_boneNames;
	public int[] m_boneLookups;
	public bool m_calculated;
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public RigBoneLookups(CCharacterRig rig)
	{
		m_rigname=rig.m_ResourceFilename;
		m_boneNames=rig.m_rigBoneNames;
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public void calculateBones(SkinnedMeshRenderer renderer)
	{
		if(m_calculated==false)
		{
			// Filled once on the first call; later calls return at once even with a different
			// renderer.
			m_boneLookups=new int[renderer.bones.Length];

			for(int count=0;count<renderer.bones.Length;count++)
			{
				for(int count2=0;count2<m_boneNames.Length;count2++)
				{
					// The first rig bone with an equal name wins; a renderer bone with no match
					// keeps the array default 0, so it maps to rig bone 0.
					if(renderer.bones[count].name==m_boneNames[count2])
					{
						m_boneLookups[count]=count2;
						break;
					}
				}
			}
			m_calculated=true;
		}
	}
};
//------------------------------------------------------------------
//------------------------------------------------------------------
class MeshTemplate:CBaseResource
{
	public GameObject m_master;
	public SkinnedMeshRenderer m_renderer;
	public bool m_failed;
	public List<RigBoneLookups> m_rigBoneLookups=new List<RigBoneLookups>();
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	internal MeshTemplate(CBGLoadingTask loadingTask)
	{
		// checkComplete runs at once so an asset whose load already finished is picked up without
		// waiting for a poll.
		m_loadingTask=loadingTask;
		m_ResourceType=RESOURCE_TYPE.MESH_RESOURCE;
		setFilename(loadingTask.m_filename);
		checkComplete();
	}
	//------------------------------------------------------------------
	//helper to add a rig and bone names in if one isn't in already
	//------------------------------------------------------------------
	internal void addRig(CCharacterRig charRig)
	{
		// Rigs are keyed by resource filename, so adding the same rig twice keeps a single entry.
		for(int count=0;count<m_rigBoneLookups.Count;count++)
		{
			if(charRig.m_ResourceFilename==m_rigBoneLookups[count].m_rigname)
				return;
		}
		m_rigBoneLookups.Add(new RigBoneLookups(charRig));
	}
	//------------------------------------------------------------------
	//check if the mesh comparression has finished and the mesh is available
	//------------------------------------------------------------------
	internal bool checkComplete()
	{
		// True means the load is settled, not that it succeeded; callers must also test m_master
		// and m_failed.
		if(m_master!=null || m_loadingTask==null)
			return true;
		
		if(m_failed)
		{		
			return true;
		}

		// Relies on enum order: every stage after LoadingAsset counts as finished, and any
		// finished stage other than CompleteSuccess marks the mesh failed.
		if(m_loadingTask!=null && m_loadingTask.m_LoadingStage>CBGLoadingTask.LoadingStage.LoadingAsset)
		{
			if(m_loadingTask.m_LoadingStage==CBGLoadingTask.LoadingStage.CompleteSuccess)
			{
				m_master=(GameObject)m_loadingTask.getAsset();
				if(m_master!=null && m_renderer==null)
				{
					// Includes inactive children; the first renderer found becomes the mesh's
					// renderer, and a prefab with none is treated as a failed load.
					SkinnedMeshRenderer[] renderers=(SkinnedMeshRenderer[])m_master.GetComponentsInChildren<SkinnedMeshRenderer>(true);
					if(renderers.Length>0)
					{
						m_renderer=renderers[0];
					}
					else
					{
						CUtilities.logDebug("** Error:"+m_loadingTask.m_filename+" doesn't appear to be skinned");
						m_failed=true;
					}
				}
			}
			else
			{
				m_failed=true;
			}
			return true;
		}
		return false;
	}
	//------------------------------------------------------------------
	//find the bone lookups for a given rig
	//------------------------------------------------------------------
	internal RigBoneLookups getBoneLookups(string rigname)
	{
		for(int count=0;count<m_rigBoneLookups.Count;count++)
		{
			if(rigname==m_rigBoneLookups[count].m_rigname)
			{
				// Bone tables are built lazily here from m_renderer, so this should be called only
				// after the load has completed; an unknown rig name returns null.
				m_rigBoneLookups[count].calculateBones(m_renderer);
				return m_rigBoneLookups[count];
			}
		}
		return null;
	}

}

//------------------------------------------------------------------
//------------------------------------------------------------------
public class ModelComponent
{

	public	CInventory.EQUIP_SLOT	m_slotType;
	internal MeshTemplate m_meshTemplate;
	internal Material m_material;
	private string m_filename=null;
	private bool m_noLongerRequired=false;
	internal bool m_canDestroy=false;
	private CMD5_Model m_model;

	private bool m_primaryExpected=false;
	private bool m_primaryMaskExpected=false;
	private bool m_decalExpected=false;
	private bool m_decalMaskExpected=false;
    private bool m_meshDone = false;
    private bool m_primaryDone = false;
	private bool m_primaryMaskDone=false;
	private bool m_decalDone=false;
	private bool m_decalMaskDone=false;
    public bool m_finishedDownload = false;
	private CResourceManager m_resourceManager;
    private Color m_primaryColour;

	private bool m_transparent=false;
	private Color m_tintColour=Color.white;
	private GameObject m_gameObject=null;
	internal SkinnedMeshRenderer m_renderer=null;
	private CBGLoadingTask.Priority m_priority;
	private bool m_hasShadows=true;
	internal CMeshData m_MeshData=null;
	/// <summary>
	/// Slots are 0 primary, 1 detail, 2 primary mask, 3 detail mask; each Expected flag marks a
	/// filled slot and each Done flag marks a texture bound to the material.
	/// </summary>
	private CTextureResource[] m_TextureResources=new CTextureResource[4];
	private bool m_hidden=false;
	private bool m_alwaysHidden=false;
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	internal ModelComponent(CMD5_Model model,CResourceManager resourceManager, CMeshData meshData,CCharacterRig characterRig, CBGLoadingTask.Priority prioirty)
	{
		double startTime=0.0;
		m_MeshData=meshData;
		m_resourceManager=resourceManager;

		m_priority=prioirty;
		m_model=model;
		m_canDestroy=false;
		m_slotType=(CInventory.EQUIP_SLOT)meshData.GetSlot();
		// Texture requests go out before the mesh request; an exception is logged and leaves
		// m_meshTemplate null.
		try
		{
			setSkinMaterial();
			m_filename=meshData.GetMeshName();
			startTime=Lidgren.Network.NetTime.Now;
				
			// Passing the rig lets the resource manager register the rig's bone names on the
			// shared mesh template.
			m_meshTemplate=resourceManager.addMeshTemplate(m_filename,characterRig,prioirty);
		}
		catch(Exception exc)
		{
			Debug.LogError("Exception in load "+m_filename+exc.Message.ToString());
		}
		
	}
	//------------------------------------------------------------------
	//access to the mdel that created this component
	//------------------------------------------------------------------
	internal CMD5_Model getModel()
	{
		return m_model;
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public bool Hidden
	{
		set
		{
			if(m_gameObject!=null)
				m_gameObject.SetActive(!(value || m_alwaysHidden));
			m_hidden=value;
		}
		get{return m_hidden;}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public bool isVisible
	{
		get
		{
			if(m_renderer!=null)
			{
				if(m_renderer.isVisible)
					return true;
			}
			return false;
		}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public bool HasShadows
	{
		set
		{
			if(m_renderer!=null)
			{
				// Received shadows are always off; only shadow casting follows the value, which
				// checkModel also applies to a renderer created later.
				m_renderer.receiveShadows=false;
				m_renderer.castShadows=value;
			}
			m_hasShadows=value;
		}
		get{
			return m_hasShadows;
		}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public bool AlwaysHidden
	{
		set
		{
			if(m_gameObject!=null)
				m_gameObject.SetActive(!(value || m_hidden));
			m_alwaysHidden=value;
		}
		get{return m_alwaysHidden;}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public string Filename
	{
		set{m_filename=value;}
		get{return m_filename;}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	internal void setSkinMaterial()
	{
		try
		{
			// The device setting picks the deferred or forward shader; the Transparent setter uses
			// the same setting when swapping shaders.
			if(CController.m_SelectedDeviceSpecification.m_use_deferred==true)
				m_material=new Material(m_MeshData.m_ShaderSpecification.m_deferredShader);
			else
				m_material=new Material(m_MeshData.m_ShaderSpecification.m_shader);

			m_primaryColour= m_MeshData.GetTint();

			if(m_MeshData.m_ShaderSpecification.m_hasColour)
			{
				m_material.SetColor("_Color",m_MeshData.GetTint());
			}

			if(m_MeshData.m_ShaderSpecification.m_hasAlphaCutoff)
			{
	
				m_material.SetFloat("_Cutoff",m_MeshData.m_alphaCutoff);
			}
			if(m_MeshData.m_ShaderSpecification.m_hasPrimary)
			{
				string texture0=m_MeshData.GetTexture0();
				if(m_MeshData.m_ShaderSpecification.m_hasMaskPrimary)
				{
					// One source name yields both a mask name and an RGB name; the mask goes to
					// slot 2 and the RGB texture to slot 0.
					string maskTexture=CUtilities.getMaskName(texture0);
					texture0=CUtilities.getRGBName(texture0);
					m_TextureResources[2]=m_resourceManager.AddTexture(maskTexture,m_priority);
					m_primaryMaskExpected=true;
				}
				m_TextureResources[0]=m_resourceManager.AddTexture(texture0,m_priority);
				m_primaryExpected=true;
			}
			if(m_MeshData.m_ShaderSpecification.m_hasDetail)
			{
				// A shader with a detail channel but no detail texture name only logs, leaving the
				// detail flags unset so completion does not wait for it.
				if(m_MeshData.GetTexture1() != string.Empty)
				{
					string texture1=m_MeshData.GetTexture1();
					if(m_MeshData.m_ShaderSpecification.m_hasMaskDetail)
					{
						string maskTexture=CUtilities.getMaskName(texture1);
						texture1=CUtilities.getRGBName(texture1);
						m_TextureResources[3]=m_resourceManager.AddTexture(maskTexture,m_priority);
						m_decalMaskExpected=true;
					}
					m_TextureResources[1]=m_resourceManager.AddTexture(texture1,m_priority);
					m_decalExpected=true;
				}
				else
				{
					CUtilities.logDebug("Missing expected detail texture for mesh "+m_MeshData.GetMeshName());
					
				}
			}
			
		}
		catch(Exception exc)
		{
			CUtilities.logDebug("Exception in load texture "+m_MeshData.GetTexture0()+" or "+m_MeshData.GetTexture1()+" error:"+exc.Message+" "+exc.StackTrace);
		}
	}






	
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	internal void checkPrimaryTexture()
	{
		if(m_noLongerRequired==false)
		{	
			// Called by checkComplete only when slot 0 was filled; each of the four check methods
			// binds its slot to one shader property once the texture resource reports completion.
			if(m_TextureResources[0].checkComplete())
			{
				m_material.SetTexture("_MainTex",m_TextureResources[0].m_Texture);
				m_primaryDone=true;
			}
		}

	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	internal void checkPrimaryMaskTexture()
	{
		if(m_noLongerRequired==false)
		{	
			if(m_TextureResources[2].checkComplete())
			{
				m_material.SetTexture("_Mask",m_TextureResources[2].m_Texture);
				m_primaryMaskDone=true;
			}
		}
		
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public void checkDecalTexture()
	{
		if(m_noLongerRequired==false)
		{	
			if(m_TextureResources[1].checkComplete())
			{
				m_material.SetTexture("_Detail",m_TextureResources[1].m_Texture);
				m_decalDone=true;
			}
		}

	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public void checkDecalMaskTexture()
	{
		if(m_noLongerRequired==false)
		{	
			if(m_TextureResources[3].checkComplete())
			{
				m_material.SetTexture("_DetailMask",m_TextureResources[3].m_Texture);
				m_decalMaskDone=true;
			}
		}
		
	}

	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public void checkModel()
	{
		 // While the mesh template is null this warns on every poll and m_meshDone is not set, so
		 // m_finishedDownload stays false.
		 if(m_meshTemplate==null)
		 {
		 	Debug.LogWarning("mesh null "+m_filename);
		 }
		if(m_noLongerRequired == false  && m_meshTemplate!=null)
		{
            if (m_meshTemplate.checkComplete())
            {
				if(m_meshTemplate!=null && m_meshTemplate.m_master!=null && m_meshTemplate.m_failed==false)
				{
					// The owning model builds this component's renderer object; it starts hidden,
					// and the Hidden setter tolerates a null object.
					m_gameObject=m_model.CopySMRenderer(this);
					if(m_gameObject!=null)
					{
						m_renderer=m_gameObject.GetComponent<SkinnedMeshRenderer>();
						m_renderer.castShadows=HasShadows;
						m_renderer.receiveShadows=false;
					}
					Hidden=true;
				}

				// Set even when the mesh failed, so a failed mesh does not hold back completion of
				// the textures.
				m_meshDone = true;
			}
		}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public void destroy()
	{
		// Set first so any later poll skips binding into the material destroyed below.
		m_noLongerRequired = true;
		if(m_gameObject != null)
		{
			UnityEngine.Object.Destroy(m_gameObject);
            m_renderer = null;
			m_gameObject = null;
		}
		for(int count=0;count<4;count++)
		{
			if (m_TextureResources[count] != null)
			{
				// Each texture and the mesh template is released once and its slot cleared, so a
				// second destroy call releases nothing more.
				m_resourceManager.RemoveReference(m_TextureResources[count]);
				m_TextureResources[count] = null;
			}
		}
		if ( m_meshTemplate != null )
		{
			m_resourceManager.RemoveReference(m_meshTemplate);
			m_meshTemplate = null;
		}
		if ( m_material != null )
		{
			UnityEngine.Object.Destroy(m_material);
			m_material = null;
		}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	public void checkComplete()
	{
		// Polling entry: each pending part is checked, and m_finishedDownload turns true only once
		// the mesh and every expected texture are done; it is never reset.
		if ( m_meshDone == false )
		{
			checkModel();
		}
		if ( m_primaryExpected == true &&  m_primaryDone == false )
		{
			checkPrimaryTexture();
		}
		if ( m_primaryMaskExpected == true && m_primaryMaskDone == false )
		{
			checkPrimaryMaskTexture();
		}
		if ( m_decalExpected == true && m_decalDone == false )
		{
			checkDecalTexture();
		}
		if (  m_decalMaskExpected == true && m_decalMaskDone == false )
		{
			checkDecalMaskTexture();
		}
		if ( m_decalExpected == false || m_decalDone == true )
		{
			if ( m_primaryExpected == false || m_primaryDone == true )
			{
				if ( m_decalMaskExpected == false || m_decalMaskDone == true )
				{
					if ( m_primaryMaskExpected == false || m_primaryMaskDone == true )
					{
						if ( m_meshDone == true )
						{
							m_finishedDownload = true;
						}
					}
				}
			}
		}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	internal Color TintColour
	{
		get{return m_tintColour;}
		set
		{
			// Alpha below 1 switches to the transparent shaders, and a changed alpha scales the
			// cutoff, e.g. cutoff 0.5 with alpha 0.4 gives 0.2.
			Transparent=value.a<1.0f;
			if(m_tintColour.a!=value.a)
			{
				m_material.SetFloat("_Cutoff",m_MeshData.m_alphaCutoff*value.a);
			}
			m_tintColour=value;
			// The stored tint is combined with the primary colour by refreshColour.
			refreshColour();
		}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	internal Color PrimaryColour
	{

		set
		{ 
			m_primaryColour=value;
			refreshColour();
		}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	internal bool Transparent
	{
		set
		{
			// The shader is swapped only when the value changes, so repeated tint updates with the
			// same alpha keep the current shader.
			if(m_transparent!=value)
			{
				m_transparent=value;
				if(m_transparent==true)
				{
					if(CController.m_SelectedDeviceSpecification.m_use_deferred==true)
						m_material.shader=m_MeshData.m_ShaderSpecification.m_deferredShaderTransparent;
					else
						m_material.shader=m_MeshData.m_ShaderSpecification.m_shaderTransparent;
				}
				else
				{
					if(CController.m_SelectedDeviceSpecification.m_use_deferred==true)
						m_material.shader=m_MeshData.m_ShaderSpecification.m_deferredShader;
					else
						m_material.shader=m_MeshData.m_ShaderSpecification.m_shader;
				}
			}
		}
	}
	//------------------------------------------------------------------
	//------------------------------------------------------------------
	private void refreshColour()
	{
		if(m_MeshData.m_ShaderSpecification.m_hasColour==false)
		{
			// Channels are multiplied pairwise, e.g. primary (1, 0.5, 0.5, 1) with tint (0.5, 1,
			// 1, 0.5) gives (0.5, 0.5, 0.5, 0.5).
			m_material.color=new Color(m_primaryColour.r*m_tintColour.r,m_primaryColour.g*m_tintColour.g,m_primaryColour.b*m_tintColour.b,m_primaryColour.a*m_tintColour.a);
		}
		else
		{
			m_material.SetColor("_Color",new Color(m_primaryColour.r*m_tintColour.r,m_primaryColour.g*m_tintColour.g,m_primaryColour.b*m_tintColour.b,m_primaryColour.a*m_tintColour.a));
		}
	}
};
