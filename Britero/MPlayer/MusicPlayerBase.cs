using System;

namespace Britero.MPlayer {
    /// <summary>
    /// 音楽プレイヤーを抽象化した基本クラス。
    /// 音楽プレイヤーを実装する場合は必ず、このクラスを継承してください。
    /// </summary>
    public abstract class MusicPlayerBase : IMusicPlayer {

        /// <summary>
        /// 音楽プレイヤーを開く
        /// </summary>
        public abstract void Open();

        /// <summary>
        /// プレイヤーが開かれているかどうか取得する
        /// </summary>
        public abstract bool IsOpen { get; }

        /// <summary>
        /// 再生可能かどうか取得する
        /// </summary>
        public virtual bool CanPlay {
            // The Can* answers are false here; a subclass that supports an operation overrides
            // both its Can* property and its method.
            get { return false; }
        }

        /// <summary>
        /// 停止可能かどうか
        /// </summary>
        public virtual bool CanStop {
            get { return false; }
        }

        /// <summary>
        /// 一時停止可能かどうか取得する
        /// </summary>
        public virtual bool CanPause {
            get { return false; }
        }

        /// <summary>
        /// 次の曲に進めるかどうか取得する
        /// </summary>
        public virtual bool CanNext {
            get { return false; }
        }

        /// <summary>
        /// 前の曲に戻れるかどうか取得する
        /// </summary>
        public virtual bool CanPrevious {
            get { return false; }
        }

        /// <summary>
        /// ファイルを直接再生できるかどうか取得する
        /// </summary>
        public virtual bool CanPlayFile {
            get { return false; }
        }

        /// <summary>
        /// ファイルを直接プレイリストに入れられるかどうか取得する
        /// </summary>
        public virtual bool CanEnqueueFile {
            get { return false; }
        }

        /// <summary>
        /// プレイリスト内にある音楽ファイルのリストを取得可能かどうか取得する
        /// </summary>
        public virtual bool CanGetMusicFiles {
            get { return false; }
        }

        /// <summary>
        /// 現在再生中の音楽ファイルを取得可能かどうか取得する
        /// </summary>
        public virtual bool CanGetCurrentMusicFile {
            get { return false; }
        }

        /// <summary>
        /// 再生する
        /// </summary>
        /// <exception cref="NotSupportedException">再生がサポートされていない時にスローされます</exception>
        public virtual void Play() {
            // This always throws, which matches CanPlay returning false. A caller is expected to
            // check the Can* property before calling.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 停止する
        /// </summary>
        /// <exception cref="NotSupportedException">停止がサポートされていない時にスローされます</exception>
        public virtual void Stop() {
            // This always throws, in line with CanStop returning false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 一時停止する
        /// </summary>
        /// <exception cref="NotSupportedException">一時停止がサポートされていない時にスローされます</exception>
        public virtual void Pause() {
            // This always throws, in line with CanPause returning false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 次の曲にすすめる
        /// </summary>
        /// <exception cref="NotSupportedException">次に進むがサポートされていない時にスローされます</exception>
        public virtual void Next() {
            // This always throws, in line with CanNext returning false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 前の曲に戻る
        /// </summary>
        /// <exception cref="NotSupportedException">前に戻るがサポートされていない時にスローされます</exception>
        public virtual void Previous() {
            // This always throws, in line with CanPrevious returning false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// ファイルを直接再生する
        /// </summary>
        /// <param name="filename">再生するファイル名</param>
        /// <exception cref="NotSupportedException">ファイルを直接再生がサポートされていない時にスローされます</exception>
        public virtual void PlayFile(string filename) {
            // The file name is never read. The call throws whatever is passed, including null, in
            // line with CanPlayFile returning false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// ファイルを直接プレイリストに入れる
        /// </summary>
        /// <param name="filename">プレイリストに入れるファイル名</param>
        /// <exception cref="NotSupportedException">ファイルを直接再生がサポートされていない時にスローされます</exception>
        public virtual void EnqueueFile(string filename) {
            // The file name is never read. The call throws whatever is passed, in line with
            // CanEnqueueFile returning false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// プレイリストに登録されている音楽データを列挙する
        /// </summary>
        /// <returns>列挙子</returns>
        public virtual string[] GetMusicFiles() {
            // This throws instead of returning an empty array, in line with CanGetMusicFiles
            // returning false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 現在再生中の音楽データを取得する
        /// </summary>
        /// <returns>現在再生中の音楽データ</returns>
        public virtual string GetCurrentMusicFile() {
            // This throws instead of returning null, in line with CanGetCurrentMusicFile returning
            // false.
            throw new NotSupportedException();
        }
    }
}
