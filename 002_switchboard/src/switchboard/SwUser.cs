/*
 * Holds one user's name, h323 and e164 identifiers, node and handle, and checks whether the user
 * belongs to a given node.
 */
using System;
using pelvovo.idx;
using pelvovo.pbx;

namespace switchboard {

	/// <summary>
	/// handle users registered via idx to cache node information (for BLF purposes)
	/// </summary>
	internal class SwUser : ISwAppUser {

		String	_cn;
		String	_h323;
		String	_e164;
		String	_node;

		int		_handle;

		public String cn {
			get { return _cn; }
			set { _cn = value; }
		}

		public String h323 {
			get { return _h323; }
			set { _h323 = value; }
		}

		public String e164 {
			get { return _e164; }
			set { _e164 = value; }
		}

		public String node {
			get { return _node; }
			set { _node = value; }
		}

		public int handle {
			get { return _handle; }
			set { _handle = value; }
		}

		public SwUser(int handle, String e164, String h323) {
			this.handle = handle;
			this.e164 = e164;
			this.h323 = h323;
		}

		/// <summary>
		/// Returns false whenever this user's node is unset or empty; otherwise a case-sensitive
		/// string.Compare must find the two equal.
		/// </summary>
		public bool NodeEquals(String node) {
			return !string.IsNullOrEmpty(this.node) && 0 == string.Compare(this.node, node);
		}
	}
}
