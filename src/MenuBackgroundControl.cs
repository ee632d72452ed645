/*
 * Moves the menu camera between the main menu, character select and character create views along
 * spline objects found under this object. MoveToPosition is the entry point: when the requested
 * page differs from the remembered one, it calls the matching MoveCameraTo* method. That method
 * picks a spline and a duration from the page being left. MoveCamWithSpline then either hands the
 * spline to the SplineController to animate or snaps the camera to the spline's end, and the
 * controller's completion callback clears the animating flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class MenuBackgroundControl : MonoBehaviour
{
	/// <summary>
	/// Used for moves between the main menu and either character page; the short duration applies
	/// only between character select and character create.
	/// </summary>
	const float LONG_MOVE_DURATION = 4f;
	const float SHORT_MOVE_DURATION = 0.7f;

	#region Private member vars
	private GameObject m_mainToCharSelectSpline;
	private GameObject m_charSelectToMainSpline;

	private GameObject m_CStoCCSpline;
	private GameObject m_CCtoCSSpline;

	private GameObject m_MMtoCCSpline;
	private GameObject m_CCtoMMSpline;

	private SplineController m_cameraControl;

	/// <summary>
	/// Read before each move to choose the spline from the page being left, then overwritten with
	/// the new page.
	/// </summary>
	private UIMainMenu.SIGNIN_PAGES m_currentLocation;

	private bool m_cameraAnimating;
	#endregion Private member vars

	#region Properties for retrieving press data
	/// <summary>
	/// True from the start of an animated move until the SplineController calls
	/// CameraMovementComplete; instant moves do not change it.
	/// </summary>
	internal bool CameraAnimating
	{
		get {return m_cameraAnimating;}
	}
	#endregion Properties for retrieving press data

	#region MonoBehaviour functions
	// Use this for initialization
	void Start ()
	{
		m_mainToCharSelectSpline = CUtilities.RecursiveFind( this.gameObject, "SC to CS" );
		m_charSelectToMainSpline = CUtilities.RecursiveFind( this.gameObject, "SC to CS Back" );

		m_CStoCCSpline = CUtilities.RecursiveFind( this.gameObject, "CC to CS Back" );
		m_CCtoCSSpline = CUtilities.RecursiveFind( this.gameObject, "CC to CS" );

		m_MMtoCCSpline = CUtilities.RecursiveFind( this.gameObject, "SC to CC" );
		m_CCtoMMSpline = CUtilities.RecursiveFind( this.gameObject, "SC to CC Back" );

		m_cameraControl = GameObject.Find( "Camera_Movement" ).GetComponent< SplineController >();
		// Registered once here, so every later animated move clears the animating flag when it
		// finishes.
		m_cameraControl.CallbackFunc = CameraMovementComplete;
	}

	void MoveToMainMenu()
	{
	}

	internal void MoveToPosition( UIMainMenu.SIGNIN_PAGES page, bool instant )
	{
		switch( page )
		{
			case UIMainMenu.SIGNIN_PAGES.MainMenu:
			{
				// Skips the move when already on this page, so a repeated request neither restarts
				// the spline nor changes the duration.
				if( m_currentLocation != UIMainMenu.SIGNIN_PAGES.MainMenu )
				{
					MoveCameraToMenu( instant );
				}
				m_currentLocation = page;
			} break;

			case UIMainMenu.SIGNIN_PAGES.CharacterSelect:
			{
				if( m_currentLocation != UIMainMenu.SIGNIN_PAGES.CharacterSelect )
				{
					MoveCameraToCharSelect( instant );
				}
				m_currentLocation = page;
			} break;

			case UIMainMenu.SIGNIN_PAGES.CharacterCreate:
			{
				if( m_currentLocation != UIMainMenu.SIGNIN_PAGES.CharacterCreate )
				{
					MoveCameraToCharCreate( instant );
				}
				m_currentLocation = page;
			} break;

		}
	}

	void MoveCameraToMenu( bool instant )
	{
		GameObject splineToUse = null;
		float duration = LONG_MOVE_DURATION;
		// From any page other than these two, no spline is picked and the camera stays put, though
		// the duration is still written.
		switch( m_currentLocation )
		{
			case UIMainMenu.SIGNIN_PAGES.CharacterSelect:
			{
				splineToUse = m_charSelectToMainSpline;
			} break;

			case UIMainMenu.SIGNIN_PAGES.CharacterCreate:
			{
				splineToUse = m_CCtoMMSpline;
			} break;

		}

		m_cameraControl.Duration = duration;
		if( splineToUse != null )
		{
			MoveCamWithSpline( splineToUse, instant );	
		}
	}

	void MoveCameraToCharSelect( bool instant )
	{
		GameObject splineToUse = null;
		float duration = LONG_MOVE_DURATION;
		switch( m_currentLocation )
		{
			case UIMainMenu.SIGNIN_PAGES.MainMenu:
			{
				splineToUse = m_mainToCharSelectSpline;
			} break;

			case UIMainMenu.SIGNIN_PAGES.CharacterCreate:
			{
				// Going from character create to character select takes 0.7 seconds instead of 4.
				duration = SHORT_MOVE_DURATION;
				splineToUse = m_CCtoCSSpline;
			} break;

		}

		m_cameraControl.Duration = duration;
		if( splineToUse != null )
		{
			MoveCamWithSpline( splineToUse, instant );	
		}
	}

	void MoveCameraToCharCreate( bool instant )
	{
		GameObject splineToUse = null;
		float duration = LONG_MOVE_DURATION;
		switch( m_currentLocation )
		{
			case UIMainMenu.SIGNIN_PAGES.MainMenu:
			{
				splineToUse = m_MMtoCCSpline;
			} break;

			case UIMainMenu.SIGNIN_PAGES.CharacterSelect:
			{
				duration = SHORT_MOVE_DURATION;
				splineToUse = m_CStoCCSpline;
			} break;

		}

		m_cameraControl.Duration = duration;
		if( splineToUse != null )
		{
			MoveCamWithSpline( splineToUse, instant );	
		}
	}

	void MoveCamWithSpline( GameObject spline, bool instant )
	{
		if( instant == false )
		{
			// Animated path: the controller runs the spline over the duration set just before, and
			// the flag stays set until its callback fires.
			m_cameraControl.FollowNewSpline( spline );
			m_cameraAnimating = true;
		}
		else
		{
			if( spline != null )
			{
				// Gathers every Transform under the spline, drops the spline's own root, sorts the
				// rest by name and takes the last as the end point; with children "Point1" and
				// "Point2", the camera lands on "Point2".
				List< Component > children = new List<Component>( spline.GetComponentsInChildren< Transform >() );
				List<Transform> tempArray = children.ConvertAll( c => (Transform)c );

				tempArray.Remove( spline.transform );

				// the highest index needs to go last!
				tempArray.Sort( (a, b) => a.name.CompareTo( b.name ) );

				Transform endTransform = tempArray[ tempArray.Count - 1 ];

				if( endTransform != null )
				{
					// Copies local rather than world position and rotation onto the camera.
					m_cameraControl.gameObject.transform.localPosition = endTransform.localPosition;
					m_cameraControl.gameObject.transform.localRotation= endTransform.localRotation;
				}
			}
		}
	}


	// Update is called once per frame
	void Update () {}
	#endregion MonoBehaviour functions

	private void CameraMovementComplete()
	{
		// Invoked by the SplineController when an animated move ends.
		m_cameraAnimating = false;
	}
}
