namespace XPod.Core.ITunesDb
{
	/// <summary>
	/// MHPL のリストの種類を表す列挙子です。
	/// </summary>
	public enum PlayListAttribute
	{
		/// <summary>
		/// 通常のプレイリスト
		/// </summary>
		Normal = 2,
		/// <summary>
		/// MusicLibrary
		/// </summary>
		Special = 1
	}

	/// <summary>
	/// 曲アイテム属性の名前を表す列挙子です。
	/// </summary>
	public enum AttributeType
	{
		/// <summary>
		/// 不明
		/// </summary>
		Unknown0		= 0,
		/// <summary>
		/// タイトル
		/// </summary>
		Title		= 1,
		/// <summary>
		/// ファイル名
		/// </summary>
		Filename		= 2,
		/// <summary>
		/// アルバム名
		/// </summary>
		Album		= 3,
		/// <summary>
		/// アーティスト名
		/// </summary>
		Artist		= 4,
		/// <summary>
		/// ジャンル名
		/// </summary>
		Genre		= 5,
		/// <summary>
		/// ファイルタイプ
		/// </summary>
		FileType		= 6,
		/// <summary>
		/// イコライザー設定
		/// </summary>
		EqualizerSetting	= 7,
		/// <summary>
		/// コメント
		/// </summary>
		Comment		= 8,
		/// <summary>
		/// コンポーザー
		/// </summary>
		Composer		=12,
		/// <summary>
		/// 不明
		/// </summary>
		Unknown100	= 100
	}

	/// <summary>
	/// MHIT リストの種類を表す列挙子です。
	/// </summary>
	public enum ListType
	{
		/// <summary>
		/// ソングリスト
		/// </summary>
		SongList	= 1,
		/// <summary>
		/// プレイリスト
		/// </summary>
		PlayList	= 2
	}
}
