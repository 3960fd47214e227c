using System;
using pelvovo.util;

namespace pelvovo.pbx {
	///<exclude/>
	public enum IJournalType {
		///<summary>Journal entry was neigher dispatched nor answered</summary>
		NONE,
		///<summary>Journal entry was dispatchend but not answered</summary>
		MISSED,
		///<summary>Journal entry was answered</summary>
		CONNECTED,
		///<summary>Journal entry was dispatchend and not answered but was delegated to another participant which answered the call</summary>
		DISPATCHED
	}

	///<exclude/>
	// This interface describes a single called number with its network information (and timestampts and such)
	public interface IJournalEntry {
		///<value>Type of Journal Entry (as specified by IJournalType)</value>
		IJournalType type { get; }
		///<value>DateTime of incoming call (<see cref="IPbx.DNSeizeIncoming(IDN)">DNSeizeIncoming</see>)</value>
		DateTime act_in { get; }
		///<value>Called Externsion Number (E.164)</value>
		string e164 { get; }
		///<value>Called Extension Alias</value> 
		string h323 { get; }
		///<value>Call was outbound or to another party in local domain (true) or inbound or to the local domain from an external domain (false)</value>
		bool outbound { get; }
		///<value>Application Context used by application to provide application-specific data</value>
		object app_context { get; set;}
	}
}
