/*
 * Typed read and write access to one INI value; each getter has an overload taking a default, and
 * there is one Write per type.
 */
namespace XPod.GUI.Ini
{
	public interface IIniValue
	{
		string GetString();
		string GetString(string defaultValue);
		int GetInt32();
		int GetInt32(int defaultValue);
		double GetDouble();
		double GetDouble(double defaultValue);
		decimal GetDecimal();
		decimal GetDecimal(decimal defaultValue);
		bool GetBool();
		bool GetBool(bool defaultValue);
		void Write(string value);
		void Write(int value);
		void Write(double value);
		void Write(decimal value);
		void Write(bool value);
	}
}
