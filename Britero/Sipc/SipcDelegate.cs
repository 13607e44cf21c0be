namespace Britero.Sipc {
	/// <summary>
	/// SipcMessageEventHandler デリゲートは
	/// SIPC プロトコルでプロセス間コミュニケーションを行なった際に、<br></br>
	/// メッセージを受け取ったら呼び出されます。
	/// メッセージにはこのデリゲートが登録されていなければなりません。
	/// </summary>
	public delegate void SipcMessageEventHandler(
		object sender,
		SipcMessageEventArgs e
	);
}
