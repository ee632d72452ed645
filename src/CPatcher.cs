/// <summary>
/// The state of a patch run while the network manager is in CS_Patching: the controller reads it
/// to word its "waiting for server" text, and does not time the server out while a file is being
/// downloaded.
/// </summary>
class CPatcher
{
	internal enum PatchState
	{
		PSTATE_NONE,
		PSTATE_DOWNLOADING_LIST,
		PSTATE_DOWNLOADING_FILE,
		PSTATE_INSTALLING_FILE,
		PSTATE_COMPLETE,
	}

	internal PatchState m_currentPatchState = PatchState.PSTATE_NONE;

	/// <summary>
	/// Words the current patch step: the first string gets the step, the second the detail line
	/// under it; either is left as it was when the step has nothing to add.
	/// </summary>
	internal void setPatchStateString(ref string stateString, ref string detailString)
	{
		switch (m_currentPatchState)
		{
			case PatchState.PSTATE_DOWNLOADING_LIST:
				stateString = "Patching";
				detailString = "Getting the list of updates";
				break;
			case PatchState.PSTATE_DOWNLOADING_FILE:
				stateString = "Patching";
				detailString = "Downloading update";
				break;
			case PatchState.PSTATE_INSTALLING_FILE:
				stateString = "Patching";
				detailString = "Installing update";
				break;
			case PatchState.PSTATE_COMPLETE:
				stateString = "Finished Patching";
				break;
		}
	}
}
