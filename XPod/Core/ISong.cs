using System;

using Britero.Lib.Mp3.Info;
using Britero.Lib.Mp3.Info.Mpeg;


namespace XPod.Core
{
	/// <summary>
	/// iPod 内の曲を表現します。
	/// </summary>
	public interface ISong : IXPodDbItem
	{
		#region メソッド

		/// <summary>
		/// この曲に対する 曲参照オブジェクトを作成します。
		/// </summary>
		/// <returns>この曲に対する 曲参照。</returns>
		SongRef CreateReference();
		/// <summary>
		/// タグをまだスキャンしていなければスキャンし、DataBase にマスターを更新します。
		/// </summary>
		/// <param name="force">
		/// <para>過去にスキャン済みであっても再スキャンする場合は true、 それ以外は false。</para>
		/// </param>
		void RescanTags(bool force);
		/// <summary>
		/// タグをまだスキャンしていなければスキャンし、DataBase にマスターを更新します。
		/// </summary>
		/// <param name="force">
		/// <para>過去にスキャン済みであっても再スキャンする場合は true、 それ以外は false。</para>
		/// </param>
		/// <param name="filename">
		/// <para>ソングをスキャンすべき実際のファイル。</para>
		/// <para>指定したパスからローカルファイルを取得します。</para>
		/// <para><see cref="IPodFilename"/> プロパティから取得される
		/// ローカルファイルが目的の曲ではない場合に使用します。</para>
		/// </param>
		void RescanTags(bool force, string filename);

		#endregion


		#region プロパティ

		/// <summary>
		/// オリジナルソングを取得します。
		/// このソングがオリジナルならば自分を返します。
		/// </summary>
		Song Referent { get; }


		/// <summary>
		/// ジャンルの名前を取得または設定します。
		/// </summary>
		string Genre { get; set; }
		/// <summary>
		/// アーティストの名前を取得または設定します。
		/// </summary>
		string Artist { get; set; }
		/// <summary>
		/// アルバムの名前を取得または設定します。
		/// </summary>
		string Album { get; set; }
		/// <summary>
		/// 曲番号を取得または設定します。
		/// </summary>
		int TrackNumber { get; set; }
		/// <summary>
		/// 曲のタイトルを取得または設定します。
		/// </summary>
		string Title { get; set; }
		/// <summary>
		/// この曲の作曲者の名前を取得または設定します。
		/// </summary>
		string Composer { get; set; }
		/// <summary>
		/// 作曲された年を取得または設定します。
		/// </summary>
		int Year { get; set; }
		/// <summary>
		/// iTunesDb に記録されているファイル名を取得します。
		/// スラッシュ (/) はコロン (:) に変換しています。
		/// </summary>
		string IPodFilename { get; }
		/// <summary>
		/// iTunesDb に記録されているファイル名を取得します。
		/// コロン (:) はスラッシュ (/) に変換しています。
		/// </summary>
		string IPodFilenameSlash { get;}
		/// <summary>
		/// 曲の実データファイルが置いてあるディレクトリまでのフルパスを
		/// 取得します。
		/// </summary>
		string IPodFilenameFullPath { get; }
		/// <summary>
		/// 曲の実データファイル名から拡張子を除いた文字列を取得します。
		/// </summary>
		string IPodFilenameWithoutExtension { get; }
		/// <summary>
		/// iPod に転送される前のファイルが存在しているパスを取得します。
		/// </summary>
		/// <remarks>
		/// <para>null 参照を取得する可能性があるので、使用する場合は Null チェックをしてください。</para>
		/// </remarks>
		string LocalFilename { get; }

		/// <summary>
		/// データファイルのフォーマットの名前を取得します。
		/// </summary>
		string FileType { get; }
		/// <summary>
		/// データの送信レートを取得します。
		/// </summary>
		int BitRate { get; }
		/// <summary>
		/// 再生時間をミリ秒で取得します。
		/// </summary>
		int DurationInMilliSeconds { get; }
		/// <summary>
		/// 作成した年月日を取得します。
		/// </summary>
		DateTime FileDate { get; }
		/// <summary>
		/// データの大きさをバイトで取得します。
		/// </summary>
		int FileSize { get; }

		/// <summary>
		/// 圧縮データ部分の CRC32 値を取得します。
		/// </summary>
		/// <remarks>
		/// MPEG でない場合はゼロを返します。
		/// </remarks>
		long MpegDataCRC32 { get; }
		/// <summary>
		/// MPEG 周波数を取得します。
		/// </summary>
		/// <remarks>
		/// MPEG でない場合はゼロを返します。
		/// </remarks>
		float MpegFrequency { get; }
		/// <summary>
		/// 圧縮データに対するフレームの数を取得します。
		/// </summary>
		/// <remarks>
		/// MPEG でない場合はゼロを返します。
		/// </remarks>
		int MpegFrameCount { get; }
		/// <summary>
		/// MPEG バージョンを取得します。
		/// </summary>
		/// <remarks>
		/// MPEG でない場合はマイナスの値を返します。
		/// </remarks>
		MpegVersion MpegVersion { get; }
		/// <summary>
		/// MPEG 符号化規格を取得します。
		/// </summary>
		/// <remarks>
		/// MPEG でない場合はゼロを返します。
		/// </remarks>
		int MpegAudioLayer { get; }
		/// <summary>
		/// MPEG 音源数を取得します。
		/// </summary>
		/// <remarks>
		/// MPEG でない場合は Invalid を返します。
		/// </remarks>
		MpegChannels MpegChannels { get; }
		/// <summary>
		/// ファイル先頭からフレームの圧縮データまでのオフセット値を取得します。
		/// </summary>
		/// <remarks>
		/// MPEG でない場合はマイナスの値を返します。
		/// </remarks>
		int MpegFramesFileOffset { get; }
		/// <summary>
		/// 「符号化データ領域」のバイト数を取得します。
		/// </summary>
		/// <remarks>
		/// MPEG でない場合はマイナスの値を返します。
		/// </remarks>
		int MpegDataSize { get; }
		/// <summary>
		/// ファイルの状態を取得します。
		/// </summary>
		SongFileState FileState { get; }
		/// <summary>
		/// IMp3Info インスタンスを取得します。
		/// </summary>
		/// <remarks>
		/// スキャンを行っていない場合は null を返します。<see cref="RescanTags(bool)" /> また、 null 参照を取得する可能性があるので、
		/// 使用する場合は Null チェックをしてください。
		/// </remarks>
		IMp3Info Mp3Info { get; }

		#endregion
	}

	/// <summary>
	/// 曲の状態を表す列挙型です。
	/// </summary>
	public enum SongFileState
	{
		/// <summary>
		/// 問題なし
		/// </summary>
		OK,
		/// <summary>
		/// ファイルが見つからない。
		/// </summary>
		FileNotFound,
		/// <summary>
		/// MP3 として不正
		/// </summary>
		UnknownFormat
	}
}
