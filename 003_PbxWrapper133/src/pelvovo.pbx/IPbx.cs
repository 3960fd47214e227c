using System;
using System.Collections;

namespace pelvovo.pbx
{
	/// <summary>
	/// Auto is 0, so it is the value of an unset field or default(IBoolState).
	/// </summary>
	public enum IBoolState
	{
		Auto,
		OverrideTrue,
		OverrideFalse,
	};
	
	/// <summary>
	/// Values run from CFU = 0 to CCFU = 3 in declaration order.
	/// </summary>
	public enum IDiversionType
	{
		CFU,
		CFNR,
		CFB,
		CCFU
	};

	/// <summary>
	/// CONNECT is 0 and 1 is left out. From MULTICAST = 2 on, the values count up, so CAMP_ON is
	/// 16. PbxUserRcAsync takes the rc as a plain int, so inserting a member changes the value of
	/// every later one.
	/// </summary>
	public enum IPBXUserRc
	{
		FTY_REMOTE_CONTROL_CONNECT,             /*!< Paramater: Number or name of a callee. Performs a call and connects both parties.  */
		FTY_REMOTE_CONTROL_MULTICAST = 2,       /*!< Paramater: Semicolon separated strings with numbers or names which will be called. */
		FTY_REMOTE_CONTROL_ANNOUNCE,            /*!< Paramater: Semicolon separated strings with numbers or names which will be called. */
		FTY_REMOTE_CONTROL_3PTY_TOGGLE,         /*!< Will toggle the switching between multiple calls.  */
		FTY_REMOTE_CONTROL_ACCEPT,              /*!< Will accept an incoming call. */
		FTY_REMOTE_CONTROL_CC_ON,               /*!< Will turn on the client controlled call signaling. */
		FTY_REMOTE_CONTROL_CC_OFF,              /*!< Will turn off the client controlled call signaling. */
		FTY_REMOTE_CONTROL_REC_ON,              /*!< Will start the recording of a call. */
		FTY_REMOTE_CONTROL_REC_OFF,             /*!< Will stop the recording of a call. */
		FTY_REMOTE_CONTROL_3PTY_ON,             /*!< Will start the switching between multiple calls. */
		FTY_REMOTE_CONTROL_3PTY_OFF,            /*!< Will stop the switching between multiple calls. */
		FTY_REMOTE_CONTROL_DTMF_DIGIT,          /*!< Paramater digit to be send via dtmf */
		FTY_REMOTE_CONTROL_ON_HOLD,             /*!< Call must be on hold */
		FTY_REMOTE_CONTROL_MIC_ON,              /*!< Paramter: Pseudo call handle with the ID of the calling user (checked cc and provide-user-mic) if not -1 */
		FTY_REMOTE_CONTROL_MIC_OFF,             /*!< Paramter: Pseudo call handle with the ID of the calling user (checked cc, provide-user-mic and users mic) if not -1  */
		FTY_REMOTE_CONTROL_CAMP_ON              /*!< Call completion: camps on the busy callee of an outgoing call (switchboard's CallCompletion) */
	}

	/// <summary>
	/// Values are implicit and dense: appointment = 0, worship = 26, dnd = 27. Appending after dnd
	/// is the only change that keeps existing indices.
	/// </summary>
	public enum IPresenceActivity  // DONT CHANGE THE ORDER OR GAPS. Is used as indizies in Device.cs
	{
		appointment,
		away,
		breakfast,
		busy,
		dinner,
		holiday,
		intransit,
		lookingforwork,
		lunch,
		meal,
		meeting,
		onthephone,
		other,
		performance,
		permanentabsence,
		playing,
		presentation,
		shopping,
		sleeping,
		spectator,
		steering,
		travel,
		tv,
		unknown,
		vacation,
		working,
		worship,

		dnd
	};

	/// <summary>
	/// Bit flags meant to be combined with |. A new option needs its own bit, e.g. 0x0002, and None
	/// must stay 0.
	/// </summary>
	[Flags]
	public enum FlagsUpdateOptions
	{
		None = 0,
		SideProxyUserDBUpdate = 0x0001
	};

	/// <summary>
	/// Builds the wrapper for the given GUI form.
	/// </summary>
	public interface IPbxWrapperCreator
	{
		IPbxWrapper create( IPbxGui form );
	}

	public interface IPbxWrapper
	{
		#region configuration interface

		void ConfigReadFromFile(); // reread the configuration file
		bool ConfigSearchXmlList( string list, string node, string attr, string value );
		void ConfigWriteToFile(); // writes the current configuration to the file

		object ConfigGetValue( string name );
		void ConfigSetValue( string name, object val ); // sets a value in the "runtime config store"
		/// <summary>
		/// Sixteen values passed by ref, in the same order as ConfigSetLdapConfig takes them.
		/// </summary>
		void ConfigGetLdapConfig( ref string server, ref bool ldapTLS, ref string user, ref string password, ref string baseDN, ref string numberAttrs, ref string nameAttrs, ref string displayAttrs, ref string detailAttrs, ref string dlCC, ref string dlAC, ref string dlCol, ref string dlNTP, ref string dlITP, ref string filter, ref string dlSubscribers );
		void ConfigSetLdapConfig( string server, bool ldapTLS, string user, string password, string baseDN, string numberAttrs, string nameAttrs, string displayAttrs, string detailAttrs, string dlCC, string dlAC, string dlCol, string dlNTP, string dlITP, string filter, string dlSubscribers );

		WqConfig[] ConfigGetWqConfig(); // gets the wq config from the "runtime config store"
		void ConfigSetWqConfig( WqConfig[] wqs ); // sets the wq config to the "runtime config store"

		MessageTemplateConfig[] ConfigGetMessageTemplates();
		void ConfigSetMessageTemplates( MessageTemplateConfig[] templates );

		void ConfigNoSoapList(string pbxName, bool noSoap);

		#endregion

		#region pbx actions

		/// <summary>
		/// updateOptions is a FlagsUpdateOptions bit set; pass None for no option.
		/// </summary>
		void PbxSetupAsync( string appl, FlagsUpdateOptions updateOptions );
		void PbxShutdown(); // shuts down the pbx connection
		void PbxUserInitializeAsync( object context, bool isOperator, string name, bool request_xferred_calls, string hwID );
		void PbxBeginPoll(); // after this method has been called the methods GuiUpdateUser and GuiUpdateCall will be called repeatedly

		void PbxAcceptAsync( int call_handle ); // accept a call (answer)
		void PbxClearAsync( int call_handle ); // clear a call (hangup)

		void PbxRedirectAsync( int call_handle, string cn, string e164, string h323 );	// redirect a call and leave the current call
		void PbxRerouteAsync( int call_handle, string cn, string e164, string h323 );	// redirect a call and clear the current call
		void PbxTransferAsync( int call_handle_A, int call_handle_B ); // join two calls (transfer) into one
		void PbxCallAsync( int user_handle, string cn, string e164, string h323, bool no_cf );	//originate a call: if not no_cf respect call forward of the callee
		void PbxPickupAsync( object context, int user_handle, string cn, int call );
		void PbxLicenseAsync( string license ); // install the license string
		void PbxAdminAsync( object context, string xml, string loc ); // invoke a PBXAdmin method
		void PbxQueryDiversionAsync( object context, string cn, string loc ); // query call forward settings
		void PbxFindUserAsync( object context, string location, string cn, string h323, string e164, int count, bool noMaster );
		void PbxGetCallsAsync( object context, string cn, string loc );
		void PbxUserMessageAsync( object context, int user, string e164, string h323, string msg, string src_e164 );
		void PbxUserParkAsync( object context, int call, string user );
		void PbxUserRetrieveAsync( object context, int call );
		void PbxUserHoldAsync( object context, int call );
		/// <summary>
		/// activity is an IPresenceActivity, whose numeric order is fixed.
		/// </summary>
		void PbxSetPresenceAsync( string location, string guid, IPresenceActivity activity, string note ); // set presence text and activity
		void PbxVersionAsync(); // gets the firmware version
		/// <summary>
		/// rc is an IPBXUserRc value passed as its int, so the enum's numbering is the wire value.
		/// </summary>
		void PbxUserRcAsync( int call, int rc );
		void PbxTryReconnectLocation( string location );
		void PbxUserLocalNumAsync( int user, string num, object context );
		/// <summary>
		/// The result comes back through the ref parameter, not as a return value.
		/// </summary>
		void PbxUserLocalNumCached( int user, string nodeNumber, string e164, ref string result);
		string GetSupportStatistics();

		void WqSetNightSwitchAsync( WqConfig wqConfig, object context );
		void WqQueryNightSwitchAsync( string wqName, bool stateOnly, Object context );

		void JoinLeaveGroupAsync( string cn, string group, bool active, JoinLeaveGroupOperation operation, object context );

		#endregion

		#region directory helpers
		void DirectoryReverseLookupForCall( ICall call );

		void DirectoryGuessIsExternalCall( ICall call );

		void DirectoryReverseLookupForNumber( object context, string e164 );

		bool DirectoryIsNumberEligiblibleForLookup( string e164 );

		string DirectoryTryDialableNumberFromInternationalNumber( string e164 );
		#endregion

		#region administration
		void UserDiversionAdd( IDiversion div, string name, string loc );

		IUser[] GetPbxGroupMembers( string loc, string group );
		IUser[] GetAllUsers( string loc );

		IUser[] PbxFindPbxGroupMembers( string location, string group, string cn, string h323, string e164, int count );

		IGroup[] GetPbxGroups( string loc );

		IPBXProxyInfo[] GetPBXProxyInfos( string location );

		void UserDiversionDelete( IDiversion div, string name, string loc );
		IDiversion diversion_make( string type, string dest );

		ICall get_call_by_handle( int user_handle, int call_handle );
		IUser get_user_by_handle( int handle );
		IUser GetUserByGuid( String guid );
		System.Collections.ICollection get_user_collection();

		IRedialEntry[] RedialList_GetEntries();
		IRedialEntry RedialList_GetHead();

		System.Collections.Hashtable groups_get();
		int conf_count_calls( string confId );
		#endregion

		object QueryInfo( IQueryInfo info );

		string UserGetDepartmentByRegex( string inputName, string inputDisplay, ref string outName, ref string outDisplay );
	}
}
