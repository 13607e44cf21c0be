using System;

namespace Britero.MPlayer {
    /// <summary>
    /// 音楽プレイヤーを抽象化したインターフェイス
    /// </summary>
    public interface IMusicPlayer {

        /// <summary>
        /// プレイヤーを開く
        /// </summary>
        void Open();

        /// <summary>
        /// プレイヤーが開かれているかどうか取得する
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// 再生可能かどうか取得する
        /// 再生がサポートされている場合は、Trueを返します。該当操作をサポートする場合はかならずTrueを返さなくてはいけません。
        /// </summary>
        bool CanPlay { get; }

        /// <summary>
        /// 停止可能かどうか取得する
        /// 停止操作がサポートされている場合は、Trueを返します。該当操作をサポートする場合はかならずTrueを返さなくてはいけません。
        /// </summary>
        bool CanStop { get; }

        /// <summary>
        /// 一時停止可能かどうか取得する
        /// 一時停止操作がサポートされている場合は、Trueを返します。該当操作をサポートする場合はかならずTrueを返さなくてはいけません。
        /// </summary>
        bool CanPause { get; }

        /// <summary>
        /// 次の曲に進めるかどうか取得する
        /// 次に進む操作がサポートされている場合は、Trueを返します。該当操作をサポートする場合はかならずTrueを返さなくてはいけません。
        /// </summary>
        bool CanNext { get; }

        /// <summary>
        /// 前の曲に戻れるかどうか取得する
        /// 前に戻れる操作がサポートされている場合は、Trueを返します。該当操作をサポートする場合はかならずTrueを返さなくてはいけません。
        /// </summary>
        bool CanPrevious { get; }

        /// <summary>
        /// ファイルを直接再生できるかどうか取得する
        /// ファイルを直接再生がサポートされている場合は、Trueを返します。該当操作をサポートする場合はかならずTrueを返さなくてはいけません。
        /// </summary>
        bool CanPlayFile { get; }

        /// <summary>
        /// ファイルを直接プレイリストに入れられるかどうか取得する
        /// ファイルを直接プレイリストに入れる操作がサポートされている場合は、Trueを返します。該当操作をサポートする場合はかならずTrueを返さなくてはいけません。
        /// </summary>
        bool CanEnqueueFile { get; }

        /// <summary>
        /// プレイリスト内にある音楽ファイルのリストを取得できるかどうか取得する
        /// 音楽ファイルのリストを取得する操作がサポートされている場合は、Trueを返します。該当操作をサポートする場合はかならずTrueを返さなくてはいけません。
        /// </summary>
        bool CanGetMusicFiles { get; }

        /// <summary>
        /// 現在再生中の音楽ファイルを取得可能かどうか取得する
        /// 再生中音楽ファイルを取得する操作がサポートされている場合は、Trueを返します。該当操作をサポートする場合はかならずTrueを返さなくてはいけません。
        /// </summary>
        bool CanGetCurrentMusicFile { get; }

        /// <summary>
        /// 再生する
        /// </summary>
        /// <exception cref="NotSupportedException">再生がサポートされていないときにスローされます</exception>
        void Play();

        /// <summary>
        /// 停止する
        /// </summary>
        /// <exception cref="NotSupportedException">停止がサポートされていないときにスローされます</exception>
        void Stop();

        /// <summary>
        /// 一時停止する
        /// </summary>
        /// <exception cref="NotSupportedException">一時停止がサポートされていないときにスローされます</exception>
        void Pause();

        /// <summary>
        /// 次の曲にすすめる
        /// </summary>
        /// <exception cref="NotSupportedException">次に進むがサポートされていないときにスローされます</exception>
        void Next();

        /// <summary>
        /// 前の曲に戻る
        /// </summary>
        /// <exception cref="NotSupportedException">前に戻るがサポートされていないときにスローされます</exception>
        void Previous();

        /// <summary>
        /// ファイルを直接再生する
        /// </summary>
        /// <param name="filename">再生するファイル名</param>
        /// <exception cref="NotSupportedException">ファイルを直接再生がサポートされていないときにスローされます</exception>
        void PlayFile(string filename);

        /// <summary>
        /// ファイルを直接プレイリストに入れる
        /// </summary>
        /// <param name="filename">プレイリストに入れるファイル名</param>
        /// <exception cref="NotSupportedException">ファイルを直接再生がサポートされていないときにスローされます</exception>
        void EnqueueFile(string filename);

        /// <summary>
        /// プレイリストに登録されている音楽データを列挙する
        /// </summary>
        /// <returns>列挙子</returns>
        string[] GetMusicFiles();

        /// <summary>
        /// 現在再生中の音楽データを取得する
        /// </summary>
        /// <returns>現在再生中の音楽データ</returns>
        string GetCurrentMusicFile();
    }
}
