/*
 * Adds or removes HelpInfo entries and exposes a settable GameObject.
 */
using Lidgren.Network;

internal interface IHelpTarget
{

	void AddNewHelpInfo(HelpInfo newHelp);
	void RemoveHelpInfo(HelpInfo oldHelp);
	UnityEngine.GameObject HelpGameObject { get; set; }
}
