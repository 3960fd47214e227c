/*
 * Holds the location, ip, gkID, email domain and version of one proxy as plain read-write
 * properties that implement IPBXProxyInfo. None of the setters check or react to the values they
 * store.
 */
using System.Windows.Threading;

namespace pelvovo.pbx
{
	public class PBXProxyInfo : IPBXProxyInfo
	{
		// address
		private string _location;

		public string location
		{
			get { return _location; }
			set { _location = value; }
		}

		// ip
		private string _ip;
		
		public string ip
		{
			get { return this._ip; }
			set { this._ip = value; }
		}

		// gkID
		private string _gkID;
		
		public string gkID
		{
			get { return _gkID; }
			set { _gkID = value; }
		}

		// emailDomain
		private string _emailDomain;
		
		public string emailDomain
		{
			get { return _emailDomain; }
			set { _emailDomain = value; }
		}

		// version
		private int _version;
		
		public int version
		{
			get { return _version; }
			set { _version = value; }
		}

		/// <summary>
		/// Each value goes through its property setter and is stored as given, so a null string or
		/// any int version is accepted.
		/// </summary>
		public PBXProxyInfo(string location, string ip, string gkID, string emailDomain, int version)
		{
			this.location = location;
			this.ip = ip;
			this.gkID = gkID;
			this.emailDomain = emailDomain;
			this.version = version;
		}
	}
}
