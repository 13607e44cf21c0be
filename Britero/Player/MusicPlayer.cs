using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.IO;
using Britero.Lib;




namespace Britero.Player
{

/// <summary>
/// 再生プレイヤを表すインターフェイスです。
/// </summary>
public interface IMusicPlayer : IDisposable {

  // ###########################################################################
  /// <summary>
  /// プレイヤを起動します。
  /// </summary>
  void Open();

  /// <summary>
  /// プレイヤが起動しているかどうかを取得します。
  /// </summary>
  bool IsOpen { get; }

  // ###########################################################################
  /// <summary>
  /// 再生をサポートしているかどうかを取得します。
  /// </summary>
  bool CanPlay { get; }

  /// <summary>
  /// 再生の停止をサポートしているかどうかを取得します。
  /// </summary>
  bool CanStop { get; }

  /// <summary>
  /// 再生の一時停止をサポートしているかどうかを取得します。
  /// </summary>
  bool CanPause { get; }

  /// <summary>
  /// 次の音楽へのスキップをサポートしているかどうかを取得します。
  /// </summary>
  bool CanNext { get; }

  /// <summary>
  /// 前の音楽へのスキップをサポートしているかどうかを取得します。
  /// </summary>
  bool CanPrevious { get; }

  /// <summary>
  /// 指定ファイルの再生（再生リストを置き換える）をサポートしているかどうかを取得します。
  /// </summary>
  bool CanPlayFile { get; }

  /// <summary>
  /// 指定ファイルの追加（再生リストを変えない）をサポートしているかどうかを取得します。
  /// </summary>
  bool CanEnqueueFile { get; }

  /// <summary>
  /// 指定ファイル列の再生（再生リストを置き換える）をサポートしているかどうかを取得します。
  /// </summary>
  bool CanPlayFiles { get; }

  /// <summary>
  /// 指定ファイル列の追加（再生リストを変えない）をサポートしているかどうかを取得します。
  /// </summary>
  bool CanEnqueueFiles { get; }

  /// <summary>
  /// 再生リストの内容のファイル名の一覧の取得をサポートしているかどうかを取得します。
  /// </summary>
  bool CanGetMusicFiles { get; }

  /// <summary>
  /// 現在再生されている音楽ファイルのファイル名の取得をサポートしているかどうかを取得します。
  /// </summary>
  bool CanGetCurrentMusicFile { get; }

  /// <summary>
  /// 音楽ファイルの情報（タグ）の編集をサポートしているかどうかを取得します。
  /// </summary>
  bool CanEditFilesTag { get; }

  /// <summary>
  /// 再生リストの内容を消去をサポートしているかどうかを取得します。
  /// </summary>
  bool CanClearList { get; }

  /// <summary>
  /// 再生リストの内容を消去します。
  /// </summary>
  void ClearList();

  /// <summary>
  /// 音楽を再生をします。
  /// </summary>
  void Play();

  /// <summary>
  /// 音楽の再生を停止します。
  /// </summary>
  void Stop();

  /// <summary>
  /// 音楽の再生を一時停止します。
  /// </summary>
  void Pause();

  /// <summary>
  /// 次の音楽を再生をします。
  /// 再生リスト中のカレント音楽の後の音楽を再生します。
  /// </summary>
  void Next();

  /// <summary>
  /// 前の音楽を再生をします。
  /// 再生リスト中のカレント音楽の前の音楽を再生します。
  /// </summary>
  void Previous();

  /// <summary>
  /// 指定ファイルを再生をします。
  /// （再生リストを置き換えます。）
  /// </summary>
  /// <param name="filename">再生するファイル</param>
  void PlayFile(string filename);

  /// <summary>
  /// 指定ファイルを再生に追加します。
  /// （再生リストの末尾に追加します。）
  /// </summary>
  /// <param name="filename">追加するファイル</param>
  void EnqueueFile(string filename);

  /// <summary>
  /// 指定ファイル列を再生をします。
  /// （再生リストを置き換えます。）
  /// </summary>
  /// <param name="filenames">再生するファイル。</param>
  void PlayFiles(string[] filenames);

  /// <summary>
  /// 指定ファイル列を再生に追加します。
  /// （再生リストの末尾に追加します。）
  /// </summary>
  /// <param name="filenames">ファイル列</param>
  void EnqueueFiles(string[] filenames);

  /// <summary>
  /// 指定ファイルの情報（タグ）を編集します。
  /// </summary>
  /// <param name="filenames">対象ファイル列</param>
  void EditFilesTag(string[] filenames);

  /// <summary>
  /// 再生リストの内容のファイル名の一覧を取得します。
  /// </summary>
  string[] GetMusicFiles();

  /// <summary>
  /// 現在再生されている音楽のファイル名を取得します。
  /// </summary>
  string GetCurrentMusicFile();
}




/// <summary>
/// 音楽プレイヤです。
/// </summary>
public abstract class MusicPlayerBase : IMusicPlayer {

  /// <summary>
  /// Every temp playlist goes to this one fixed name in the temp folder, so each call overwrites
  /// the previous list. A player still reading the old file can see it change underneath it.
  /// </summary>
  private static readonly string TEMP_PLAYLIST_FILENAME = "~kki_temp.m3u";


  /// <summary>
  /// 音楽プレイヤを構築します。
  /// </summary>
  protected MusicPlayerBase() {
  }


  #region プレイヤ オブジェクトのライフ タイム

  // ###########################################################################
  // プレイヤー オブジェクトのライフ タイム
  // ###########################################################################

  /// <summary>
  /// プレイヤを起動します。
  /// </summary>
  public abstract void Open();

  /// <summary>
  /// プレイヤが起動しているかどうかを取得します。
  /// </summary>
  public abstract bool IsOpen { get; }

  /// <summary>
  /// プレイヤの使用を終了します。
  /// </summary>
  public void Dispose() {
    // Dispose(true) runs before SuppressFinalize, so the finalizer is cancelled only after release
    // has run. Calling Close twice calls Dispose(bool) twice, so overrides must tolerate a
    // repeated call.
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// プレイヤの使用を終了します。
  /// </summary>
  /// <param name="disposing">Dispose から呼ばれた場合は true</param>
  protected virtual void Dispose(bool disposing) {
  }
  
  /// <summary>
  /// プレイヤを解放します。
  /// </summary>
  ~MusicPlayerBase() {
    // Dispose(false) だと、CLR を使っている別のオブジェクトの状態がすでに参照できないため、
    // 
    // The application domain in which the unmanaged resource was created has been unloaded.
    // と表示されることがあります。
    this.Dispose(false);
  }

  /// <summary>
  /// プレイヤの使用を終了します。
  /// </summary>
  public void Close() {
    // Close is only an alias for Dispose. After Close the object is finished and cannot be
    // reopened.
    this.Dispose();
  }

  #endregion


  #region 機能サポート状態取得メソッド

  // ###########################################################################
  // 機能サポート状態取得メソッド
  // ###########################################################################

  /// <summary>
  /// 再生をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanPlay {
    // All capability flags default to false, and each matching method throws
    // NotSupportedException. A subclass that overrides a method must also override its flag, or
    // callers that check the flag will never call the method.
    get { return false; }
  }

  /// <summary>
  /// 再生の停止をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanStop {
    get { return false; }
  }

  /// <summary>
  /// 再生の一時停止をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanPause {
    get { return false; }
  }

  /// <summary>
  /// 次の音楽へのスキップをサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanNext {
    get { return false; }
  }

  /// <summary>
  /// 前の音楽へのスキップをサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanPrevious {
    get { return false; }
  }

  /// <summary>
  /// 指定ファイルの再生（再生リストを置き換える）をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanPlayFile {
    get { return false; }
  }

  /// <summary>
  /// 指定ファイルの追加（再生リストを変えない）をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanEnqueueFile {
    get { return false; }
  }

  /// <summary>
  /// 再生リストの内容のファイル名の一覧の取得をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanGetMusicFiles {
    get { return false; }
  }

  /// <summary>
  /// 現在再生されている音楽ファイルのファイル名の取得をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanGetCurrentMusicFile {
    get { return false; }
  }

  /// <summary>
  /// 再生リストの内容を消去をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanClearList {
    get { return false; }
  }

  /// <summary>
  /// 指定ファイルの再生（再生リストを置き換え）をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanPlayFiles {
    get { return false; }
  }

  /// <summary>
  /// 指定ファイルの追加（再生リストを変えない）をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanEnqueueFiles {
    get { return false; }
  }

  /// <summary>
  /// 指定ファイルの音楽情報（タグ）の編集をサポートしているかどうかを取得します。
  /// </summary>
  public virtual bool CanEditFilesTag {
    get { return false; }
  }

  #endregion


  #region コマンドメソッド

  // ############################################################################
  // コマンドメソッド
  // ############################################################################

  /// <summary>
  /// 音楽を再生をします。
  /// </summary>
  public virtual void Play() {
    // This throws whenever a subclass leaves it alone. Callers should test CanPlay first and not
    // catch this exception.
    throw new NotSupportedException();
  }

  /// <summary>
  /// 音楽の再生を停止します。
  /// </summary>
  public virtual void Stop() {
    throw new NotSupportedException();
  }

  /// <summary>
  /// 音楽の再生を一時停止します。
  /// </summary>
  public virtual void Pause() {
    throw new NotSupportedException();
  }

  /// <summary>
  /// 次の音楽を再生をします。
  /// 再生リスト中のカレント音楽の後の音楽を再生します。
  /// </summary>
  public virtual void Next() {
    throw new NotSupportedException();
  }

  /// <summary>
  /// 前の音楽を再生をします。
  /// 再生リスト中のカレント音楽の前の音楽を再生します。
  /// </summary>
  public virtual void Previous() {
    throw new NotSupportedException();
  }

  /// <summary>
  /// 再生リストの内容のファイル名の一覧を取得します。
  /// </summary>
  public virtual string[] GetMusicFiles() {
    throw new NotSupportedException();
  }

  /// <summary>
  /// 現在再生されている音楽のファイル名を取得します。
  /// </summary>
  public virtual string GetCurrentMusicFile() {
    throw new NotSupportedException();
  }

  /// <summary>
  /// 再生リストの内容を消去します。
  /// </summary>
  public virtual void ClearList() {
    throw new NotSupportedException();
  }

  /// <summary>
  /// 音楽ファイルの情報（タグ）を編集します。
  /// </summary>
  /// <param name="filenames">対象ファイル列</param>
  public virtual void EditFilesTag(string[] filenames) {
    throw new NotSupportedException();
  }

  #endregion


  #region 再生関係

  // ############################################################################
  // 再生関係
  // ############################################################################

  /// <summary>
  /// 指定ファイルを再生をします。
  /// （再生リストを置き換えます。）
  /// </summary>
  /// <param name="filename">再生するファイル</param>
  public virtual void PlayFile(string filename) {
    throw new NotSupportedException();
  }

  /// <summary>
  /// 指定ファイルを再生に追加します。
  /// （再生リストの末尾に追加します。）
  /// </summary>
  /// <param name="filename">追加するファイル</param>
  public virtual void EnqueueFile(string filename) {
    throw new NotSupportedException();
  }

  /// <summary>
  /// 指定ファイル列を再生をします。
  /// （再生リストを置き換えます。）
  /// </summary>
  /// <param name="filenames">再生するファイル。</param>
  public virtual void PlayFiles(string[] filenames) {
    throw new NotSupportedException();
  }

  /// <summary>
  /// 指定ファイル列を再生に追加します。
  /// （再生リストの末尾に追加します。）
  /// </summary>
  /// <param name="filenames">ファイル列</param>
  public virtual void EnqueueFiles(string[] filenames) {
    throw new NotSupportedException();
  }

  #endregion


  #region サブクラス専用メソッド

  // ############################################################################
  // サブクラス専用メソッド
  // ############################################################################


  /// <summary>
  /// 引数付きプロセスの実行を容易にします。
  /// </summary>
  /// <param name="command">プログラムのパス</param>
  /// <param name="arg">コマンドライン</param>
  protected static void Execute(string command, string arg) {
    // Both arguments are required. An empty arg is allowed and starts the program with no
    // arguments.
    if( command == null )  throw EF.ArgumentNullException("command");
    if( arg == null )      throw EF.ArgumentNullException("arg");

    Process process = new Process();
    process.StartInfo = new ProcessStartInfo(command, arg);
    try {
      // Start can fail on a missing file or an over-long command line. The catch below adds a hint
      // for those two cases and keeps the original exception as the inner exception.
      process.Start();
    }
    catch(Exception e) {
      process.Dispose();
      string message = "";
      // The missing-file check comes first, so a Win32Exception caused by a missing file is not
      // reported as an over-long argument.
      if( !File.Exists(command) )         message = "ファイルが見つかりません。";
      else if( e is Win32Exception ) message = "引数が長すぎる可能性があります。";
      throw new PlayerException("アプリケーション '" + command + "' を起動できません。" + message + "\n" + e.Message, e);
    }
    // Waits for the started program to reach an idle input state before returning, so a following
    // IsOpen check can see its window or mutex. This can throw if the program has no message loop.
    try {
      process.WaitForInputIdle();
    }
    finally {
      process.Dispose();
    }
  }


  /// <summary>
  /// ファイルの並びを引数として引数付きプロセスの実行を容易にします。
  /// </summary>
  /// <param name="command">プログラムのパス</param>
  /// <param name="arg">オプション</param>
  /// <param name="filenames">ファイル列</param>
  /// <param name="useM3u">m3u プレイリストを使う場合は true</param>
  protected static void Execute(string command, string arg, string[] filenames, bool useM3u) {
    if( command == null )   throw EF.ArgumentNullException("command");
    if( filenames == null ) throw EF.ArgumentNullException("filenames");

    // 引数を準備する。(順序は固定)
    StringBuilder sb = new StringBuilder();
    // The option comes before the file list, separated by one space. A null or empty option adds
    // nothing, so no leading space is written.
    if( arg != null  &&  arg.Length > 0 ) {
      sb.Append(arg);
      sb.Append(' ');
    }
    if( useM3u ) {
      // The playlist path is quoted because the temp folder path may contain spaces.
      sb.Append('"');
      // With m3u the command line carries a single path however many files there are, which avoids
      // the length limit that MakeFileArgs can hit.
      sb.Append(MakeTempPlaylistM3u(filenames));
      sb.Append('"');
    }
    else {
      sb.Append(MakeFileArgs(filenames));
    }

    // 実行する。
    Execute(command, sb.ToString());
  }


  /// <summary>
  /// ファイルの並びを引数の並びにして返します。
  /// </summary>
  /// <param name="filenames">ファイルの並び</param>
  protected static string MakeFileArgs(string[] filenames) {
    if( filenames == null ) throw EF.ArgumentNullException("filenames");

    // クオートの "" 2文字、空白1文字 計3文字を足しておく。
    int size = 0;
    // The 3 is two quotes plus one separator. For example, files "a.mp3" and "bc.ogg" give
    // (3+5)+(3+6)=17, one more than the 16 characters written, because the last file has no
    // trailing space. A null element throws NullReferenceException here.
    foreach( string filename in filenames ) size += 3 + filename.Length;
    StringBuilder sb = new StringBuilder(size);
    for( int i = 0; i < filenames.Length; i++ ) {
      // Each name is wrapped in quotes but not escaped, so a name that contains a double quote
      // breaks the argument split.
      if( i > 0 ) sb.Append(' ');
      sb.Append('"');
      sb.Append(filenames[i]);
      sb.Append('"');
    }
    return sb.ToString();
  }


  /// <summary>
  /// テンポラリなプレイリストを作成します。
  /// </summary>
  /// <param name="filenames">プレイリスト化するファイル名</param>
  /// <returns>作成したテンポラリなプレイリストのファイル名</returns>
  /// <remarks>
  /// m3u 形式
  /// Unicode が使えない。(M3U8 なら使えるがまだ未対応)
  /// </remarks>
  protected static string MakeTempPlaylistM3u(string[] filenames) {
    if( filenames == null ) throw EF.ArgumentNullException("filenames");
    string temp = Path.Combine(Path.GetTempPath(), TEMP_PLAYLIST_FILENAME);
    // Encoding.Default is the system ANSI code page, so characters outside it cannot be written
    // faithfully to the playlist. The false argument overwrites any existing file.
    using( TextWriter tw = new StreamWriter(temp, false, Encoding.Default) ) {
      foreach( string filename in filenames ) {
        // Null entries are skipped, so the playlist can have fewer lines than the array. An empty
        // array produces an empty playlist.
        if( filename != null ) tw.WriteLine(filename);
      }
    }
    return temp;
  }

  #endregion

}



}
