namespace XPod.Core
{
	/// <summary>
	/// 曲に関するイベントを処理するメソッドを表します。
	/// </summary>
	public delegate void XPodSongEventHandler(object sender, XPodSongEventArgs e);

	/// <summary>
	/// XPodSongEventHandler のイベントデータを提供します。
	/// </summary>
	public class XPodSongEventArgs : System.EventArgs
	{
		Song m_Song;

		/// <summary>
		/// 曲を取得します。
		/// </summary>
		public Song Song
		{
			get
			{
				return m_Song;
			}
		}

		/// <summary>
		/// XPodSongEventArgs の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="song">XPodSongEventHandler に渡す曲。</param>
		public XPodSongEventArgs(Song song)
		{
			// The song is stored as passed, null included, and is read-only afterwards.
			m_Song = song;
		}
	}
}
