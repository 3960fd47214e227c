/*
 * Enums and read-only interfaces through which the GUI sees PBX users, calls, groups, presence,
 * call forwarding and redial entries without depending on concrete wrapper classes. ICall and
 * IUser both let the GUI attach its own values by key through their application_context methods.
 */
using System;

namespace pelvovo.pbx
{
	/// <summary>
	/// user types
	/// </summary>
	public enum IUserType
	{
		// don't change order, or adjust Device.cs: UpdateIcon
		None,
		Other,
		Ep,
		Gw,
		Waiting,
		Vm,
		Loc,
		Map,
		Trunk,
		Dect,
		DirSearch,
		BC_Conf,
		Bool,
		Config,
		Mobility,
		Broadcast,
		DTMFControl,
		Executive
	};

	/// <summary>
	/// ICall.state and IUser.state are exposed as int, not as this enum.
	/// </summary>
	public enum ICallState
	{
		IDLE,
		SETUP,
		SETUP_ACK,
		CALL_PROC,
		ALERT,
		CONNECT,
		DISC_IN,
		DISC_OUT,
		PARKED
	};

	/// <summary>
	/// Action passed to IPbxGui.GuiUserDBUpdate.
	/// </summary>
	public enum IUserDBUpdateAction
	{
		unknown,
		add,
		update,
		remove,
		groupsHaveChanged
	};

	/// <summary>
	/// Operation argument of IPbxWrapper.JoinLeaveGroupAsync.
	/// </summary>
	public enum JoinLeaveGroupOperation
	{
		Unknown,
		Join,
		Leave,
		Query
	};

	public interface ICall
	{
		int handle { get; }
		string e164 { get; }
		bool outbound { get; }
		string h323 { get; }
		bool isAnonymous { get; }
		int state { get; }
		int user { get; }
		string leg2_e164 { get; }
		string leg2_h323 { get; }
		string leg2orig_e164 { get; }
		string leg2orig_h323 { get; }
		string ct_e164 { get; }
		string ct_h323 { get; }
		bool isXferredCall { get; }
		string xfer_e164 { get; }
		string xfer_h323 { get; }
		string leg1_e164 { get; }
		string leg1_h323 { get; }
		string this_e164 { get; }
		string this_h323 { get; }
		string confId { get; }
		bool parked { get; }
		string remark { get; set; }
		string display { get; set; }
		int cause { get; }
		bool isReverseLookupTriggered { get; set; }

		string get_state_text();
		void application_context_set( object hash, object val );
		object application_context_get_as( object hash, Type type );
		void application_context_remove( object hash );
		bool is_active();
		bool is_divertedByLeg2();
		bool is_divertedByLeg1();

		bool IsMicOff { get; }
		bool IsExternalCall { get; }
	}

	/// <summary>
	/// Returned by IPbxWrapper.diversion_make and passed to UserDiversionAdd and
	/// UserDiversionDelete together with a user name and a location.
	/// </summary>
	public interface IDiversion
	{
		IDiversionType type { get; set; }
		string dest { get; set; }
		string boolean { get; set; }
		string xml { get; set; }
	}

	public interface IGroup
	{
		string name { get; }
		bool active { get; }
		int memberCount { get; }
	}

	/// <summary>
	/// presenceActivity is an IPresenceActivity, whose member order must stay fixed because its
	/// values are used as indexes.
	/// </summary>
	public interface IPresence
	{
		bool hasPresenceActivity { get; }
		IPresenceActivity presenceActivity { get; }
		string status { get; }
		string note { get; }
		bool isLocallyHidden { get; }
		void Hide();
	}

	/// <summary>
	/// Items returned by IPbxWrapper.RedialList_GetEntries and RedialList_GetHead.
	/// </summary>
	public interface IRedialEntry
	{
		DateTime cTime { get; }
		string cn { get; }
		string e164 { get; }
		string h323 { get; }
		double MillisecondsSinceCreation();
		bool GuessEquality( string cn, string e164, string h323 );
	}

	/// <summary>
	/// Its three members match the fields given to IPbxGui.GuiAsyncQueryDiversionResult.
	/// </summary>
	public interface IUserCfg
	{
		IDiversion[] diversions { get; }
		string gi { get; }
		string description { get; }
	}

	/// <summary>
	/// Looked up through IPbxWrapper.get_user_by_handle and GetUserByGuid.
	/// </summary>
	public interface IUser
	{
		int handle { get; }
		string name { get; }
		string guid { get; }
		int state { get; }
		int alert { get; }
		int channel { get; }
		string e164 { get; }
		string h323 { get; }
		IGroup[] groups { get; }
		string loc { get; }
		string node { get; }
		string nodenum { get; }
		string nodenum_e164 { get; }
		IPresence presence { get; }
		IUserType usertype { get; }
		string other_usertype { get; }
		string disp { get; }
		string[] v10Email { get; }
		string v10Domain { get; }
		bool v10H323Email { get; }

		string GetV10EmailAddress();
		void application_context_set( object hash, object val );
		object application_context_get_as( object hash, Type type );
		void application_context_remove( object hash );

		ulong rxCfg { get; }
		ulong confirmCfg { get; set; }
		IUserCfg userCfg { get; }
	}
}
