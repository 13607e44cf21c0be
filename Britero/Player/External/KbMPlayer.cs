using System;
using System.Threading;
using Microsoft.Win32;
using Britero.Lib;
using Britero.Sipc.Dde;




namespace Britero.Player.External
{


/// <summary>
/// kbMedia Player を管理するプレイヤです。
/// </summary>
public class KbMPlayer : MusicPlayerBase {

  private static readonly string KBM_SERVICE_NAME   = "KbMedia Player";
  private static readonly string KBM_TOPIC_NAME     = "KbMedia Player";
  private static readonly string KBM_MUTEX_NAME     = "KbMedia Player";

  /// <summary>
  /// Each entry is a subkey and value name tried in order. The first non-null string wins. Every
  /// path is opened under HKEY_CURRENT_USER.
  /// </summary>
  private static readonly string[][] EXE_REG_PATHS = {
    new string[]{ @"Software\Kobarin's Soft\KbMIDI Player\SearchPath", "Kbmplay" },
    new string[]{ @"HKEY_CURRENT_USER\Software\Kobarin's Soft\KbMIDI Player\SearchPath", "Kbmplay" },
    new string[]{ @"Software\Kobarin's Soft\KbMedia Player\Path", "Kbmplay" }
  };

  private DdeClient m_DdeClient;


  /// <summary>
  /// kbMedia Player を管理するプレイヤを構築します。
  /// </summary>
  public KbMPlayer() {
    // One DDE client lives for the whole player object and is released in Dispose. A new
    // connection is opened for each command.
    m_DdeClient = new DdeClient();
    m_DdeClient.ServiceName   = KBM_SERVICE_NAME;
  }

  /// <summary>
  /// プレイヤの使用を終了します。
  /// </summary>
  /// <param name="disposing">Dispose から呼ばれた場合は true</param>
  protected override void Dispose(bool disposing) {
    try {
      // The base Dispose runs in finally, so it still runs if releasing the DDE client throws.
      if( m_DdeClient != null ) m_DdeClient.Dispose();
    }
    finally {
      base.Dispose(disposing);
    }
  }



  /// <summary>
  /// プレイヤを起動します。
  /// </summary>
  public override void Open() {
    if( IsOpen ) return;

    // KbMPlay の実行ファイルを探す。
    string exePath = null;
    foreach( string[] exeRegPath in EXE_REG_PATHS ) {
      RegistryKey regKey = null;
      try {
        try {
          // A missing key returns null and a failure to read is ignored, so the loop simply moves
          // on to the next entry.
          regKey = Registry.CurrentUser.OpenSubKey(exeRegPath[0]);
          if( regKey != null ) exePath = regKey.GetValue(exeRegPath[1]) as string;
        }
        catch(Exception) {
          // レジストリが開けない場合。
        }
        // This break runs inside try, so the finally still closes the key before the loop exits.
        if( exePath != null ) break;
      }
      finally {
        if( regKey != null ) regKey.Close();
      }
    }
    // Thrown only after every registry entry has failed to give a path.
    if( exePath == null ) throw new PlayerException("kbMedia Player のパスを取得できませんでした。");

    // 起動する。
    Execute(exePath, "");
    // Even when the process starts, Open fails if the mutex is not yet held after Execute has
    // waited for input idle.
    if( !IsOpen ) throw new PlayerException("kbMedia Player の起動を確認できません。");
  }


  /// <summary>
  /// プレイヤが起動しているかどうかを取得します。
  /// </summary>
  public override bool IsOpen {
    get {
      bool createdNew;
      Mutex mutex = null;
      try {
        // If the mutex is newly created, createdNew is true and the player is not running. The handle
        // is closed at once, so this check never keeps ownership.
        mutex = new Mutex(true, KBM_MUTEX_NAME, out createdNew);
        return !createdNew;
      }
      finally {
        if( mutex != null ) mutex.Close();
      }
    }
  }



  /// <summary>
  /// 再生をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanPlay {
    get { return true; }
  }

  /// <summary>
  /// 再生の停止をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanStop {
    get { return true; }
  }

  /// <summary>
  /// 再生の一時停止をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanPause {
    get { return true; }
  }

  /// <summary>
  /// 次の音楽へのスキップをサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanNext {
    get { return true; }
  }

  /// <summary>
  /// 前の音楽へのスキップをサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanPrevious {
    get { return true; }
  }

  /// <summary>
  /// 指定ファイルの再生（再生リストを置き換える）をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanPlayFile {
    get { return true; }
  }

  /// <summary>
  /// 指定ファイルの追加（再生リストを変えない）をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanEnqueueFile {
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
  public override bool CanEnqueueFiles {
    get { return true; }
  }

  /// <summary>
  /// 再生リストの内容を消去をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanClearList {
    get { return true; }
  }



  /// <summary>
  /// 再生リストの内容を消去します。
  /// </summary>
  public override void ClearList() {
    // Every command calls Open first, so a command can start the player. Open throws if the player
    // cannot be found or started.
    Open();
    using( DdeConnection conn = m_DdeClient.Connect(KBM_TOPIC_NAME) ) {
      conn.Execute("/clear");
    }
  }



  /// <summary>
  /// 音楽を再生をします。
  /// </summary>
  public override void Play() {
    Open();
    using( DdeConnection conn = m_DdeClient.Connect(KBM_TOPIC_NAME) ) {
      conn.Execute("/play");
    }
  }

  /// <summary>
  /// 音楽の再生を停止します。
  /// </summary>
  public override void Stop() {
    Open();
    using( DdeConnection conn = m_DdeClient.Connect(KBM_TOPIC_NAME) ) {
      conn.Execute("/stop");
    }
  }

  /// <summary>
  /// 音楽の再生を一時停止します。
  /// </summary>
  public override void Pause() {
    Open();
    using( DdeConnection conn = m_DdeClient.Connect(KBM_TOPIC_NAME) ) {
      conn.Execute("/pause");
    }
  }

  /// <summary>
  /// 次の音楽を再生をします。
  /// 再生リスト中のカレント音楽の後の音楽を再生します。
  /// </summary>
  public override void Next() {
    Open();
    using( DdeConnection conn = m_DdeClient.Connect(KBM_TOPIC_NAME) ) {
      conn.Execute("/next");
    }
  }

  /// <summary>
  /// 前の音楽を再生をします。
  /// 再生リスト中のカレント音楽の前の音楽を再生します。
  /// </summary>
  public override void Previous() {
    Open();
    using( DdeConnection conn = m_DdeClient.Connect(KBM_TOPIC_NAME) ) {
      conn.Execute("/prev");
    }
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
  /// 指定ファイルを再生に追加します。
  /// （再生リストの末尾に追加します。）
  /// </summary>
  /// <param name="filename">追加するファイル</param>
  public override void EnqueueFile(string filename) {
    if( filename == null ) throw EF.ArgumentNullException("filename");
    EnqueueFiles(new string[]{filename});
  }

  /// <summary>
  /// 指定ファイル列を再生をします。
  /// （再生リストを置き換えます。）
  /// </summary>
  /// <param name="filenames">再生するファイル。</param>
  public override void PlayFiles(string[] filenames) {
    if( filenames == null ) throw EF.ArgumentNullException("filenames");

    Open();              // 見つからない場合は例外。
    // The list is cleared on a separate connection before /play, so replacing the list takes two
    // DDE round trips. If the second one fails, the list is left empty.
    ClearList();         // 再生リストを消去。
    System.Text.StringBuilder sb = new System.Text.StringBuilder();
    sb.Append("/play ");
    // Files go directly in the DDE command string and not in a playlist file, so names are quoted
    // but the length is not limited here.
    sb.Append(MakeFileArgs(filenames)); // 引数を DDE に付けて送る。
    using( DdeConnection conn = m_DdeClient.Connect(KBM_TOPIC_NAME) )
      conn.Execute(sb.ToString());
  }

  /// <summary>
  /// 指定ファイル列を再生に追加します。
  /// （再生リストの末尾に追加します。）
  /// </summary>
  /// <param name="filenames">ファイル列</param>
  public override void EnqueueFiles(string[] filenames) {
    if( filenames == null ) throw EF.ArgumentNullException("filenames");

    Open();              // 見つからない場合は例外。
    System.Text.StringBuilder sb = new System.Text.StringBuilder();
    // Unlike PlayFiles, there is no clear first, so files are added to the current list.
    sb.Append("/np ");
    sb.Append(MakeFileArgs(filenames));// 引数を DDE に付けて送る。
    using( DdeConnection conn = m_DdeClient.Connect(KBM_TOPIC_NAME) )
      conn.Execute(sb.ToString());
  }

}



}
