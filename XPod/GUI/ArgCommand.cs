/*
 * Turns a command word and its argument array into one of the nested command objects, which only
 * carry data for the caller to act on. Get matches the lowercased word, treats an empty word as an
 * import, and reports an unknown word as an AppArgumentException. Add and Import share
 * FilesCommandBase, which requires at least one file name and rewrites every name to an absolute
 * path. All the types are marked Serializable.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Forms;
using Britero.Lib;
using Britero.Lib.WinUtil;
using XPod.Core;


namespace XPod.GUI
{
    /// <summary>
    /// 引数で指定する実行コマンドを表します。
    /// </summary>
    [Serializable]
    public abstract class ArgCommand
    {
        protected ArgCommand()
        {
        }

        /// <summary>
        /// 指定した引数から、実行コマンドを作成します。
        /// </summary>
        public static ArgCommand Get(string command, string[] args)
        {
            // The null checks come before the switch because command.ToLower() would fail on null.
            if (command == null)
                throw EF.ArgumentNullException("command");
            if (args == null)
                throw EF.ArgumentNullException("args");

            ArgCommand argCommand = null;

            // Case is ignored, so "Import", "IMPORT" and "import" all select Import.
            switch (command.ToLower())
            {
                // With no command word the arguments are treated as files to import; Get("",
                // {"a.mp3"}) yields an Import, while Get("", an empty array) throws from
                // FilesCommandBase.
                case "": // 引数なし
                case "import":
                    argCommand = new Import(args);
                    break;

                case "add":
                    argCommand = new Add(args);
                    break;

                case "open":
                    // Only the first argument is used and any others are ignored; with no
                    // arguments Arg is null.
                    argCommand = new Open(args.Length>0 ? args[0] : null);
                    break;

                case "close":
                    argCommand = new Close();
                    break;

                case "null":
                    argCommand = new Null();
                    break;

                default:
                    throw new AppArgumentException(command + " は不正なコマンドです。");
            }

            return argCommand;
        }

        /// <summary>
        /// 特に何もしないことを表します。
        /// </summary>
        [Serializable]
        public class Null : ArgCommand
        {
            public Null()
            {
            }
        }

        /// <summary>
        /// 入力ウィンドウを閉じることを表します。
        /// </summary>
        [Serializable]
        public class Close : ArgCommand
        {
            public Close()
            {
            }
        }

        /// <summary>
        /// 入力ウィンドウでオープンすることを表します。
        /// </summary>
        [Serializable]
        public class Open : ArgCommand
        {
            /// <summary>
            /// オープンするものを返します。
            /// </summary>
            public string Arg
            {
                get{ return m_Arg; }
            }
            /// <summary>
            /// Null when "open" was given without arguments.
            /// </summary>
            private string m_Arg = null;

            public Open(string arg)
            {
                m_Arg = arg;
            }
        }

        /// <summary>
        /// ファイル名を引数に持つコマンドを表します。
        /// </summary>
        [Serializable]
        public abstract class FilesCommandBase : ArgCommand
        {
            /// <summary>
            /// Holds the same array object that the constructor received, not a copy.
            /// </summary>
            private string[] m_FileNames;

            /// <summary>
            /// ファイル名
            /// </summary>
            public string[] FileNames
            {
                get{ return m_FileNames; }
            }

            public FilesCommandBase(string[] fileNames)
            {
                if (fileNames == null)
                {
                    throw EF.ArgumentNullException("fileNames");
                }
                // An empty list is rejected, so FileNames always has at least one entry.
                if (fileNames.Length == 0)
                {
                    throw new AppArgumentException("引数のファイル名がありません。");
                }

                // The caller's array is stored and then overwritten in place, so the args array
                // passed to Get also ends up holding absolute paths. Path.GetFullPath resolves
                // relative names against the current directory, so "song.mp3" run from C:\Music
                // becomes C:\Music\song.mp3. An empty or malformed name makes GetFullPath throw.
                m_FileNames = fileNames;

                for (int i=0; i < m_FileNames.Length; i++)
                    m_FileNames[i] = Path.GetFullPath( m_FileNames[i] );
            }

        }

        /// <summary>
        /// ファイル追加を表します。
        /// </summary>
        [Serializable]
        public class Add : FilesCommandBase
        {
            /// <summary>
            /// Identical in data to Import; callers tell the two apart by type.
            /// </summary>
            public Add(string[] fileNames) : base(fileNames)
            {
            }
        }

        /// <summary>
        /// インポートを表します。
        /// </summary>
        [Serializable]
        public class Import : FilesCommandBase
        {
            public Import(string[] fileNames) : base(fileNames)
            {
            }
        }
    }
}
