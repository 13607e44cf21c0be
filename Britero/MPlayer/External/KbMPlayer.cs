/*
 * Starts KbMedia Player and checks whether it is running, overriding only Open and IsOpen, so
 * every Can* answer stays false. Open takes the executable path from the first registry entry
 * under HKEY_CURRENT_USER that yields a string, then starts it; IsOpen tests for the player's
 * named mutex.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using System.Diagnostics;

namespace Britero.MPlayer.External {
    /// <summary>
    /// KbMPlayerを操作するクラス
    /// </summary>
    public class KbMPlayer : MusicPlayerBase {

        /// <summary>
        /// KbMPlayerが開かれているかどうか判定するミューテックスの名称
        /// </summary>
        private static readonly string MUTEX_NAME = "KbMedia Player";

        /// <summary>
        /// レジストリからKbMPlayerの実行ファイルの絶対パスを取得する情報のリスト
        /// </summary>
        private static readonly string[][] EXE_REG_PATHS = new string[][] {
            new string[] {"Software\\Kobarin's Soft\\KbMIDI Player\\SearchPath","Kbmplay"},
            new string[] {"Software\\Kobarin's Soft\\KbMIDI Player\\SearchPath","Kbmplay"},
            new string[] {"Software\\Kobarin's Soft\\KbMedia Player\\Path","Kbmplay"}
        };

        /// <summary>
        /// 新しいKbMPlayerの制御インスタンスを初期化する
        /// </summary>
        public KbMPlayer() {
        }

        /// <summary>
        /// KbMPlayerを開く
        /// </summary>
        /// <exception cref="InvalidOperationException">KbMPlayer実行ファイルが見つからない場合にスローされます</exception>
        public override void Open() {
            string exePath = null;

            //レジストリから実行パスを検索する
            foreach (string[] keyValue in EXE_REG_PATHS) {
                RegistryKey key = null;
                try {
                    // A missing subkey gives null, so GetValue throws; that exception, like any
                    // other, is swallowed and the next entry is tried.
                    key = Registry.CurrentUser.OpenSubKey(keyValue[0]);
                    exePath = key.GetValue(keyValue[1]) as string;
                } catch (Exception) {
                    //例外は無視する
                } finally {
                    if (key != null) {
                        key.Close();
                    }
                }

                if (exePath != null) {
                    break;
                }
            }

            //プロセスを起動する
            Process.Start(exePath);
        }

        /// <summary>
        /// KbMPlayerが開かれているかどうか取得する
        /// </summary>
        public override bool IsOpen {
            get {
                bool createdNew;
                Mutex mutex = null;
                try {
                    // When another process already holds a mutex of this name, createdNew comes
                    // back false, meaning the player is running.
                    mutex = new Mutex(true, MUTEX_NAME, out createdNew);
                    return !createdNew;
                } finally {
                    // The handle is closed on every path so this check does not keep the name
                    // alive and make later checks report the player as open.
                    if (mutex != null) {
                        mutex.Close();
                    }
                }
            }
        }
    }
}
