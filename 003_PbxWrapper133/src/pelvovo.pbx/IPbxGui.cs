/*
 * Callback interface through which the PBX wrapper reports to its user interface: users and calls
 * being added, updated and removed, results of the asynchronous requests of IPbxWrapper, setup and
 * version completion, proxy and user-database changes, logging, and notifications. An
 * implementation is passed to IPbxWrapperCreator.create, and after PbxBeginPoll the update methods
 * keep being called. Result methods take a context parameter that corresponds to the context
 * argument of the matching request.
 */
using System;

namespace pelvovo.pbx
{
	public interface IPbxGui
	{
		void GuiAddUser( IUser user );
		void GuiRemoveUser( IUser user );
		void GuiUpdateUser( IUser user );
		void GuiAddCall( ICall call );
		void GuiRemoveCall( ICall call);
		void GuiUpdateCall( ICall call);
		/// <summary>
		/// Overload that also passes LDAP lookup objects as untyped values.
		/// </summary>
		void GuiUpdateCall( ICall call, Object ldap, Object ldapConfig, Object ldapContext );

		void GuiAsyncFindUserResult( object context, IUser user, IDiversion[] divs, int total, int curZIndex ); // returns the results of a user search
		void GuiAsyncGetCallsResult( object context, ICall[] calls );
		void GuiAsyncQueryDiversionResult( object context, IDiversion[] diversions, string gi, string description );
		void GuiDirectoryReverseLookupForNumberResult(object context, string display);
		void GuiDirectoryReverseLookupForNumberResult( object context, Object ldap, Object ldapContext, Object ldapConfig );

		void GuiAsyncUpdateInfoResult( string type, object val );
		void GuiPbxSetupCompleted( bool b, string info );
		void GuiPbxUserInitializeCompleted( int i, object context );
		void GuiPbxUserPickupCompleted( int i, object context );

		void GuiVersionCompleted( string firmwarVersion, string gkID, string location, string serialNumber, int version );

		void GuiPbxUserLocalNumCompleted(string result, object context); // user's localnumber complete (with offset to number)

		/// <summary>
		/// soapExclude comes before error here, while UpperUpdateLocationProxy puts its noSoap flag
		/// after removed.
		/// </summary>
		void GuiUpdateLocationProxy( string url, string location, bool isNewProxy, bool soapExclude, string error, bool removed, bool isRoot );

		void GuiLogException( string info, Exception exc );

		void GuiLogWarning( string info, Exception exc );

		void GuiNotify( IPbxNotify notification, string info );

		void GuiWqQueryNightSwitchResult( WqConfig wqConfig, Object context );

		void GuiUserDBUpdate(string ip, string location, IUser user, IUserDBUpdateAction action, IGroup[] oldGroups);
	}

	/// <summary>
	/// Kind of event given to GuiNotify; the info string carries any accompanying text.
	/// </summary>
	public enum IPbxNotify
	{
		Unknown,
		Initializing,
		SessionLost,
		Limiter,
		LicOk,
		DemoExpired,
		Warning,
		TextInfo,
		MuteStatusToOff,
		MuteStatuseToOn,
		ParkedCallsCountChanged,
		ParkedCallsTimeoutedCountChanged,
		OperatorCallClear,
		CallClearForUnknownHandle,
		Root_OperatorRegistered,
		Root_OperatorUnregistered,
		RootStandby_OperatorRegistered,
		RootStandby_OperatorUnregistered,
		RootStandby_Connecting,
		RootStandby_Connected,
		RootStandby_Disconnected,
		RootStandby_Configuration
	};
}
