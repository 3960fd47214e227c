/*
 * Selects what IPbxWrapper.QueryInfo reports about root and standby connections.
 */
using System.Runtime.CompilerServices;

using pelvovo.pbx.com.pelvovo.www;

namespace pelvovo.pbx
{
	public enum IQueryInfo
	{
		CurrentRootIPAddress,
		IsStandbyActive,
		HasStandbyConfig
	};
}
