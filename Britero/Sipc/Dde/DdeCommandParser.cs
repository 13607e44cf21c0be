/*
 * Splits a DDE execute string of the form [op(arg,...)][op2]... into an op-code and an argument
 * list, and calls a delegate once per bracketed command, in input order. A cursor index moves
 * through the string, and anchored patterns each consume one token plus any whitespace after it,
 * so the text is read strictly left to right. A syntax error throws DdeExecuteCommandException,
 * and by then every command before it has already been passed to the delegate.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using Britero.Lib;

namespace Britero.Sipc.Dde {

	/// <summary>
	/// DdeCommandParser は、DDE コマンドを解析して指定したデリゲートを実行します。
	/// </summary>
	public class DdeCommandParser {

		private DdeCommandParser() {
		}

		public delegate void Action(string opcode, string[] args);

		// OpCode引数リスト の対を取得するための正規表現
		private static readonly Regex reOBracket = new Regex(@"\G\s*\[\s*", RegexOptions.Singleline | RegexOptions.IgnoreCase); // 開始ブラケットの検索
		/// <summary>
		/// \G anchors each pattern at the index passed to Match, so a token must start exactly at
		/// the cursor rather than anywhere later in the string.
		/// </summary>
		private static readonly Regex reCBracket = new Regex(@"\G\s*\]\s*", RegexOptions.Singleline | RegexOptions.IgnoreCase); // 終了ブラケットの検索
		private static readonly Regex reOpCode = new Regex(@"\G([^\s\,\(\)\[\]\""]+)\s*", RegexOptions.Singleline | RegexOptions.IgnoreCase); // Op-Code の検索
		private static readonly Regex reOBrace = new Regex(@"\G\(\s*", RegexOptions.Singleline | RegexOptions.IgnoreCase); // 引数開始括弧の検索
		private static readonly Regex reCBrace = new Regex(@"\G\)\s*", RegexOptions.Singleline | RegexOptions.IgnoreCase); // 引数終了括弧の検索
		/// <summary>
		/// Uses * so it always matches, possibly with empty text; this is how func(,) yields two
		/// empty arguments.
		/// </summary>
		private static readonly Regex reSimpleArg = new Regex(@"\G([^\s\,\(\)\[\]\""]*)\s*", RegexOptions.Singleline | RegexOptions.IgnoreCase); // 通常引数の検索
		private static readonly Regex reQuoteArg = new Regex(@"\G\""((?:[^\""]|\""\"")*)\""\s*", RegexOptions.Singleline | RegexOptions.IgnoreCase); // 引用符付引数の検索
		private static readonly Regex reComma = new Regex(@"\G\,\s*", RegexOptions.Singleline | RegexOptions.IgnoreCase); // 引数区切りコンマの検索

		/// <summary>
		/// DDE コマンドを解析する
		/// </summary>
		/// <param name="command">DDE コマンド</param>
		/// <param name="action">引数解決後に動作させるデリゲート</param>
		public static void Parse(string command, Action action) {
			if (command == null) throw EF.ArgumentNullException("command");
			if (action == null) throw EF.ArgumentNullException("action");

			int startIndex = 0;

			// The loop ends only when the cursor reaches the end of the string; trailing
			// whitespace after ] is consumed by the closing-bracket pattern, so it does not start
			// another round.
			while (startIndex < command.Length) {

				Match m;

				// 開始ブラケットをスキップ

				m = reOBracket.Match(command, startIndex);
				if (!m.Success)throw new DdeExecuteCommandException("DDE: コマンドが [ から始まっていません。");
				startIndex += m.Length;

				// OpCode を取り出し
				m = reOpCode.Match(command, startIndex);
				if (!m.Success) throw new DdeExecuteCommandException("DDE: コマンドの op-code が見つかりません。");
				startIndex += m.Length;
				string opCode = m.Groups[1].Value;
				ArrayList list = new ArrayList();

				// 引数を取り出し

				m = reOBrace.Match(command, startIndex);
				// Parentheses are optional; without them the command gets an empty argument array.
				if (m.Success) {
					startIndex += m.Length;

					// 引数の列
					for (int i = 0;; i++) {

						// 引数終了括弧?
						m = reCBrace.Match(command, startIndex);
						if (m.Success) {
							startIndex += m.Length;
							break;
						}

						// 引数終了括弧でなければ引数の続きがあるということ
						if (i > 0) {
							// A comma is required between arguments but not before the first; an
							// empty () has already ended at the closing-parenthesis check on the
							// first round.
							m = reComma.Match(command, startIndex);
							if (!m.Success) throw new DdeExecuteCommandException("DDE: 引数の区切りのカンマがありません。");
							startIndex += m.Length;
						}

						// 引用符付き引数
						m = reQuoteArg.Match(command, startIndex);
						if (m.Success) {
							startIndex += m.Length;

							// 引数の値に " があるときは "" になっているので " に置換を行ってから代入する。
							list.Add(m.Groups[1].Value.Replace(@"""""", @""""));
						}
						else {

							// 引用符引数でなければ通常引数
							m = reSimpleArg.Match(command, startIndex);
							if (m.Success) {
								startIndex += m.Length;

								list.Add(m.Groups[1].Value);
							}
							else {
								throw new DdeExecuteCommandException("DDE: コマンドの引数が解析できません。");
							}
						}
					}
				}

				// 終了ブラケット
				m = reCBracket.Match(command, startIndex);
				if (!m.Success) throw new DdeExecuteCommandException("DDE: コマンドが ] で終了していません。");
				startIndex += m.Length;

				// The delegate runs as soon as each command closes, before any later command in
				// the string is checked.
				action(opCode, (string[])list.ToArray(typeof(string)));
			}
		}
	}
}
