/*
 * Unit tests for DdeCommandParser.Parse: each test passes a command string and a recorder whose
 * callback appends every parsed op-code and its arguments to a buffer, then compares the trimmed
 * buffer with the expected text. Tests named NG expect a DdeExecuteCommandException for malformed
 * input. Each test creates its own recorder, so no state is shared between tests.
 */
using System;
using NUnit.Framework;
using System.Text;

namespace Britero.Sipc.Dde {
	[TestFixture]
	public class DdeCommandParser_test {

		/// <summary>
		/// Each call appends "[opcode]", then " (arg)" for every argument, then one space; opcode
		/// func with arguments x and y gives "[func] (x) (y) ", and the tests trim the final space.
		/// </summary>
		private class Action {
			private StringBuilder m_Result = new StringBuilder();

			public string GetResult() {
				return m_Result.ToString();
			}

			public void OnAction(string opcode, string[] args) {
				m_Result.Append("[" + opcode + "]");

				foreach (string arg in args) {
					m_Result.Append(" ");
					m_Result.Append("(" + arg + ")");
				}
				m_Result.Append(" ");
			}
		}

		// 空文字列
		[Test]
		public void Test_0001() {
			string message = "Test_0001";

			message = message;

			Action action = new Action();

			// An empty command never enters the parse loop, so the callback is not invoked and the
			// result stays empty.
			DdeCommandParser.Parse("", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "", action.GetResult().Trim());
		}

		// 括弧だけある命令, 引数なし
		[Test]
		public void Test_0002() {
			string message = "Test_0002";

			message = message;

			Action action = new Action();

			DdeCommandParser.Parse("[func]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func]", action.GetResult().Trim());
		}

		// 括弧だけある命令の連続, 引数なし
		[Test]
		public void Test_0003() {
			string message = "Test_0003";

			message = message;

			Action action = new Action();

			// Three bracketed commands in a row produce three callbacks, in input order, separated
			// by the recorder's trailing spaces.
			DdeCommandParser.Parse("[func][f2][f3]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] [f2] [f3]", action.GetResult().Trim());
		}

		// 空引数
		[Test]
		public void Test_0004() {
			string message = "Test_0004";

			message = message;

			Action action = new Action();

			// Empty parentheses give zero arguments, because the closing-parenthesis check runs
			// before any argument is read; the output matches a bare [func].
			DdeCommandParser.Parse("[func()]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func]", action.GetResult().Trim());
		}

		// 通常引数1つ
		[Test]
		public void Test_0005() {
			string message = "Test_0005";

			message = message;

			Action action = new Action();

			DdeCommandParser.Parse("[func(x)]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] (x)", action.GetResult().Trim());
		}

		// 通常引数1つ(日本語)
		[Test]
		public void Test_0006() {
			string message = "Test_0006";

			message = message;

			Action action = new Action();

			// A plain argument excludes only whitespace, comma, parentheses, brackets and the
			// double quote, so a Japanese character parses like any other.
			DdeCommandParser.Parse("[func(あ)]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] (あ)", action.GetResult().Trim());
		}

		// 通常引数複数
		[Test]
		public void Test_0007() {
			string message = "Test_0007";

			message = message;

			Action action = new Action();

			DdeCommandParser.Parse("[func(xxx,yyyyy,z,d)]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] (xxx) (yyyyy) (z) (d)", action.GetResult().Trim());
		}

		// 引用符付き引数1つ
		[Test]
		public void Test_0008() {
			string message = "Test_0008";

			message = message;

			Action action = new Action();

			// Inside quotes, commas, parentheses and brackets are literal, and a doubled quote
			// collapses to one, giving the single argument xyz,def,",()[].
			DdeCommandParser.Parse(@"[func(""xyz,def,"""",()[]"")]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] (xyz,def,\",()[])", action.GetResult().Trim());
		}

		// 引用符付き引数以外が含まれている場合
		[Test]
		public void Test_0009() {
			string message = "Test_0009";

			message = message;

			Action action = new Action();

			DdeCommandParser.Parse(@"[func(""xyz,def,"""",()[]"",xyz)]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] (xyz,def,\",()[]) (xyz)", action.GetResult().Trim());
		}

		// 空の引用符付き引数
		[Test]
		public void Test_0010() {
			string message = "Test_0010";

			message = message;

			Action action = new Action();

			// Two adjacent quotes form a quoted argument with empty content, so one empty argument
			// is passed, unlike func() which passes none.
			DdeCommandParser.Parse(@"[func("""")]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] ()", action.GetResult().Trim());
		}

		// 引用符付き引数を複数使う場合
		[Test]
		public void Test_0011() {
			string message = "Test_0011";

			message = message;

			Action action = new Action();

			DdeCommandParser.Parse(@"[func(""xyz,def,"""",()[]"","""")]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] (xyz,def,\",()[]) ()", action.GetResult().Trim());
		}

		// 空の引数
		[Test]
		public void Test_0012() {
			string message = "Test_0012";

			message = message;

			Action action = new Action();

			// Trace: the plain-argument pattern matches the empty text before the comma, the comma
			// is consumed, and another empty match comes before the closing parenthesis, giving
			// two empty arguments.
			DdeCommandParser.Parse("[func(,)]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] () ()", action.GetResult().Trim());
		}

		// 空の引数その2
		[Test]
		public void Test_0013() {
			string message = "Test_0013";

			message = message;

			Action action = new Action();

			// The spaces are consumed by the opening-parenthesis pattern, so they do not become
			// part of the first argument.
			DdeCommandParser.Parse("[func(   ,)]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] () ()", action.GetResult().Trim());
		}

		// 空の引数その3
		[Test]
		public void Test_0014() {
			string message = "Test_0014";

			message = message;

			Action action = new Action();

			// The spaces after the second comma are consumed by the comma pattern, leaving a third
			// empty argument before the closing parenthesis.
			DdeCommandParser.Parse("[func(   ,,  )]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[func] () () ()", action.GetResult().Trim());
		}

		[Test]
		public void Test_0021() {
			string message = "Test_0021";

			message = message;

			Action action = new Action();

			// Quoted and unquoted forms mix in one string; an empty quoted argument followed by x
			// yields () (x).
			DdeCommandParser.Parse(@"[f1("""")][f2][f3("""",x)]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[f1] () [f2] [f3] () (x)", action.GetResult().Trim());
		}

		[Test]
		public void Test_0022() {
			string message = "Test_0022";

			message = message;

			Action action = new Action();

			// Brackets and parentheses inside quotes do not end a command; the quoted pattern
			// consumes them whole, so f3 receives the arguments ,][)( and x, printed as (,][)()
			// (x).
			DdeCommandParser.Parse(@"[f1("","""","")][f2][f3("",][)("",x)]", new DdeCommandParser.Action(action.OnAction));

			Assertion.AssertEquals(message, "[f1] (,\",) [f2] [f3] (,][)() (x)", action.GetResult().Trim());
		}

		// 以下 Not good

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0001() {
			string message = "Test_NG_0001";

			message = message;

			// After op-code func no parenthesis follows, so the closing-bracket pattern is tried
			// at the end of the string and fails.
			Action action = new Action();

			// ] がなくエラー
			DdeCommandParser.Parse("[func", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0002() {
			string message = "Test_NG_0002";

			message = message;

			// The opening bracket is consumed and nothing remains, so the exception comes from the
			// op-code check.
			Action action = new Action();

			// ] がなくエラー
			DdeCommandParser.Parse("[", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0003() {
			string message = "Test_NG_0003";

			message = message;

			// The opening-bracket pattern also swallows the trailing spaces, leaving nothing for
			// the op-code pattern.
			Action action = new Action();

			// ] がなくエラー
			DdeCommandParser.Parse("[   ", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0004() {
			string message = "Test_NG_0004";

			message = message;

			// The op-code pattern needs at least one character and excludes ], so an empty command
			// is rejected.
			Action action = new Action();

			// op-code がなくエラー
			DdeCommandParser.Parse("[   ]", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0005() {
			string message = "Test_NG_0005";

			message = message;

			// Trace: the plain-argument pattern matches empty text before ], then neither a
			// closing parenthesis nor a comma follows, so the missing-comma check throws.
			Action action = new Action();

			// ブレースの数がつりあわず、最初に現れた ) に対応していないのでエラー
			DdeCommandParser.Parse("[f1(]", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0006() {
			string message = "Test_NG_0006";

			message = message;

			// Without an opening parenthesis the argument list is skipped, and the closing-bracket
			// pattern then fails at ).
			Action action = new Action();

			// 括弧記号は ) だけ
			DdeCommandParser.Parse("[f1)]", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0007() {
			string message = "Test_NG_0007";

			message = message;

			Action action = new Action();

			// 括弧記号は ) だけ
			DdeCommandParser.Parse("[f1  )]", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0008() {
			string message = "Test_NG_0008";

			message = message;

			Action action = new Action();

			// 括弧記号は ) だけ
			DdeCommandParser.Parse("[f1  )]", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0011() {
			string message = "Test_NG_0011";

			message = message;

			// The second ( ends an empty plain argument, and on the next round it is neither ) nor
			// a comma.
			Action action = new Action();

			// ブレースの数がつりあわず、最初に現れた ) の前に ( があるので間違い
			DdeCommandParser.Parse("[f1(()]", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0012() {
			string message = "Test_NG_0012";

			message = message;

			// The [ ends an empty plain argument and is then neither ) nor a comma, so the
			// missing-comma check throws.
			Action action = new Action();

			// ブレースの数がつりあわず、最初に現れた ) に対応していないのでエラー
			DdeCommandParser.Parse("[f1([)]", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0013() {
			string message = "Test_NG_0013";

			message = message;

			Action action = new Action();

			// ブレースの数がつりあわず、最初に現れた ) に対応していないのでエラー
			DdeCommandParser.Parse("[f1(])]", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0014() {
			string message = "Test_NG_0014";

			message = message;

			// The first ) closes an empty argument list, leaving a second ) where the closing
			// bracket is required.
			Action action = new Action();

			// ブレースの数がつりあわず、最初に現れた ) の前に引数がないので間違い
			DdeCommandParser.Parse("[f1())]", new DdeCommandParser.Action(action.OnAction));
		}

		[Test, ExpectedException(typeof(DdeExecuteCommandException))]
		public void Test_NG_0015() {
			string message = "Test_NG_0015";

			message = message;

			// The first command is parsed and its callback has already run before the second [
			// fails at the op-code check.
			Action action = new Action();

			// ] がなくエラー
			DdeCommandParser.Parse("[f1][", new DdeCommandParser.Action(action.OnAction));
		}
	}
}
