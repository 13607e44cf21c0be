/*
 * Checks that IniFile matches section and key names without regard to case, writes a value to disk
 * as soon as it is set, replaces an existing key instead of adding a second one, and throws
 * IniException when a missing key is read without a default.
 */
using System.IO;
using System.Text.RegularExpressions;
using NUnit.Framework;
using XPod.GUI.Ini;

namespace Kki.Tests
{
	public class IniFileTest
	{
		[Test]
		public void ValuesAreWrittenReplacedAndReadBack()
		{
			string file = Path.Combine(Path.GetTempPath(), "kki-test.ini");
			File.Delete(file);
			IniFile ini = new IniFile(file);
			Assert.AreEqual("none", ini["global"]["iPodHome"].GetString("none"));
			ini["global"]["iPodHome"].Write("/media/ipod");
			ini["window"]["width"].Write(640);
			ini["GLOBAL"]["IPODHOME"].Write("/media/other");
			Assert.AreEqual("/media/other", new IniFile(file)["Global"]["ipodhome"].GetString(""));
			Assert.AreEqual(640, ini["window"]["width"].GetInt32(0));
			Assert.Throws<IniException>(() => ini["window"]["height"].GetString());
			Assert.AreEqual(2, Regex.Matches(File.ReadAllText(file), "=").Count);
		}
	}
}
