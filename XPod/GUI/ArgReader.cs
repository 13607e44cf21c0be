/*
 * Expands a response file: when the only argument starts with "@", the named file is read and each
 * trimmed line becomes one argument. In every other case the input array is returned as is. Any
 * failure while opening or reading the file is rethrown as an AppArgumentException that names the
 * file and keeps the original exception as its inner exception.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Britero.Lib;

namespace XPod.GUI
{
    /// <summary>
    /// 実行時引数を読み取ります。
    /// </summary>
    public class ArgReader
    {
        private ArgReader()
        {
        }

        /// <summary>
        /// 引数ファイルを展開された配列を返します。
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string[] Read(string[] args)
        {
            string[] ret = args;

            if (args.Length == 0)
                return ret;

            // Only a single "@" argument is expanded; in "@list.txt x" the "@" is kept literally.
            if (args.Length == 1  &&  args[0].StartsWith("@"))
            {
                // "@list.txt" becomes "list.txt", which is resolved against the current directory.
                string atFile = args[0].Substring(1);

                Stream stream = null;
                try
                {
                    stream = new FileStream(atFile, FileMode.Open, FileAccess.Read, FileShare.Read);

                    // Reads with the system default encoding rather than UTF-8.
                    TextReader reader = new StreamReader(stream, Encoding.Default);

                    ArrayList list = new ArrayList();

                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Blank lines are kept as empty strings and are not dropped.
                        list.Add(line.Trim());
                    }
                    ret = (string[])list.ToArray(typeof(string));
                }
                catch (Exception e)
                {
                    throw new AppArgumentException(
                        string.Format("引数ファイル '{0}' をオープンできません。{1}",
                            atFile, e.Message), e);
                }
                finally
                {
                    // The stream is null if opening failed, so only a stream that was actually
                    // opened gets closed.
                    if (stream != null)
                        stream.Close();
                }
            }

            return ret;
        }
    }
}
