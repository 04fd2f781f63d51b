// Stands in for GooglePlayGames.BasicApi.SavedGame: each saved game is a file in <persistentDataPath>/savedgames; callbacks run synchronously.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public enum DataSource { ReadCacheOrNetwork }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum ConflictResolutionStrategy { UseLongestPlaytime }
	public enum SavedGameRequestStatus { Success, AuthenticationError }
	public enum SelectUIStatus { SavedGameSelected, AuthenticationError }

	/// <summary>
	/// Only Description is declared here. The plug-in's metadata also gives the filename, whether
	/// it is open, the played time and the last-modified time.
	/// </summary>
	public interface ISavedGameMetadata
	{
		string Description { get; }
	}

	public struct SavedGameMetadataUpdate
	{
		public struct Builder
		{
			public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
	}

	// One saved game; no update sets a description, so it stays empty.
	sealed class SavedGameFile : ISavedGameMetadata
	{
		public string Filename { get; init; }
		public string Description { get { return string.Empty; } }
		public string Path { get { return System.IO.Path.Combine(SavedGameFiles.Folder, Filename); } }
	}

	// Only one device writes, so there is never a conflict to resolve.
	sealed class SavedGameFiles : ISavedGameClient
	{
		internal static string Folder { get { return Path.Combine(Application.persistentDataPath, "savedgames"); } }

		readonly ILocalUser m_user;

		internal SavedGameFiles(ILocalUser user)
		{
			m_user = user;
		}

		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
		{
			if (!m_user.authenticated)
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
			else
				completedCallback(SavedGameRequestStatus.Success, new SavedGameFile { Filename = filename });
		}

		/// <summary>
		/// updateForMetadata is ignored here and only the bytes are written. The plug-in applies
		/// the update's description, played time and cover image to the saved game's metadata.
		/// </summary>
		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (!m_user.authenticated)
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			Directory.CreateDirectory(Folder);
			File.WriteAllBytes(((SavedGameFile)metadata).Path, updatedBinaryData);
			callback(SavedGameRequestStatus.Success, metadata);
		}

		// A saved game never committed reads as empty.
		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			if (!m_user.authenticated)
			{
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			string path = ((SavedGameFile)metadata).Path;
			completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
		}

		// The picker lists the newest saves; its player takes the first, or "new save" (null) when there is none.
		public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
		{
			if (!m_user.authenticated)
			{
				callback(SelectUIStatus.AuthenticationError, null);
				return;
			}
			string[] names = Directory.Exists(Folder)
				? new DirectoryInfo(Folder).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).Take((int)maxDisplayedSavedGames).Select(f => f.Name).ToArray()
				: new string[0];
			Debug.Log(uiTitle + ": " + string.Join(", ", names));
			callback(SelectUIStatus.SavedGameSelected, names.Length > 0 ? new SavedGameFile { Filename = names[0] } : null);
		}
	}
}
