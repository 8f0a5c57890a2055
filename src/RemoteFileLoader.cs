/*
 * Keeps one RemoteFile per local path, created on demand, and runs its Download coroutine on this
 * singleton. Each file lists the in-app IDs that need it. StartFileProcessing adds an ID, and
 * StopFileProcessing removes one and stops the download once none remain. CreateRemoteFile must
 * come first, because the other methods index the dictionary directly and throw
 * KeyNotFoundException for unknown paths.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

public class RemoteFileLoader : MonoBehaviour
{
    /// <summary>
    /// Raised with the local path only when a new file is added, not when an existing one is
    /// returned.
    /// </summary>
    public static Action<string> RemoteFileAdded;

	/// <summary>
	/// Keyed by local path, so two URLs for the same target share one entry; entries are never
	/// removed here, even after StopLoading.
	/// </summary>
	Dictionary<String,RemoteFile> processingFiles = new Dictionary<string, RemoteFile>();
	
	private static RemoteFileLoader _instance;
	/// <summary>
	/// Created on first access on a hidden GameObject that survives scene loads.
	/// </summary>
	public static RemoteFileLoader Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject();
				_instance = go.AddComponent<RemoteFileLoader>();
				go.name = "RemoteFileLoader";
				go.hideFlags = HideFlags.HideInHierarchy;
				GameObject.DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}
		
	/// <summary>
	/// ServicePointManager settings are process-wide, so they apply to every web request in the
	/// app.
	/// </summary>
	public RemoteFileLoader() : base()
	{
		ServicePointManager.UseNagleAlgorithm = true;
		ServicePointManager.Expect100Continue = true;
		ServicePointManager.DefaultConnectionLimit = 4;
	}

	void Awake()
	{
		Network.maxConnections = 20;
	}
	
	// returns the remote file for the local file path, creating it if it is not known yet
	// returns null if the remote file could not be created
	public RemoteFile CreateRemoteFile(string remoteFileURL, string localFilePath)
	{
		// For a known path the URL argument is ignored and the existing file is returned.
		if( ! processingFiles.ContainsKey(localFilePath) )
		{
			RemoteFile newRemoteFile = new RemoteFile(remoteFileURL,localFilePath);
			// A failed file is not cached, so a later call creates it again.
			if(!newRemoteFile.StatusCodeOK)
			{
				return null;
			}
            processingFiles.Add(localFilePath, newRemoteFile);

            if (RemoteFileAdded != null)
                RemoteFileAdded(localFilePath);
        }
		return processingFiles[localFilePath];
	}

    /// <summary>
    /// Scans every file and returns true if any of them lists this ID.
    /// </summary>
    public bool IsLoadingAnyFile(string inappID)
    {
        foreach (RemoteFile remoteFile in processingFiles.Values)
        {
            if (remoteFile.loaderIDs.Contains(inappID))
            {
                return true;
            }
        }

        return false;
    }

	// registers the progress and complete delegates on the remote file
	public void RegisterDelegates(string inappID, string localFilePathKey, RemoteFile.ProgressDelegate progress, RemoteFile.CompleteDelegate complete)
	{

        RemoteFile file = processingFiles[localFilePathKey];
        file.RegisterDelegates(progress, complete);
    }

    // call to start processing the file
    public void StartFileProcessing(string localFilePathKey, string inappid)
	{
		RemoteFile remoteFile = processingFiles[localFilePathKey];
        
        // Skipping duplicates lets a single removal in StopFileProcessing release the file for
        // this ID.
        if (!remoteFile.loaderIDs.Contains(inappid))
        {
            remoteFile.loaderIDs.Add(inappid);
        }

        // Runs on this persistent object, so the download outlives scene changes.
        StartCoroutine(processingFiles[localFilePathKey].Download());
	}

	// call when deleteing an inapp, will stop the file from downloading
	public void StopFileProcessing(string localFilePathKey, string inappid)
	{
        if (processingFiles.ContainsKey(localFilePathKey))
        {
            // get the file and stop it if no inapp needs it anymore
            RemoteFile remoteFile = processingFiles[localFilePathKey];
            if (remoteFile.loaderIDs.Contains(inappid))
            {
                remoteFile.loaderIDs.Remove(inappid);
                // A file shared by several purchases keeps downloading until the last of them is
                // removed.
                if (remoteFile.loaderIDs.Count == 0)
                {
                    remoteFile.StopLoading();
                }
            }
        }
	}			
}
