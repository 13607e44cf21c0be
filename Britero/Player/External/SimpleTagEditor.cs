using System;
using Britero.Lib;




namespace Britero.Player.External
{


/// <summary>
/// タグ編集ソフトを起動するだけのプレイヤ。
/// </summary>
public class SimpleTagEditor : MusicPlayerBase {

  private string m_ExePath;
  private bool m_UseM3uPlaylist;

  /// <summary>
  /// プレイヤを作成します。
  /// </summary>
  /// <param name="exePath">実行ファイルのパス</param>
  /// <param name="useM3uPlaylist">m3u プレイリストを使う場合は true</param>
  public SimpleTagEditor(string exePath, bool useM3uPlaylist) {
    if( exePath == null ) throw EF.ArgumentNullException("exePath");
    m_ExePath         = exePath;
    m_UseM3uPlaylist  = useM3uPlaylist;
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
  /// タグ編集をサポートしています。
  /// </summary>
  public override bool CanEditFilesTag {
    get { return true; }
  }




  /// <summary>
  /// 外部プレイヤにファイルを送信します。
  /// </summary>
  /// <param name="filenames">タグ編集ファイル</param>
  public override void EditFilesTag(string[] filenames) {
    if( filenames == null ) throw EF.ArgumentNullException("filenames");
    SendFiles(filenames);
  }


  /// <summary>
  /// 外部プレイヤにファイルを送信します。
  /// </summary>
  /// <param name="filenames">送信するファイル</param>
  protected void SendFiles(string[] filenames) {
    // No option is passed, so the editor gets only the file paths or the temp playlist path.
    Execute(m_ExePath, "", filenames, m_UseM3uPlaylist);
  }


}


}
