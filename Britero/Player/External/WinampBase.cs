using System;
using Britero.Lib;
using Britero.Lib.WinUtil;




namespace Britero.Player.External
{


/// <summary>
/// Winamp を制御する MusicPlayerBase
/// </summary>
public abstract class WinampBase : MusicPlayerBase {
  /// <summary>
  /// Winamp の実行ファイルのパス
  /// </summary>
  private string m_WinampPath;

  /// <summary>
  /// Winamp を制御する MusicPlayerBase インスタンスを構築します。
  /// </summary>
  /// <param name="winampPath">Winamp 実行ファイルのパス</param>
  public WinampBase(string winampPath) {
    if( winampPath == null ) throw EF.ArgumentNullException("winampPath");
    m_WinampPath = winampPath;
  }

  /// <summary>
  /// Winamp 実行ファイルのパスを取得します。
  /// </summary>
  protected string WinampPath {
    get { return m_WinampPath; }
  }


  /// <summary>
  /// 指定ファイルの再生（再生リストを置き換える）をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanPlayFile {
    get { return true; }
  }

  /// <summary>
  /// 指定ファイルの再生（再生リストを置き換え）をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanPlayFiles {
    get { return true; }
  }


  /// <summary>
  /// 指定ファイルの追加（再生リストを変えない）をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanEnqueueFile {
    get { return true; }
  }

  /// <summary>
  /// 指定ファイルの追加（再生リストを変えない）をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanEnqueueFiles {
    get { return true; }
  }



  /// <summary>
  /// 指定ファイルを再生をします。
  /// （再生リストを置き換えます。）
  /// </summary>
  /// <param name="filename">再生するファイル</param>
  public override void PlayFile(string filename) {
    if( filename == null ) throw EF.ArgumentNullException("filename");
    PlayFiles(new string[]{filename});
  }
  
  /// <summary>
  /// 指定ファイル列を再生をします。
  /// （再生リストを置き換えます。）
  /// </summary>
  /// <param name="filenames">再生するファイル。</param>
  public override void PlayFiles(string[] filenames) {
    if( filenames == null ) throw EF.ArgumentNullException("filenames");
    // Both replace and add always use a temp m3u playlist, so the length of the command line does
    // not depend on how many files are sent.
    this.SendFiles(filenames, "/replace");
  }


  /// <summary>
  /// 指定ファイルを再生に追加します。
  /// （再生リストの末尾に追加します。）
  /// </summary>
  /// <param name="filename">追加するファイル</param>
  public override void EnqueueFile(string filename) {
    if( filename == null ) throw EF.ArgumentNullException("filename");
    EnqueueFiles(new string[]{filename});
  }
  
  /// <summary>
  /// 指定ファイル列を再生に追加します。
  /// （再生リストの末尾に追加します。）
  /// </summary>
  /// <param name="filenames">ファイル列</param>
  public override void EnqueueFiles(string[] filenames) {
    // The null check is left to Execute, which throws ArgumentNullException for a null array.
    this.SendFiles(filenames, "/add");
  }


  /// <summary>
  /// Winamp にファイル列を送信します。
  /// </summary>
  /// <param name="filenames">送信するファイル</param>
  /// <param name="option">Winamp のコマンドラインオプション。"/replace" とか "/add" とか。</param>
  protected void SendFiles(string[] filenames, string option) {
    Execute(this.WinampPath, option, filenames, true);
  }



  /// <summary>
  /// Winamp に引数付きで起動します。
  /// </summary>
  /// <param name="arg">引数</param>
  protected void Execute(string arg) {
    if( arg == null ) throw EF.ArgumentNullException("arg");
    // This passes arg straight to the static two-argument Execute. Winamp2.Open uses it with an
    // empty string to start Winamp with no files.
    Execute(this.WinampPath, arg);
  }


}


}
