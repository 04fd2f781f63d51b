/*
 * Queues reads and writes of named Google Play Games saved-game slots and runs them one at a time.
 * Save and Load add an entry to their own list and start the chain only when nothing is in flight.
 * Each completion callback removes the list head and either starts the next entry or clears the
 * busy state. The public calls need an authenticated local user, and each one refuses while the
 * other kind of work is set in m_work. A separate method opens the platform's saved-game picker.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

/// <summary>
/// One pending write, queued by Save and sent by SaveToCloud in list order.
/// </summary>
public struct _CloudSaveData
{
	public string saveName;
	public byte[] saveData;

	public _CloudSaveData( string _name, byte[] _data )
	{
		saveName = _name;
		saveData = _data;
	}
}

/// <summary>
/// One pending read; the callback receives the bytes only if the read succeeds.
/// </summary>
public struct _CloudLoadData
{
	public string savedName;
	public UnityAction<byte[]> callback;

	public _CloudLoadData( string _name, UnityAction<byte[]> _callback )
	{
		savedName = _name;
		callback = _callback;
	}
}

public class GpgsCloud
{
	static GpgsCloud s_instance = null;

	/// <summary>
	/// Created lazily as a plain object, not a Unity component, so no scene object holds it.
	/// </summary>
	public static GpgsCloud instance()
	{
		if( s_instance == null )
		{
			s_instance = new GpgsCloud();
		}

		return s_instance;
	}

	public bool Authenticated
	{
		get
		{
			return Social.Active.localUser.authenticated;
		}
	}

    /// <summary>
    /// Index 0 is the save currently in flight; later entries wait their turn.
    /// </summary>
    List<_CloudSaveData> m_listSaveData = new List<_CloudSaveData>();
	bool m_working;

	public bool Working
	{
		get
		{
			return m_working;
		}
	}

	public enum EWork
	{
		eNone,
		eSave,
		eLoad
	}

	/// <summary>
	/// Kind of chain running now; it returns to eNone when its queue empties or its open step
	/// fails.
	/// </summary>
	EWork m_work = EWork.eNone;

	/// <summary>
	/// Set false when each step starts and true only when a queue drains, so it stays false after
	/// an open failure.
	/// </summary>
	public bool m_isSuccess = false;
	
	List<_CloudLoadData> m_listLoadData = new List<_CloudLoadData>();
	public EWork m_prevWork = EWork.eNone;

	public bool Save( ref _CloudSaveData _data )
	{
		if( m_work == EWork.eLoad)
		{
			return false;
		}

		m_prevWork = EWork.eSave;

		if( Authenticated ) 
		{
			for( int i = 1;i < m_listSaveData.Count;++ i )
			{
				if( m_listSaveData[i].saveName == _data.saveName )
				{
					m_listSaveData[i] = _data;

					return true;
				}
			}

			// If a chain is already running, its completion callback will pick up this entry;
			// otherwise the chain starts here.
			m_listSaveData.Add( _data );

			if( true == m_working )
			{
				return true;
			}

			SaveToCloud();

			return true;
		}
		else 
		{
			Debug.Log ("Not authenticated!");
			return false;
		}
	}

	/// <summary>
	/// Requires a non-empty list and always works on the head entry.
	/// </summary>
	void SaveToCloud() 
	{
		Debug.Log("Saving progress to the cloud... filename: "+m_listSaveData[0].saveName);

		m_working = true;
		m_isSuccess = false;
		m_work = EWork.eSave;

		((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(
			m_listSaveData[0].saveName, 
			DataSource.ReadCacheOrNetwork,
			ConflictResolutionStrategy.UseLongestPlaytime, 
			OnSaveGameData );
	}

	/// <summary>
	/// Second of three steps: after the slot opens, the head's bytes are committed with an empty
	/// metadata update.
	/// </summary>
	void OnSaveGameData(SavedGameRequestStatus status, ISavedGameMetadata game ) 
	{
		if (status == SavedGameRequestStatus.Success) 
		{
			SavedGameMetadataUpdate.Builder builder;
			builder = new SavedGameMetadataUpdate.Builder();
			SavedGameMetadataUpdate updatedMetadata = builder.Build();

			((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(game, updatedMetadata, m_listSaveData[0].saveData, OnSavedGameData );
		}
		else 
		{
			Debug.LogWarning("Error opening game: " + status);

			// An open failure drops every queued save, not only the head, and ends the chain.
			m_listSaveData.Clear();
			m_work = EWork.eNone;
			m_isSuccess = false;
			m_working = false;
		}
	}

	void OnSavedGameData(SavedGameRequestStatus status, ISavedGameMetadata game) 
	{
		if (status == SavedGameRequestStatus.Success) 
		{
			Debug.Log("Game " + game.Description + " written");
		}
		else 
		{
			Debug.LogWarning("Error saving game: " + status);
		}

		// The head is removed whether the commit succeeded or failed, so a failed write is not
		// retried.
		m_listSaveData.RemoveAt(0);

		if( m_listSaveData.Count > 0 )
		{
			SaveToCloud();
		}
		else
		{
			m_isSuccess = true;
			m_working = false;
			m_work = EWork.eNone;
		}
	}

	public bool Load( string _savedName, UnityAction<byte[]> unityAction )
	{
		if( m_work == EWork.eSave )
		{
			return false;
		}

		m_prevWork = EWork.eLoad;

		if( Authenticated ) 
		{
			_CloudLoadData loadData = new _CloudLoadData( _savedName, unityAction );
			m_listLoadData.Add( loadData );

			if( true == m_working )
			{
				return true;
			}

			LoadFromCloud();

			return true;
		}
		else 
		{
			Debug.Log( "Not authenticated!" );
			return false;
		}
	}

	void LoadFromCloud() 
	{
		Debug.Log("Loading game progress from the cloud.");

		m_working = true;
		m_isSuccess = false;
		m_work = EWork.eLoad;
		((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(
			m_listLoadData[0].savedName, 
			DataSource.ReadCacheOrNetwork,
			ConflictResolutionStrategy.UseLongestPlaytime, 
			OnLoadGameData );
    }

	/// <summary>
	/// A successful open is followed by a binary read of the slot.
	/// </summary>
	void OnLoadGameData(SavedGameRequestStatus status, ISavedGameMetadata game) 
	{
		if (status == SavedGameRequestStatus.Success) 
		{
			((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, SavedGameLoaded);
		}
		else 
		{
			Debug.LogWarning("Error opening game: " + status);

			// An open failure drops all pending reads, and none of their callbacks run.
			m_listLoadData.Clear();
			m_work = EWork.eNone;
			m_isSuccess = false;
			m_working = false;
		}
	}

	void SavedGameLoaded(SavedGameRequestStatus status, byte[] data) 
	{
		if (status == SavedGameRequestStatus.Success) 
		{
			Debug.Log("SaveGameLoaded, success=" + status);
			m_listLoadData[0].callback.Invoke(data);
		}
		else 
		{
			Debug.LogWarning("Error reading game: " + status);
		}

		// The head is removed on failure too, and its callback is then never called.
		m_listLoadData.RemoveAt(0);

		if( m_listLoadData.Count > 0 )
		{
			LoadFromCloud();
		}
		else
		{
			m_work = EWork.eNone;
			m_isSuccess = true;
			m_working = false;
		}
    }

    /// <summary>
    /// The selection callback has an empty body, so picking a slot in this UI changes nothing here.
    /// </summary>
    public void showUI()
    {
        //Callback that will be triggered when the user selects a saved game.
        System.Action<SelectUIStatus, ISavedGameMetadata> action = (SelectUIStatus status, ISavedGameMetadata game) =>
        {
        };
        ShowSaveSystemUI(Social.localUser, action);
    }

    void ShowSaveSystemUI(ILocalUser user, System.Action<SelectUIStatus, ISavedGameMetadata> callback)
    {
        //Maximum number of saved games to display.
        uint maxSaves = 3;
        //This flag specifies that the user interface will display a button to create a new game save.
        bool showCreateSaveUI = true;
        //This flag specifies that the user interface will display an option to delete saved game data.
        bool showDeleteSaveUI = true;
        var savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
        if (savedGameClient != null)
        {
            // Titles the picker with the user's name and offers at most 3 slots, with create and
            // delete options.
            savedGameClient.ShowSelectSavedGameUI(user.userName + "'s saves", maxSaves, showCreateSaveUI, showDeleteSaveUI, (SelectUIStatus status, ISavedGameMetadata saveGame) =>
            {
                // Any status other than a selection (a cancel or an error) closes the picker
                // without a save.
                if (status != SelectUIStatus.SavedGameSelected)
                {
                    return;
                }

                if (callback != null)
                {
                    callback.Invoke(status, saveGame);
                }
            });
        }
        else
        {
            Debug.LogError("Save Game client is null...");
        }
    }
}
