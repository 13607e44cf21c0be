/*
 * A menu action with enabled and checked state, run through DoCommand.
 */
namespace XPod.GUI.Lib
{
	public interface IMenuCommand
	{
		bool Enabled { get; }
		bool Checked { get; set; }
		void DoCommand();
	}
}
