/*
 * A collection of INI sections that can be looked up by section name.
 */
namespace XPod.GUI.Ini
{
	public interface IIniSections : System.Collections.ICollection
	{
		IIniSection this[string name] { get; }
	}
}
