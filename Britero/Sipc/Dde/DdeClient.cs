/*
 * Component that opens DDE connections to one configurable service name, one connection per topic
 * passed to Connect, and reports any failure as a DdeException.
 */
using System;
using System.ComponentModel;
using Britero.Lib;

namespace Britero.Sipc.Dde {

	public class DdeClient : Component {
		public const string DEFAULT_SERVICE_NAME = "ServiceName";
		private System.ComponentModel.Container components = null;
		private string m_ServiceName = DEFAULT_SERVICE_NAME;

		public DdeClient(IContainer container) {
			container.Add(this);
			InitializeComponent();
		}

		public DdeClient() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}

		[DefaultValue(DEFAULT_SERVICE_NAME)]
		public string ServiceName {
			get {
				// Falls back to the default whenever the field is null, so the getter never
				// returns null.
				if (m_ServiceName == null) {
					m_ServiceName = DEFAULT_SERVICE_NAME;
				}
				return m_ServiceName;
			}
			set {
				if (value == null) throw EF.ArgumentNullException("value");
				m_ServiceName = value;
			}
		}

		public DdeConnection Connect(string topic) {
			if (topic == null) throw EF.ArgumentNullException("topic");

			// DdeException and its subtypes are rethrown unchanged; any other error is wrapped,
			// with the original kept as inner exception.
			try {
				return new DdeConnection(ServiceName, topic);

			} catch (DdeException) {
				throw;

			} catch (Exception ex) {
				throw new DdeException("DDE 接続でエラーが発生しました。", ex);
			}
		}

	}

}
