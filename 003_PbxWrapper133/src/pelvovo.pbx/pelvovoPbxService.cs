/*
 * Delegate types used inside the wrapper to pass results, notifications and config lookups upward,
 * so ordinary methods can be supplied as handlers.
 */
using System;
using System.Web;
using System.Web.Services.Protocols;

using pelvovo.util;
using pelvovo.pbx.com.pelvovo.www;

namespace pelvovo.pbx
{
	// decination of private delegates so that regular methods may be used as parameters for delegates

	internal delegate void UpperMethodResult( LowerResult result );

	internal delegate void UpperMethodCompleted( object e );

	internal delegate void UpperPBXHttpAdminCompleted( System.Net.HttpStatusCode httpStatus, string response, string proxyIP, string proxyLoc, bool isMaster, Object context );

	/// <summary>
	/// Same signature as IPbxWrapper.ConfigSearchXmlList.
	/// </summary>
	internal delegate bool UpperConfigSearchXmlList( string list, string node, string attr, string value );

	internal delegate void UpperUserDBUpdate( string ip, string location, IUser user, IUserDBUpdateAction action, IGroup[] oldGroups );

	/// <summary>
	/// exc may be omitted and then defaults to null.
	/// </summary>
	internal delegate void UpperNotify( IPbxNotify notification, string info, Exception exc = null );

	/// <summary>
	/// Parameter order differs from IPbxGui.GuiUpdateLocationProxy: here noSoap follows removed,
	/// there soapExclude comes before error.
	/// </summary>
	internal delegate void UpperUpdateLocationProxy( string url, string location, bool isNewProxy, string error, bool removed, bool noSoap, bool isRoot );

	internal delegate void UpperException( string info, Exception exc );

	internal delegate void UpperCallInfoHandler( CallInfo c );

	internal delegate void UpperUserInfoHandler( UserInfo u );
}
