namespace Britero.Player
{

	/// <summary>
	/// 音楽を再生しないプレイヤです。
	/// </summary>
	public class NullPlayer : MusicPlayerBase {

		/// <summary>
		/// プレイヤを起動します。
		/// </summary>
		public override void Open() {
		}

		/// <summary>
		/// プレイヤが起動しているかどうかを取得します。
		/// </summary>
		public override bool IsOpen {
			// Always open, and no capability is overridden, so every command throws
			// NotSupportedException.
			get { return true; }
		}

		/// <summary>
		/// デフォルトのプレイヤーです。
		/// </summary>
		public static NullPlayer Default = new NullPlayer();

	}
}
