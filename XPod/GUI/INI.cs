/*
 * Exposes the application's settings as typed properties over sections of two INI files, through
 * one shared instance. The private constructor binds named sections of "xpod.ini" and
 * "id3genre.ini" and builds the player factory over the "players" section. It then calls WriteAll
 * and fills a genre manager from the genre section. Getters read a key with a fallback default and
 * setters write it back, and two import settings are cached in fields. PlayerFactoryImpl keeps
 * player settings and builds one music player on demand, dropping it when the player type changes.
 */
using System;
using System.Reflection;
using System.Text;

using Britero.Lib;
using XPod.GUI.Ini;
using XPod.Core;

namespace XPod.GUI {
	public class INI {
		/// <summary>
		/// Built during type initialization, so any exception from the constructor surfaces as a
		/// type initialization failure the first time INI is touched.
		/// </summary>
		public static readonly INI Instance = new INI ();

		#region Settings
		private readonly IniFile IniFile;
		private readonly IniFile GenreIniFile;
		public readonly IIniSection Global;
		public readonly IIniSection Window;
		public readonly IIniSection Mp3;
		public readonly IIniSection Import;
		public readonly IIniSection Export;
		public readonly IIniSection External;
		/// <summary>
		/// Private because its keys are only read in the constructor to fill GenreManager.
		/// </summary>
		private readonly IIniSection Genre;
		
		public readonly IIniSection PlayListView;
		public readonly IIniSection SongView;

		public readonly IId3V1GenreManager GenreManager;
		PlayerFactoryImpl m_PlayerFactory;
		#endregion

		#region コンストラクタ
		private INI () {
			IniFile = new IniFile ("xpod.ini");
			GenreIniFile = new IniFile ("id3genre.ini");

			Global = IniFile ["global"];
			Window = IniFile ["window"];
			PlayListView = IniFile ["playListView"];
			SongView = IniFile ["songView"];
			Mp3 = IniFile ["mp3"];
			Import = IniFile ["import"];
			External = IniFile ["external"];
			Genre = GenreIniFile ["genre"];
			Export = IniFile ["export"];

			// Must be created before WriteAll, which reflects over PlayerFactory as well; a null
			// factory would make o.GetType() throw.
			m_PlayerFactory = new PlayerFactoryImpl (IniFile ["players"]);
			
			WriteAll ();

			Id3V1SimpleGenreManager genreManager = new Id3V1SimpleGenreManager ();
			this.GenreManager = genreManager;
			// The range 0 to 255 covers every byte value, so the cast below never overflows. Keys
			// are decimal strings such as "17", and a missing or empty name is skipped.
			for (int i=0; i<=255; i++) {
				string genreName = Genre [i.ToString ()].GetString ("");
				if (genreName.Length > 0) {
					genreManager.Add ((byte)i, genreName);
				}
			}
		}
		#endregion

		/// <summary>
		/// For this object and the player factory, reads every public instance property that has
		/// both a getter and a setter and passes the value back to its setter. The effect is that
		/// each getter's default is written to its key and setter rules take hold. For example, a
		/// stored numberOfBackups of -3 becomes 0. Setting the factory's Type this way also
		/// disposes any cached player.
		/// </summary>
		public void WriteAll () {
			foreach (object o in new object [] {this, PlayerFactory}) {
				Type t = o.GetType ();
				System.Reflection.PropertyInfo [] properties = t.GetProperties (BindingFlags.Instance | BindingFlags.Public);
				foreach (System.Reflection.PropertyInfo pi in properties) {
					if (pi.CanRead && pi.CanWrite) {
						pi.SetValue (o, pi.GetValue (o, null), null);
					}
				}
			}
		}

		#region Global プロパティ
		public string IPodHome {
			get {
				return Global ["iPodHome"].GetString ("");
			}
			set {
				Global ["iPodHome"].Write (value);
			}
		}

		/// <summary>
		/// The getter returns a stored negative value as is. Only the setter clamps it to 0, which
		/// WriteAll applies at startup.
		/// </summary>
		public int NumberOfBackups {
			get {
				return Global ["numberOfBackups"].GetInt32 (10);
			}
			set {
				if (value < 0) {
					value = 0;
				}
				Global ["numberOfBackups"].Write (value);
			}
		}


		public bool SkipIfSongAlreadyExistsInPlayList {
			get {
				// The stored flag as it is; the file accepter ignores it while SongFindOptions is None.
				return Global ["skipIfSongAlreadyExistsInPlayList"].GetBool (true);
			}
			set {
				Global ["skipIfSongAlreadyExistsInPlayList"].Write (value);
			}
		}

		public bool AllowMultiInstance {
			get {
				return Global ["allowMultiInstance"].GetBool (false);
			}
			set {
				Global ["allowMultiInstance"].Write (value);
			}
		}

		public bool RescanTagsOnConnect {
			get {
				return Global ["rescanTagsOnConnect"].GetBool (true);
			}
			set {
				Global ["rescanTagsOnConnect"].Write (value);
			}
		}

		public bool DontDeleteFiles {
			get {
				return Global ["dontDeleteFiles"].GetBool (true);
			}
			set {
				Global ["dontDeleteFiles"].Write (value);
			}
		}

		public bool WatchSongFiles {
			get {
				return false;
			}
			set {
				Global ["watchSongFiles"].Write (value);
			}
		}

		public bool BrowserIgnoreCase {
			get {
				return Global ["browserIgnoreCase"].GetBool (false);
			}
			set {
				Global ["browserIgnoreCase"].Write (value);
			}
		}

		/// <summary>
		/// Kept as an integer and cast back without checking, so an unnamed number comes back as an
		/// unnamed enum value.
		/// </summary>
		public SongFinder.FindOptions SongFindOptions {
			get {
				return (SongFinder.FindOptions)Global ["songFindOptions"].GetInt32 ((int)SongFinder.FindOptions.ByIndex);
			}
			set {
				Global ["songFindOptions"].Write ((int)value);
			}
		}
		


		#endregion
		#region Import プロパティ
		public bool ImportOnlyMpx {
			get {
				return Import ["importOnlyMpx"].GetBool (true);
			}
			set {
				Import ["importOnlyMpx"].Write (value);
			}
		}

		/// <summary>
		/// A value of -1 means the key has not been read yet. After the first get or any set, 1 or
		/// 0 is served from this field instead of the key.
		/// </summary>
		int _ImportWindowSeeThrough = -1;
		public bool ImportWindowSeeThrough {
			get {
				if (_ImportWindowSeeThrough < 0) {
					_ImportWindowSeeThrough = (Import ["importWindowSeeThrough"].GetBool (true)) ? 1 : 0 ;
				}
				return (_ImportWindowSeeThrough != 0);
			}
			set {
				Import ["importWindowSeeThrough"].Write (value);
				_ImportWindowSeeThrough = (value) ? 1 : 0 ;
			}
		}

		/// <summary>
		/// A value of -1 means not yet read. A stored negative percent, such as -5, never sticks in
		/// the cache, so the key is read again on every get.
		/// </summary>
		int _ImportWindowSeeThroughPercent = -1;
		public int ImportWindowSeeThroughPercent {
			get {
				if (_ImportWindowSeeThroughPercent < 0) {
					_ImportWindowSeeThroughPercent = Import ["importWindowSeeThroughPercent"].GetInt32 (20);
				}
				return _ImportWindowSeeThroughPercent;
			}
			set {
				Import ["importWindowSeeThroughPercent"].Write (value);
				_ImportWindowSeeThroughPercent = value;
			}
		}
		#endregion

		#region Export プロパティ
		public string ExportPath {
			get {
				return Export ["exportPath"].GetString ("");
			}
			set {
				Export ["exportPath"].Write (value);
			}
		}
		#endregion
		#region External プロパティ
		public string ExternalTagEditorPath {
			get {
				return External ["tagEditorPath"].GetString ("C:\\Program Files\\SuperTagEditor\\SuperTagEditor.exe");
			}
			set {
				External ["tagEditorPath"].Write (value);
			}
		}
		#endregion

		#region Mp3 プロパティ
		/// <summary>
		/// Saved as the encoding's WebName and turned back into an Encoding by GetEncoding.
		/// </summary>
		public Encoding Id3V1Encoding {
			get {
				return GetEncoding (Mp3 ["id3v1Encoding"]);
			}
			set {
				Mp3 ["id3v1Encoding"].Write (value.WebName);
			}
		}

		public Encoding Id3V2NotUnicodeEncoding {
			get {
				return GetEncoding (Mp3 ["id3v2notUnicodeEncoding"]);
			}
			set {
				Mp3 ["id3v2notUnicodeEncoding"].Write (value.WebName);
			}
		}

		/// <summary>
		/// The literal "default", which is also the fallback when the key is missing, maps to
		/// Encoding.Default. Any other name goes to Encoding.GetEncoding. A failure there is
		/// rethrown as an ApplicationException whose message gives the section, key and rejected
		/// name.
		/// </summary>
		private Encoding GetEncoding (IIniKey key) {
			string enc = key.GetString ("default");
			if (enc == "default") {
				return Encoding.Default;
			}
			try {
				return Encoding.GetEncoding (enc);
			} catch (Exception) {
				throw new ApplicationException (string.Format(
					"設定ファイル [{0}]-{1} の エンコーディング名 '{2}' は正しくありません。",
					key.Section.Name, key.Name, enc
					));
			}

		}
		#endregion

		public PlayerFactoryImpl PlayerFactory {
			get {
				return m_PlayerFactory;
			}
		}

		#region Player クラス
		public enum PlayerType {
			Internal = 0,
			Winamp2 = 1,
			KbMediaPlayer = 2,
			Other = 3,
		}

		public class PlayerFactoryImpl {
			IIniSection m_Section;
			Britero.Player.IMusicPlayer m_Player = null;

			/// <summary>
			/// A null section is rejected with the exception EF builds.
			/// </summary>
			public PlayerFactoryImpl (IIniSection section) {
				if (section == null) {
					throw EF.ArgumentNullException ("section");
				}
				m_Section = section;
			}

			/// <summary>
			/// Defaults to KbMediaPlayer. Setting it discards the cached player so the next
			/// GetPlayer builds the new type. Changing the path or argument settings does not
			/// discard it.
			/// </summary>
			public PlayerType Type {
				get {
					return (PlayerType)m_Section ["type"].GetInt32 ((int)PlayerType.KbMediaPlayer);
				}
				set {
					m_Section ["type"].Write ((int)value);
					ClearPlayer ();
				}
			}
			public string WinampPath {
				get {
					return m_Section ["winampPath"].GetString (@"C:\Program Files\Winamp3\winamp3.exe");
				}
				set {
					m_Section ["winampPath"].Write (value);
				}
			}

			public string OtherPlayerPath {
				get {
					return m_Section ["otherPlayerPath"].GetString (@"C:\Program Files\Winamp3\winamp3.exe");
				}
				set {
					m_Section ["otherPlayerPath"].Write (value);
				}
			}

			public string OtherPlayerPlayArg {
				get {
					return m_Section ["otherPlayerPlayArg"].GetString (@"/replace");
				}
				set {
					m_Section ["otherPlayerPlayArg"].Write (value);
				}
			}

			public string OtherPlayerEnqueueArg {
				get {
					return m_Section ["otherPlayerEnqueueArg"].GetString (@"/add");
				}
				set {
					m_Section ["otherPlayerEnqueueArg"].Write (value);
				}
			}

			public bool OtherPlayerUseM3uPlaylist {
				get {
					return m_Section ["otherPlayerUseM3uPlaylist"].GetBool (true);
				}
				set {
					m_Section ["otherPlayerUseM3uPlaylist"].Write (value);
				}
			}

			public bool EnqueueOnDoubleClick {
				get {
					return m_Section ["enqueueOnDoubleClick"].GetBool (false);
				}
				set {
					m_Section ["enqueueOnDoubleClick"].Write (value);
				}
			}

			/// <summary>
			/// Disposes the current player before forgetting it, so a replaced player is not left
			/// running.
			/// </summary>
			private void ClearPlayer () {
				if(m_Player != null) {
					m_Player.Dispose ();
				}
				m_Player = null;
			}

			/// <summary>
			/// Builds the player on the first call and reuses it until Type is set again. Internal,
			/// or any unnamed number, falls to NullPlayer. For example, a stored type of 3 builds a
			/// SimplePlayer from the other-player path, M3U flag and play and enqueue arguments.
			/// </summary>
			public Britero.Player.IMusicPlayer GetPlayer () {
				if (m_Player == null) {
					switch (Type) {
					case PlayerType.KbMediaPlayer:
						m_Player = new Britero.Player.External.KbMPlayer ();
						break;
					case PlayerType.Winamp2:
						m_Player = new Britero.Player.External.Winamp2 (WinampPath);
						break;
					case PlayerType.Other:
						m_Player = new Britero.Player.External.SimplePlayer (
							OtherPlayerPath,
							OtherPlayerUseM3uPlaylist,
							OtherPlayerPlayArg,
							OtherPlayerEnqueueArg
							);	
						break;
					default:
						m_Player = new Britero.Player.NullPlayer ();
						break;
					}
				}
				return m_Player;
			}
		}
		#endregion
	}
}
