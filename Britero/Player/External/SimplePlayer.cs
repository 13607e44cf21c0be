using System;
using Britero.Lib;




namespace Britero.Player.External
{


/// <summary>
/// 簡易プレイヤです。外部プレイヤに対してコマンドラインの第一引数にオプション
/// を渡します。
/// </summary>
public class SimplePlayer : MusicPlayerBase {

  private string m_ExePath;
  private bool m_UseM3uPlaylist;
  private string m_PlayArg;
  private string m_EnqueueArg;


  /// <summary>
  /// 簡易プレイヤを構築します。
  /// </summary>
  public SimplePlayer(string exePath, bool useM3uPlaylist, string playArg, string enqueueArg) {
    if( exePath == null ) throw EF.ArgumentNullException("exePath");
    m_ExePath      = exePath;
    m_UseM3uPlaylist = useM3uPlaylist;
    m_PlayArg      = playArg;
    m_EnqueueArg   = enqueueArg;
  }


  /// <summary>
  /// プレイヤを起動します。
  /// </summary>
  public override void Open() {
  }

  /// <summary>
  /// プレイヤが起動しているかどうかを取得します。
  /// </summary>
  public override bool IsOpen {
    get { return true; }
  }


  /// <summary>
  /// 指定ファイルの再生（再生リストを置き換える）をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanPlayFile {
    // A null option means the feature is unsupported, while an empty string is supported and sends
    // no option.
    get { return m_PlayArg != null; }
  }

  /// <summary>
  /// 指定ファイルの追加（再生リストを変えない）をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanEnqueueFile {
    get { return m_EnqueueArg != null; }
  }

  /// <summary>
  /// 指定ファイルの再生（再生リストを置き換え）をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanPlayFiles {
    // Multi-file support follows single-file support, because both go through the same command
    // line.
    get { return this.CanPlayFile; }
  }

  /// <summary>
  /// 指定ファイルの追加（再生リストを変えない）をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanEnqueueFiles {
    get { return this.CanEnqueueFile; }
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
    SendFiles(filenames, m_PlayArg);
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
    // Has no null check of its own. A null array is still rejected by Execute with an
    // ArgumentNullException.
    this.SendFiles(filenames, m_EnqueueArg);
  }


  /// <summary>
  /// 外部プレイヤにファイルを送信します。
  /// （ファイル指定の前に、オプションを挿入します。）
  /// </summary>
  protected void SendFiles(string[] filenames, string option) {
    // Every call starts a new process of the configured program, because Open does nothing for
    // this class.
    Execute(m_ExePath, option, filenames, m_UseM3uPlaylist);
  }

}


}
