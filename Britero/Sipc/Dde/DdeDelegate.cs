namespace Britero.Sipc.Dde {
	/// <summary>
	/// このイベントデリゲートは、
	/// バージョン 1 の DDE プロトコルでクライアントが
	/// アプリケーションへ接続した時に発生する。
	/// </summary>
	/// <param name="sender">
	/// <see cref="Dde1.InitiateAtom"/>
	/// </param>
	/// <param name="e">
	/// <see cref="Britero.Sipc.Dde.DdeConnectEventArgs"/>
	///  オブジェクトには同期する `Conversation' の名前と
	///  `Service' の名前が格納されています。
	/// </param>
	/// <remarks>
	/// このイベントデリゲートは DDE の <em>WM_DDE_INITIATE</em> メッセージがつかまった時に
	/// 呼び出されます。メッセージをスルーするには引数 e の
	/// <see cref="Britero.Sipc.Dde.DdeConnectEventArgs.Cancel" />
	/// を `true' に設定します。
	/// </remarks>
	/// <seealso cref="DdeExecuteEventHandler" />
	public delegate void DdeConnectEventHandler(
		object sender,
		DdeConnectEventArgs e
	);


	/// <summary>
	/// このイベントデリゲートは DDE の
	/// <em>WM_DDE_EXECUTE</em> <em>WM_DDE_POKE</em> メッセージが Atom Server に
	/// 送られて来た時に呼び出されます。
	/// </summary>
	/// <param name="sender">
	/// <see cref="Dde1.AtomServer &gt; ExecuteHandler"/>
	/// </param>
	/// <param name="e">
	/// <see cref="Britero.Sipc.Dde.DdeExecuteEventArgs"/>、
	/// 引数が格納されます。
	/// </param>
	/// <remarks>
	/// このイベントデリゲートは DDE の <em>WM_DDE_EXECUTE</em>、または
	/// <em>WM_DDE_POKE</em> メッセージがつかまった時に
	/// DDE サーバによって呼び出されます。
	/// </remarks>
	/// <seealso cref="DdeConnectEventHandler" />
	public delegate void DdeExecuteEventHandler(
		object sender,
		DdeExecuteEventArgs e
	);
}
