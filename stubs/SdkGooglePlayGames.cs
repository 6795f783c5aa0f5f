// Stand-in for Google Play Games for Unity (GooglePlayGames.*) and the engine's Social API it
// plugs into (UnityEngine.Social, UnityEngine.SocialPlatforms). Sign-in always succeeds;
// achievements live in memory; saved games are files under persistentDataPath/savedgames, and
// the saved-game picker is a numbered list on stdout answered by one line from Console.In.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform { }
}

namespace UnityEngine
{
	public static class Social
	{
		public static ISocialPlatform Active { get; set; }
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform instance;
		private bool signedIn;
		private readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
				{
					InitializeInstance(new PlayGamesClientConfiguration());
				}
				return instance;
			}
		}

		/// <summary>Keeps the platform the app already has: the title calls this on every entry, and the
		/// sign-in and the achievements belong to the account, not to the scene.</summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (instance == null)
			{
				instance = new PlayGamesPlatform();
			}
		}

		/// <summary>An app restart (Host.Reset): signed out, achievements gone with the memory that held them.</summary>
		internal static void Forget()
		{
			instance = null;
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ISavedGameClient SavedGame { get; } = new SavedGameClient();

		public void Authenticate(Action<bool> callback)
		{
			Host.Post(() =>
			{
				signedIn = true;
				callback(true);
			});
		}

		public bool IsAuthenticated()
		{
			return signedIn;
		}

		public void SignOut()
		{
			signedIn = false;
		}

		public Achievement GetAchievement(string achId)
		{
			if (!signedIn)
			{
				return null;
			}
			// Any ID is accepted and created locked on first request; the plugin returns null for
			// an ID it doesn't know.
			if (!achievements.TryGetValue(achId, out Achievement a))
			{
				achievements[achId] = a = new Achievement();
			}
			return a;
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Achievement a = GetAchievement(achievementID);
			// Progress under 100 changes nothing, so incremental achievements never advance here,
			// whereas the plugin converts the percentage into steps.
			if (a != null && progress >= 100)
			{
				a.IsUnlocked = true;
			}
			Host.Post(() => callback(a != null));
		}

		public void ShowAchievementsUI(Action<UIStatus> callback)
		{
			if (signedIn)
			{
				Console.WriteLine("[Achievements]");
				foreach (var pair in achievements)
				{
					Console.WriteLine("  " + pair.Key + (pair.Value.IsUnlocked ? ": unlocked" : ": locked"));
				}
			}
			Host.Post(() => callback(signedIn ? UIStatus.Valid : UIStatus.NotAuthorized));
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum DataSource { ReadCacheOrNetwork }
	public enum UIStatus { Valid, NotAuthorized }

	public class Achievement
	{
		public bool IsUnlocked { get; set; }
	}

	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			/// <summary>
			/// The flag isn't recorded, so saved games work here whether or not this is called; the
			/// plugin's builder keeps it in the configuration.
			/// </summary>
			public Builder EnableSavedGames()
			{
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum ConflictResolutionStrategy { UseLongestPlaytime }
	public enum SavedGameRequestStatus { Success }
	public enum SelectUIStatus { SavedGameSelected, UserClosedUI }

	public interface ISavedGameMetadata
	{
		string Filename { get; }
		string Description { get; }
	}

	public struct SavedGameMetadataUpdate
	{
		internal string description;

		public struct Builder
		{
			private string description;

			public Builder WithUpdatedDescription(string description)
			{
				Builder b = this;
				b.description = description;
				return b;
			}

			// The cover image is not kept: nothing here shows pictures.
			public Builder WithUpdatedPngCoverImage(byte[] newPngCoverImage)
			{
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate { description = description };
			}
		}
	}

	public interface ISavedGameClient
	{
		void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
	}

	internal class SavedGameMetadata : ISavedGameMetadata
	{
		public string Filename { get; set; }
		public string Description { get; set; }
	}

	/// <summary>Each save is &lt;name&gt;.dat (the bytes) and &lt;name&gt;.txt (the description) in persistentDataPath/savedgames.</summary>
	internal class SavedGameClient : ISavedGameClient
	{
		private static string PathOf(string filename, string ext)
		{
			return Path.Combine(Application.persistentDataPath, "savedgames", filename + ext);
		}

		private static SavedGameMetadata Load(string filename)
		{
			string desc = PathOf(filename, ".txt");
			return new SavedGameMetadata { Filename = filename, Description = File.Exists(desc) ? File.ReadAllText(desc) : "" };
		}

		public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
		{
			Host.Post(() =>
			{
				var dir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "savedgames"));
				List<SavedGameMetadata> games = (dir.Exists ? dir.GetFiles("*.dat") : new FileInfo[0])
					.OrderByDescending(f => f.LastWriteTimeUtc).Take((int)maxDisplayedSavedGames)
					.Select(f => Load(Path.GetFileNameWithoutExtension(f.Name))).ToList();
				Console.WriteLine("[" + uiTitle + "]");
				if (showCreateSaveUI)
				{
					Console.WriteLine("  0: (new save)");
				}
				for (int i = 0; i < games.Count; i++)
				{
					Console.WriteLine("  " + (i + 1) + ": " + games[i].Description);
				}
				Console.WriteLine("Type a number, or an empty line to close:");
				string line = Console.In.ReadLine();
				if (int.TryParse(line, out int n) && n >= (showCreateSaveUI ? 0 : 1) && n <= games.Count)
				{
					// The new-save entry has no file name yet: the caller opens one of its own.
					callback(SelectUIStatus.SavedGameSelected, n == 0 ? new SavedGameMetadata { Filename = "", Description = "" } : games[n - 1]);
				}
				else
				{
					callback(SelectUIStatus.UserClosedUI, null);
				}
			});
		}

		/// <summary>
		/// Source and strategy are ignored: there is a single local copy, so no conflict ever
		/// arises.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			SavedGameMetadata game = Load(filename);
			Host.Post(() => callback(SavedGameRequestStatus.Success, game));
		}

		/// <summary>
		/// Metadata is written whether or not it was opened first, whereas the plugin reports an
		/// error for unopened metadata; a null description leaves the existing .txt file as it is.
		/// </summary>
		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "savedgames"));
			File.WriteAllBytes(PathOf(metadata.Filename, ".dat"), updatedBinaryData);
			if (updateForMetadata.description != null)
			{
				File.WriteAllText(PathOf(metadata.Filename, ".txt"), updateForMetadata.description);
			}
			SavedGameMetadata game = Load(metadata.Filename);
			Host.Post(() => callback(SavedGameRequestStatus.Success, game));
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			string data = PathOf(metadata.Filename, ".dat");
			byte[] bytes = File.Exists(data) ? File.ReadAllBytes(data) : new byte[0];
			Host.Post(() => completedCallback(SavedGameRequestStatus.Success, bytes));
		}
	}
}
