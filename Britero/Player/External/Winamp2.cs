/*
 * Controls Winamp by locating its main window by window class name and sending it WM_COMMAND
 * messages whose wParam is a command ID taken from the constants below. Open starts the executable
 * through WinampBase when no such window exists and then checks again for the window. Each
 * transport method calls Open first and then looks the window up again before sending, so the
 * window handle is never stored between calls. Playing or enqueueing files is inherited from
 * WinampBase, which passes options on the command line instead of sending window messages.
 */
using System;
using Britero.Lib;
using Britero.Lib.WinUtil;




namespace Britero.Player.External
{


/// <summary>
/// Winamp を制御する MusicPlayerBase
/// </summary>
public class Winamp2 : WinampBase {
  // Winamp ウインドウのクラス名
  private static readonly string WINAMP_WINDOW_CLASSNAME = "Winamp v1.x";

  // Winamp の WM_COMMAND コマンド ID
  const int Previous_track_button       = 40044;
  const int Next_track_button           = 40048;
  const int Play_button                 = 40045;
  const int Pause_Unpause_button        = 40046;
  const int Stop_button                 = 40047;

  const int Fadeout_and_stop                    = 40147;
  const int Stop_after_current_track            = 40157;
  const int Fast_forward_5_seconds              = 40148;
  const int Fast_rewind_5_seconds               = 40144;
  const int Start_of_playlist                   = 40154;
  const int Go_to_end_of_playlist_              = 40158;
  const int Open_file_dialog                    = 40029;
  const int Open_URL_dialog                     = 40155;
  const int Open_file_info_box                  = 40188;
  const int Set_time_display_mode_to_elapsed    = 40037;
  const int Set_time_display_mode_to_remaining  = 40038;
  const int Toggle_preferences_screen           = 40012;
  const int Open_visualization_options          = 40190;
  const int Open_visualization_plug_in_options  = 40191;
  const int Execute_current_visualization_plug_in = 40192;
  const int Toggle_about_box                    = 40041;
  const int Toggle_title_Autoscrolling          = 40189;
  const int Toggle_always_on_top                = 40019;
  const int Toggle_Windowshade                  = 40064;
  const int Toggle_Playlist_Windowshade         = 40266;
  const int Toggle_doublesize_mode              = 40165;
  const int Toggle_EQ                           = 40036;
  const int Toggle_playlist_editor              = 40040;
  const int Toggle_main_window_visible          = 40258;
  const int Toggle_minibrowser                  = 40298;
  const int Toggle_easymove                     = 40186;
  const int Raise_volume_by_1percent            = 40058;
  const int Lower_volume_by_1percent            = 40059;
  const int Toggle_repeat                       = 40022;
  const int Toggle_shuffle                      = 40023;
  const int Open_jump_to_time_dialog            = 40193;
  const int Open_jump_to_file_dialog            = 40194;
  const int Open_skin_selector                  = 40219;
  const int Configure_current_visualization_plug_in = 40221;
  const int Reload_the_current_skin             = 40291;
  const int Close_Winamp                        = 40001;
  const int Moves_back_10_tracks_in_playlist    = 40197;
  const int Show_the_edit_bookmarks             = 40320;
  const int Adds_current_track_as_a_bookmark    = 40321;
  const int Play_audio_CD                       = 40323;
  const int Load_a_preset_from_EQ               = 40253;
  const int Save_a_preset_to_EQF                = 40254;
  const int Opens_load_presets_dialog           = 40172;
  const int Opens_auto_load_presets_dialog      = 40173;
  const int Load_default_preset                 = 40174;
  const int Opens_save_preset_dialog            = 40175;
  const int Opens_auto_load_save_preset         = 40176;
  const int Opens_delete_preset_dialog          = 40178;
  const int Opens_delete_an_auto_load_preset_dialog = 40180;


  /// <summary>
  /// Winamp を制御する MusicPlayerBase インスタンスを構築します。
  /// </summary>
  /// <param name="winampPath">Winamp 実行ファイルのパス</param>
  public Winamp2(string winampPath) : base(winampPath) {
  }


  #region プレイヤ オブジェクトのライフ タイム

  /// <summary>
  /// プレイヤを起動します。
  /// </summary>
  public override void Open() {
    // Returning early avoids starting a second Winamp process when its window is already present.
    if( this.IsOpen ) return;

    // WinampBase.Execute runs the stored Winamp path with an empty argument, and the shared
    // Execute waits for the new process to reach input idle, so the window check below can see a
    // window created at startup.
    this.Execute("");
    // When no window with the class name exists even after the launch, this throws instead of
    // letting commands be sent to a zero handle.
    if( !this.IsOpen ) throw new PlayerException("Winamp のウインドウを取得できません。");
  }


  /// <summary>
  /// プレイヤが起動しているかどうかを取得します。
  /// </summary>
  public override bool IsOpen {
    // A zero handle means FindWindow found no window of the Winamp class, so the player counts as
    // not running.
    get { return this.GetWinampWindow().Handle != IntPtr.Zero; }
  }


  /// <summary>
  /// Winamp のメインウインドウを取得します。
  /// </summary>
  private Win32Window GetWinampWindow() {
    // The window title argument is null, so only the class name is used in the lookup, and each
    // call searches again rather than using a stored handle.
    return Win32Window.FindWindow(WINAMP_WINDOW_CLASSNAME, null);
  }


  #endregion



  #region 機能サポート状態取得メソッド

  /// <summary>
  /// 再生をサポートしているかどうかを取得します。
  /// </summary>
  public override bool CanPlay {
    // Each of the five transport capabilities returns true because each one maps to a button ID
    // sent by a command method below.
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

  #endregion


  #region コマンドメソッド

  // ############################################################################
  // コマンドメソッド
  // ############################################################################

  /// <summary>
  /// 音楽を再生をします。
  /// </summary>
  public override void Play() {
    // Calling Open first means a command given while Winamp is closed starts it, or throws
    // PlayerException if no window appears.
    this.Open();
    // The command ID is packed into wParam and lParam is zero. The window is looked up again here,
    // so a Winamp started by Open receives the message.
    GetWinampWindow().SendMessage(WinUtil.WM_COMMAND, new IntPtr(Play_button), IntPtr.Zero);
  }

  /// <summary>
  /// 音楽の再生を停止します。
  /// </summary>
  public override void Stop() {
    this.Open();
    // Same order as Play: make sure the window exists, then send the stop button ID.
    GetWinampWindow().SendMessage(WinUtil.WM_COMMAND, new IntPtr(Stop_button), IntPtr.Zero);
  }

  /// <summary>
  /// 音楽の再生を一時停止します。
  /// </summary>
  public override void Pause() {
    this.Open();
    // Only the ID differs from the other commands. The message is sent with the same
    // Open-then-lookup sequence.
    GetWinampWindow().SendMessage(WinUtil.WM_COMMAND, new IntPtr(Pause_Unpause_button), IntPtr.Zero);
  }

  /// <summary>
  /// 前の音楽を再生をします。
  /// 再生リスト中のカレント音楽の前の音楽を再生します。
  /// </summary>
  public override void Previous() {
    this.Open();
    // Sends the previous-track button ID after Open has made sure the window exists.
    GetWinampWindow().SendMessage(WinUtil.WM_COMMAND, new IntPtr(Previous_track_button), IntPtr.Zero);
  }

  /// <summary>
  /// 次の音楽を再生をします。
  /// 再生リスト中のカレント音楽の後の音楽を再生します。
  /// </summary>
  public override void Next() {
    this.Open();
    // Sends the next-track button ID after Open has made sure the window exists.
    GetWinampWindow().SendMessage(WinUtil.WM_COMMAND, new IntPtr(Next_track_button), IntPtr.Zero);
  }

  #endregion

}


}
