/*
 * A named INI section with its file, its keys and lookup by key name.
 */
namespace XPod.GUI.Ini
{
	public interface IIniSection
	{
		IniFile IniFile { get; }
		string Name { get; }
		IIniKeys Keys { get; }
		IIniKey this[string name] { get; }
	}
}
