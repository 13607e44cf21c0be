// Stand-in for the two NUnit 2 members that the first commit's own test
// (Britero/Sipc/Dde/DdeCommandParser_test.cs) uses, written over NUnit 3 so that the file
// runs unchanged: Assertion.AssertEquals and [ExpectedException]. NUnit 2 is not served here.
using System;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Commands;

namespace NUnit.Framework
{
	public static class Assertion
	{
		public static void AssertEquals(string message, object expected, object actual)
		{
			Assert.AreEqual(expected, actual, message);
		}
	}

	/// <summary>The test passes only when it throws an exception of exactly this type.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ExpectedExceptionAttribute : NUnitAttribute, IWrapTestMethod
	{
		readonly Type expected;

		public ExpectedExceptionAttribute(Type expected)
		{
			this.expected = expected;
		}

		public TestCommand Wrap(TestCommand command)
		{
			return new Command(command, expected);
		}

		class Command : DelegatingTestCommand
		{
			readonly Type expected;

			public Command(TestCommand inner, Type expected) : base(inner)
			{
				this.expected = expected;
			}

			public override TestResult Execute(TestExecutionContext context)
			{
				Exception thrown = null;
				try
				{
					innerCommand.Execute(context);
				}
				catch (Exception e)
				{
					thrown = e is NUnitException && e.InnerException != null ? e.InnerException : e;
				}
				if (thrown != null && thrown.GetType() == expected)
					context.CurrentResult.SetResult(ResultState.Success);
				else
					context.CurrentResult.SetResult(ResultState.Failure, "Expected " + expected.Name + " but got "
						+ (thrown == null ? "no exception" : thrown.GetType().Name + ": " + thrown.Message));
				return context.CurrentResult;
			}
		}
	}
}
