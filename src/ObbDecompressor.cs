/*
 * Unpacks asset bundles from the Android main expansion (OBB) zip into persistentDataPath/assets,
 * then optionally a patch OBB, as a stage machine advanced by repeated UpdateDecompress or
 * UpdatePatchDecompress calls. m_decompressStage runs 0 open and count, 1 copy text.db, 2 queue a
 * worker, 3 wait, 4 finish, and only the worker thread moves it from 3 to 4. The ExtractProgress
 * handler bumps m_decompressionFileCounter, which drives the percentage text. Finishing writes a
 * PlayerPrefs flag that DecompressionRequired checks later.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Ionic.Zip;

class ObbDecompressor
{
	readonly CController m_controller;
	string m_persistantDataPath;

	/// <summary>
	/// No branch handles 3, so calls made while the worker runs only refresh the progress text.
	/// </summary>
	int m_decompressStage;
	int m_decompressFileTotal;
	int m_decompressionFileCounter;

	ZipFile m_obbZipFile;
	ZipFile m_obbPatchFile;

	public ObbDecompressor (CController cController)
	{
		m_controller = cController;
	}

	public void SetupDecompress()
	{
        // Leaves an empty assets folder, deleting any earlier one with its contents, which also
        // resets the creation time that DecompressionRequired compares with the OBB's.
        m_controller.ScreenController.SetupUnpackingScreen();

        if (!Directory.Exists(Application.persistentDataPath + "/assets"))
        {
            CUtilities.logDebug("Creating asset directory...");
			Directory.CreateDirectory (Application.persistentDataPath + "/assets");
		}
        else
        {
            CUtilities.logDebug("Old assets found - deleting...");
            Directory.Delete(Application.persistentDataPath + "/assets", true);

            CUtilities.logDebug("Recreating assets folder");
            Directory.CreateDirectory(Application.persistentDataPath + "/assets");
        }
	}

	public void UpdateDecompress ()
	{
		if (m_decompressStage == 0) {
			// Until the data path is the main OBB archive, the stage stays 0 and this check
			// repeats on later calls.
			if (CUtilities.GetDataPath().EndsWith("obb") && CUtilities.GetDataPath().Contains("main")) {
				m_decompressStage = 1;
				m_obbZipFile = new ZipFile (CUtilities.GetDataPath());
				m_obbZipFile.FlattenFoldersOnExtract = true;
				// The worker thread builds its target path from this cached copy.
				m_persistantDataPath = Application.persistentDataPath;
				m_obbZipFile.ExtractProgress += ExtractProgress;
				// The extra 1 counts text.db, whose extraction in stage 1 also raises
				// ExtractProgress.
				m_decompressFileTotal =  m_obbZipFile.SelectEntries ("name=assets/GameObject_*.unity3d").Count +
										 m_obbZipFile.SelectEntries ("name=assets/Texture2D_*.unity3d").Count +
										 1;
				CUtilities.logDebug("files to decompress=" + m_decompressFileTotal);

			}
		} else if (m_decompressStage == 1) {
            String dbLoc = Application.persistentDataPath + "/text.db";
            CUtilities.logDebug("Checking if database resides at " + dbLoc);

            // text.db sits outside the assets folder, so the wipe in SetupDecompress keeps an
            // earlier copy and this extraction is skipped.
            if (!File.Exists(dbLoc))
            {
                CUtilities.logDebug("copying db");

                try
                {
                    m_obbZipFile.ExtractSelectedEntries("name=assets/text.db", null, Application.persistentDataPath, ExtractExistingFileAction.OverwriteSilently);
                }
                catch (Exception ex)
                {
                    CUtilities.logDebug("Error attempting to extract text.db - restarting decompression: " + ex);
                    m_controller.setState(CController.ControllerState.SetupDecompress);
                    return;
                }
            }

			m_decompressStage = 2;
		} else if (m_decompressStage == 2) {
			// Set before queuing so this branch starts only one worker.
			m_decompressStage = 3;
			ThreadPool.QueueUserWorkItem(new WaitCallback(BackgroundDecompress));
		} else if (m_decompressStage == 4) {
			m_obbZipFile.ExtractProgress -= ExtractProgress;
            // When a patch OBB still needs unpacking, control passes to the patch states and the
            // steps below run at the end of UpdatePatchDecompress instead.
            if (PatchIfRequired()){
                return;   
            }
			m_controller.setupPreLoadingScreen();
			m_controller.setState (CController.ControllerState.Init_App);
            SetDecompressionComplete();
		}
		// Integer percentage; 0 until stage 0 has found the archive and set the total.
		float percent = (m_decompressFileTotal > 0) ? (m_decompressionFileCounter * 100) / m_decompressFileTotal : 0;
		// For example, 3 of 7 files gives 300 / 7 = 42, shown as "Installing Game: 42%".
		m_controller.ControllerLoadingScreen.updateUpdateDetailsText("Installing Game: " + (int)percent + "%");
	}

    void SetDecompressionComplete()
    {
        // DidDecompressionComplete tests only that the key exists, so any value counts.
        PlayerPrefs.SetInt("DecompressionComplete", 1);
    }

    public bool DidDecompressionComplete()
    {
        return PlayerPrefs.HasKey("DecompressionComplete");
    }

	/// <summary>
	/// Runs on a thread-pool thread; on any exception the stage stays 3 and the controller restarts
	/// from SetupDecompress.
	/// </summary>
	void BackgroundDecompress(System.Object state)
	{
        try
        {
            m_obbZipFile.ExtractSelectedEntries("name=assets/GameObject_*.unity3d", null, m_persistantDataPath + "/assets", ExtractExistingFileAction.OverwriteSilently);
            m_obbZipFile.ExtractSelectedEntries("name=assets/Texture2D_*.unity3d", null, m_persistantDataPath + "/assets", ExtractExistingFileAction.OverwriteSilently);

            m_decompressStage = 4;
        }
        catch (Exception ex)
        {
            // looks like something went wrong with extraction - restart
            CUtilities.logDebug("Decompression error: " + ex);
            m_controller.setState(CController.ControllerState.SetupDecompress);
        }
	}

	public void ExtractProgress(System.Object sender, ExtractProgressEventArgs e)
	{
		// Both archives share this handler and counter.
		if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry) {
			m_decompressionFileCounter++;
		}
	}
        
	private void PatchDecompress(System.Object state) {
		// Extracts every entry under assets/, flattened into the assets folder, then sets stage 4
		// for UpdatePatchDecompress.
		m_obbPatchFile.ExtractSelectedEntries ("name=assets/*", null, m_persistantDataPath + "/assets", ExtractExistingFileAction.OverwriteSilently);
        m_decompressStage = 4;
	}
    
	/// <summary>
	/// True when the assets folder is missing, was created before the main OBB, or the completion
	/// flag was never written; a newer OBB installed after unpacking thus forces a fresh
	/// extraction.
	/// </summary>
	public bool DecompressionRequired ()
	{
		if (!Directory.Exists (Application.persistentDataPath + "/assets")) {
			return true;
		}
		string expPath = GooglePlayDownloader.GetExpansionFilePath ();
		DateTime obbWriteTime = File.GetCreationTime (GooglePlayDownloader.GetMainOBBPath (expPath, false));
		Debug.Log ("OBB Written At: " + obbWriteTime);
		DateTime dirWriteTime = Directory.GetCreationTime (Application.persistentDataPath + "/assets");
		Debug.Log ("Assets Written At: " + dirWriteTime);
        if (dirWriteTime < obbWriteTime)
        {
        	return true;
        }
        if (!DidDecompressionComplete()) return true;
        
        return false;
	}

    bool PatchIfRequired() {
        string patchPath = GooglePlayDownloader.GetPatchOBBPath(GooglePlayDownloader.GetExpansionFilePath());
        // The assets/patch folder, made by SetupPatchDecompress, marks patching as already
        // started.
        if (!string.IsNullOrEmpty(patchPath) && 
		    !Directory.Exists(Application.persistentDataPath + "/assets/patch"))
        {
            m_controller.setState(CController.ControllerState.SetupPatchDecompress);
            return true;
        }
        return false;
    }
	public void UpdatePatchDecompress() {
		if (m_decompressStage == 0) {
			Debug.Log("Creating patch zip");
			// Reset so the patch percentage excludes files counted during the main extraction.
			m_decompressionFileCounter = 0;
			m_decompressStage = 1;
			m_obbPatchFile = new ZipFile (GooglePlayDownloader.GetPatchOBBPath(GooglePlayDownloader.GetExpansionFilePath()));
			m_obbPatchFile.FlattenFoldersOnExtract = true;
			m_persistantDataPath = Application.persistentDataPath;
			m_obbPatchFile.ExtractProgress += ExtractProgress;
			m_decompressFileTotal = m_obbPatchFile.SelectEntries ("name=assets/*").Count;
			CUtilities.logDebug("files to decompress=" + m_decompressFileTotal);
		} else if (m_decompressStage == 1) {
			m_decompressStage = 2;
		} else if (m_decompressStage == 2) {
			m_decompressStage = 3;
			ThreadPool.QueueUserWorkItem(new WaitCallback(PatchDecompress));
		} else if (m_decompressStage == 4) {
			m_obbPatchFile.ExtractProgress -= ExtractProgress;
			Debug.Log("Patching Complete!");
			m_controller.setupPreLoadingScreen();
			m_controller.setState (CController.ControllerState.Init_App);
			SetDecompressionComplete();
		}
		float percent = (m_decompressionFileCounter * 100) / m_decompressFileTotal;
		m_controller.ControllerLoadingScreen.updateUpdateDetailsText("Patching Game: " + (int)percent + "%");
	}

	public void SetupPatchDecompress() {
        Debug.Log("Setting up patching...");
        m_controller.ScreenController.SetupUnpackingScreen();
			
		// Created before extraction, so PatchIfRequired treats the patch as handled from here on.
		if (!Directory.Exists (Application.persistentDataPath + "/assets/patch")) {
			Directory.CreateDirectory (Application.persistentDataPath + "/assets/patch");
		}
		// Restarts the stage machine, which the main pass left at 4.
		m_decompressStage = 0;
		m_controller.setState (CController.ControllerState.PatchDecompress);
	}
}
