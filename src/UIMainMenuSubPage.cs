using UnityEngine;

/// <summary>
/// A page of the main menu (sign in, options, account, world and character pages, and the main
/// menu itself). UIMainMenu keeps one of them as its current sub page, fades it in and out while it
/// switches between pages, and destroys the transient ones when they close.
/// </summary>
public interface UIMainMenuSubPage
{
	//! sets the page's fade, 0 hidden to 1 fully shown
	void SetFadeVal(float currentFade);

	//! the page's current fade
	float GetFadeVal();

	//! called when the main menu closes the page
	void DestroySelf();

	//! which main menu page this is
	UIMainMenu.SIGNIN_PAGES GetPageType();

	//! called once the page has faded fully in
	void finishedTransition();

	//! turns the page's own cameras on or off
	void enableCameras(bool enable);

	//! the device's back button was pressed while this page is current
	void androidBackButton();
}
