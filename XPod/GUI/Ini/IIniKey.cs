/*
 * A named INI value that knows its owning file and section.
 */
namespace XPod.GUI.Ini
{
	public interface IIniKey : IIniValue
	{
		IniFile IniFile { get; }
		IIniSection Section { get; }
		string Name { get; }
	}
}
