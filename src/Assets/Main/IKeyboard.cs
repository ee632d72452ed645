/*
 * Declares a text keyboard contract: open with text, read or set it, poll state.
 */
namespace Assets.Main
{
	internal interface IKeyboard
	{
		void Open(string startString);
		void HideInput(bool hide);
		bool Visible();
		string GetText();
		string GetInProgressText();
		void SetText(string value);
		bool IsActive();
		void SetActive(bool active);
		bool IsDone();
		bool WasCancelled();
	}
}
