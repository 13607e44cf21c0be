namespace XPod.Core
{
	/// <summary>
	/// 進行状況を通知するイベントを処理するメソッドを表します。
	/// </summary>
	public delegate void XPodProgressEventHandler(object sender, XPodProgressEventArgs e);

	/// <summary>
	/// XPodProgressEventHandler のイベントデータを提供します。
	/// </summary>
	public class XPodProgressEventArgs : System.EventArgs
	{
		/// <summary>
		/// 既定のインスタンスです。
		/// </summary>
		public static readonly XPodProgressEventArgs Empty = new XPodProgressEventArgs("");

		/// <summary>
		/// Both status halves start empty and never hold null, so Status can concatenate and test
		/// Length without null checks.
		/// </summary>
		string m_Status1 = "";
		string m_Status2 = "";
		int m_Position = 0;
		int m_Total = 0;

		/// <summary>
		/// 状況文字列を取得します。
		/// </summary>
		public string Status
		{
			get
			{
				string r = this.Status1;
				// The separating space is added only when the second half is non-empty, e.g.
				// "Artist" + "Title" gives "Artist Title", while "Artist" alone stays "Artist".
				if(this.Status2.Length>0)
				{
					r += " " + this.Status2;
				}
				return r;
			}

		}
		/// <summary>
		/// 状況文字列の前半分を取得または設定します。
		/// </summary>
		/// <remarks>
		/// <para>状況文字列の前半分には通常では「アーティスト名」などを入力します。</para>
		/// <para>null を指定すると、それは、長さゼロの文字列に置き換えられます。</para>
		/// </remarks>
		public string Status1
		{
			get
			{
				return m_Status1;
			}
			set
			{
				m_Status1 = value==null ? "":value;
			}
		}
		/// <summary>
		/// 状況文字列の後半分を取得または設定します。
		/// </summary>
		/// <remarks>
		/// <para>状況文字列の後半分には通常では「曲名」などを入力します。</para>
		/// <para>null を指定すると、それは、長さゼロの文字列に置き換えられます。</para>
		/// </remarks>
		public string Status2
		{
			get
			{
				return m_Status2;
			}
			set
			{
				m_Status2 = value==null ? "":value;
			}
		}
		/// <summary>
		/// 状況文字列が設定された時の、全処理回数に対する処理の進行状況を
		/// ゼロ以上 Total 未満の値で取得または設定します。
		/// </summary>
		/// <remarks>
		/// <para>Total プロパティに負の値が設定されていると、このプロパティは無視されます。</para>
		/// </remarks>
		public int Position
		{
			get
			{
				return m_Position;
			}
			// No range check is made here; staying at zero or above and below Total is left to the
			// caller.
			set
			{
				m_Position = value;
			}
		}
		/// <summary>
		/// 全処理回数を取得または設定します。
		/// </summary>
		/// <remarks>
		/// <para>全処理回数が負の場合、プログレスバーは更新されません。</para>
		/// </remarks>
		public int Total
		{
			get
			{
				return m_Total;
			}
			// A negative value is stored as given and serves as the signal to leave the progress
			// bar untouched.
			set
			{
				m_Total = value;
			}
		}

		/// <summary>
		/// XPodProgressEventArgs の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="s1">状況文字列。</param>
		public XPodProgressEventArgs(string s1)
		{
			m_Status1 = s1!=null ? s1:"";
		}
	}
}
