/*
 * Shows one status-effect popup with an icon, a title, a description and a countdown to expiry,
 * and closes when tapped. Data may arrive before or after Start. SetData stores it and fills the
 * widgets at once only if Start has already found them; otherwise Start fills them from the stored
 * fields. Update rewrites the time label each frame from the controller's clock. A press tells the
 * owning holder first and then destroys the popup's game object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class StatusEffectBox : MonoBehaviour {
	
	UITexture m_imgStatusImage;
	UISprite m_imgBack;
	UILabel m_lblText;
	UILabel m_lblTitle;
	UILabel m_lblTime;
	
	GameObject m_objContainer;
	
	//data
	string m_filename = String.Empty;
	string m_title = String.Empty;
	string m_text = String.Empty;
	int m_statusEffectID = -1;
	List<CStringsForID> m_strings = new List<CStringsForID>();
	/// <summary>
	/// Expiry on the controller's seconds clock; zero or below, including the default -1, turns off
	/// the countdown in Update.
	/// </summary>
	double m_expiryTime = -1;
	bool m_dataSet = false;
	
	internal int StatusEffectID
	{
		get{ return m_statusEffectID; }
	}
	
	IStatusPopupHolder m_owner; 
	
	CController m_controller;

	// Use this for initialization
	void Start () {
		
		GameObject o = null;
		
		o = CUtilities.RecursiveFind(this.gameObject, "imgStatusImage");
		if (o != null){
			m_imgStatusImage = o.GetComponent<UITexture>();
		}
		o = CUtilities.RecursiveFind(this.gameObject, "imgStatusBack");
		if (o != null){
			m_imgBack = o.GetComponent<UISprite>();
		}
		o = CUtilities.RecursiveFind(this.gameObject, "lblText");
		if (o != null){
			m_lblText = o.GetComponent<UILabel>();
		}
		o = CUtilities.RecursiveFind(this.gameObject, "lblTitle");
		if (o != null){
			m_lblTitle = o.GetComponent<UILabel>();
		}
		o = CUtilities.RecursiveFind(this.gameObject, "lblTime");
		if (o != null){
			m_lblTime = o.GetComponent<UILabel>();
		}

		
		m_objContainer = CUtilities.RecursiveFind(this.gameObject, "objStatusWindow");
		
		CController.resizeObject(m_objContainer);
		
		if (m_dataSet){
			SetUpPopupWithData();
		}
		
		UIEventListener.Get(m_imgBack.gameObject).onPress += StatusBoxPressed;
	}
	
	internal void SetData(IStatusPopupHolder owner, List<CStringsForID> strings, CController controller, string filename, string title, string text, double expiryTime, int statusEffectID)
	{
		m_filename = filename;
		m_title = title;
		m_text = text;
		m_expiryTime = expiryTime;
		m_dataSet = true;
		
		m_owner = owner;
		m_strings = strings;
		m_controller = controller;
		
		m_statusEffectID = statusEffectID;
		
		// m_lblTitle is assigned only in Start, so a non-null value means the widgets exist and
		// can be filled now.
		if (m_lblTitle != null){
			SetUpPopupWithData();
		}
		
	}
	
	internal void UpdateData(string filename, string title, string text, int statusEffectID, double expiryTime)
	{
		// Before Start the values are only stored for later. The icon texture is reloaded only
		// when the filename changes, and the background height is not recalculated here.
		if (m_lblTitle != null){
			if (filename != m_filename){
				m_imgStatusImage.mainTexture = CController.LoadTextureForFilename("Icons/" + filename);
			}
			m_lblText.text = text;
			m_lblTitle.text = title;
		}
		
		m_filename = filename;
		m_title = title;
		m_text = text;
		m_expiryTime = expiryTime;
	}
	
	void SetUpPopupWithData()
	{
		m_imgStatusImage.mainTexture = CController.LoadTextureForFilename("Icons/" + m_filename);
		m_lblText.text = m_text;
		m_lblTitle.text = m_title;
		
		// The label's printed height times its vertical scale is added to the background, and the
		// time label moves down by the same amount. For example, 40 units of text at scale 1 grow
		// a 100-high background to 140.
		float textHeightAdd = m_lblText.printedSize.y * m_lblText.transform.localScale.y;
		if (textHeightAdd > 0){
			float f = (float)m_imgBack.height;
			f += textHeightAdd;
			m_imgBack.height = (int)f;
			
			m_lblTime.transform.localPosition -= new Vector3(0, textHeightAdd, 0);
		}
	}
	

	// Update is called once per frame
	void Update () {
		
		
		CController controller = this.m_controller;
		if (m_expiryTime > 0){
			double d = m_expiryTime;
			
			double current = controller.SystemcurrentTimeSeconds();
			
			int diff = Mathf.FloorToInt((float)(d-current));
			if (diff >= 0){
				
				int num = diff;
				// Under a minute, string 1 shows the seconds; otherwise string 2 gets whole
				// minutes, e.g. 150 s gives 150/60 = 2 by integer division. A negative difference
				// leaves the last text in place.
				if (num < 60){
					string str = CStringsForID.GetStringForID(m_strings, 1);
					if (str != null){
						string str2 = CUtilities.CreateFormattedString (str, new object[1]{num});
						m_lblTime.text = str2;
					}
				}
				else{
					int mins = Mathf.FloorToInt(num / 60);
					string str = CStringsForID.GetStringForID(m_strings, 2);
					if (str != null){
						string str2 = CUtilities.CreateFormattedString (str, new object[1]{mins});
						m_lblTime.text = str2;
					}
				}
					
				
			}
		}

	}
	
	internal void Destroy()
	{
		Destroy(this.gameObject);
	}
	
	internal void StatusBoxPressed(GameObject go, bool isPressed)
	{
		if (m_owner != null){
			// onPress fires for both press and release, but isPressed is ignored, so the first
			// press closes the popup.
			m_owner.PopupClosed(this);
		}
		Destroy();
	}
	
}
