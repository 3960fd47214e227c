/*
 * Read-only description of a PBX proxy, returned per location by GetPBXProxyInfos.
 */
namespace pelvovo.pbx
{
	public interface IPBXProxyInfo
	{
		string location { get; }
		string ip { get; }
		string gkID { get; }
		string emailDomain { get; }
		int version { get; }
	}
};
