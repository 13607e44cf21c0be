/*
 * A collection of INI keys that can be looked up by key name.
 */
namespace XPod.GUI.Ini
{
	public interface IIniKeys : System.Collections.ICollection
	{
		IIniKey this[string name] { get; }
	}
}
