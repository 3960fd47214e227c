using System;
using pelvovo.util;

namespace pelvovo.pbx
{
	/// <summary>
	/// Base di stato per le richieste asincrone. Consente di mettere in relazione la richiesta con la
	/// risposta.
	/// </summary>
	internal class AsyncRequestContext
	{
		/// <summary>
		/// lower: Backpointer alla classe che ha iniziato la richiesta <br/>
		/// </summary>
		protected Lower lower;
		/// <summary>
		/// userState: Puntatore alla rappresentazione interna dell'utente nella classe di stato
		/// per la richiesta LowerDB::FindUser. <br/>
		/// </summary>
		internal object userState;
		/// <summary>
		/// Reimplementazione come protected in sottoclassi
		/// </summary>
		internal AsyncRequestContext(Lower lower, object userState)
		{
			this.lower = lower;
			this.userState = userState;
		}
	}

	internal class FindUserContext: AsyncRequestContext
	{
		/// <summary>
		/// Stati della richiesta SOAP per l'individuazione di un utente
		/// </summary>
		internal enum State
		{
			/// <summary>
			/// non inizializzato
			/// </summary>
			UNKNOWN,
			/// <summary>
			/// cerca il documento XML dell'utente sul master
			/// </summary>
			SEARCH_MASTER_,
			/// <summary>
			/// cerca il documento XML dell'utente sulla posizione corriente
			/// </summary>
			SEARCH_USER,
			/// <summary>
			/// cerca l'URL della posizione cercata
			/// </summary>
			SEARCH_LOCATION,
			/// <summary>
			/// cerca l'URL della posizione cercata in corrispondenza dell'intermediario
			/// </summary>
			SEARCH_LOCATION_AT_BRIDGEHEAD,
			/// <summary>
			/// cerca la versione del sistema corrispondente alla posizione buscata
			/// </summary>
			SEARCH_VERSION_AT_BRIDGEHEAD,
			/// <summary>
			/// cerca il documento XML dell'utente presso la posizione relativa
			/// </summary>
			SEARCH_USER_AT_LOCATION,
			/// <summary>
			/// cerca l'utente presso il proxy radice
			/// </summary>
			SEARCH_USER_AT_ROOT_PROXY
		}

		/// <summary>
		/// Nome dell'utente dal documento utente <br/>
		/// </summary>
		internal string cn;
		/// <summary>
		/// Alias H.323 dell'utente, passato alla finestra di conversazione <br/>
		/// </summary>
		internal string h323;
		/// <summary>
		/// Numero E.164 dell'utente, passato alla finestra di conversazione <br/>
		/// </summary>
		internal string e164;
		/// <summary>
		/// Numero massimo di risposte attese <br/>
		/// </summary>
		internal int count;
		/// <summary>
		/// Stato della richiesta SOAP per la individuazione di un utente <br/>
		/// </summary>
		internal State state;
		/// <summary>
		/// Posizione nella quale è presumibilmente registrato l'utente <br/>
		/// </summary>
		internal string loc;
		/// <summary>
		/// Indirizzo IP del proxy presso noi abbiamo mandato l'ultima richiesta FindUser <br/>
		/// </summary>
		internal string ipLastProxy;
		/// <summary>
		/// destinataria dell'ultima richiesta LocationUrl <br/>
		/// </summary>
		internal string lastLocationURL;
		/// <summary>
		/// counter of retries
		/// </summary>
		internal int retries;
		/// <summary>
		/// if non null, try this proxy first to find a location (best effort)
		/// </summary>
		internal ProxyDBEntry triggeringProxy;


		/// <summary>
		/// Esegue la richiesta iniziale
		/// </summary>
		internal FindUserContext(Lower lower, State state, string location, string cn, string h323, string e164, int count, object userState): base(lower, userState)
		{
			this.state = state;
			this.cn = cn;
			this.h323 = h323;
			this.e164 = e164;
			this.count = count;
			this.loc = location;
						
		}

		/// <summary>
		/// retries, ipLastProxy, lastLocationURL and triggeringProxy are not copied, so a follow-up
		/// context starts with a fresh retry budget and no bridge head.
		/// </summary>
		internal FindUserContext(FindUserContext findCtx): base (findCtx.lower, findCtx.userState)
		{
			this.state = findCtx.state;
			this.cn = findCtx.cn;
			this.h323 = findCtx.h323;
			this.e164 = findCtx.e164;
			this.count = findCtx.count;
			this.loc = findCtx.loc;
		}

		/// <summary>
		/// SubmitRequest invia una richiesta di individuazione di un utente.
		/// </summary>
		internal void SubmitRequest()
		{
			ProxyDBEntry proxy;

			// Post-increment allows retries 0 through 3, so a context submits at most four times.
			// Recursive calls below and resubmissions from the completion handlers all count
			// against the same budget.
			if ( retries++ >= 4 ) /* Max 4 complete walks across the whole tree */
				return;

			switch ( state )
			{
				// With a known master the user is asked for directly. Otherwise the root is asked
				// for the url of location "_MASTER_", and LocationUrlCompleted stores it and moves
				// on to SEARCH_USER.
				case State.SEARCH_MASTER_:
					if ( (proxy = lower.locationDB.GetMasterProxy()) != null )
						SubmitFindUser(proxy);
					else if ( (proxy = lower.locationDB.GetRootProxy()) != null )
						SubmitLocationUrl(proxy, "_MASTER_", this);
					break;
				case State.SEARCH_LOCATION:
					if ( lower.locationDB.GetLocationProxy(loc) != null ) /* if we already know the proxy, let's just
																	 * ask for the user */
					{
						state = State.SEARCH_USER_AT_LOCATION;
						SubmitRequest();
						break;
					}
					// Proxy preference for the location lookup: triggeringProxy, then master, then
					// root.
					if ( triggeringProxy != null )
						proxy = triggeringProxy;
					else
						proxy = lower.locationDB.GetMasterProxy();
					if ( proxy == null )
						proxy = lower.locationDB.GetRootProxy();
					if ( proxy != null )
						SubmitLocationUrl(proxy, loc, this);
					break;
				case State.SEARCH_LOCATION_AT_BRIDGEHEAD:
					// lastLocationURL is the bridge head url; an empty value makes
					// GetOrAddBridgeHead return null and the search stops here.
					proxy = lower.locationDB.GetOrAddBridgeHead(lastLocationURL);
					if ( proxy != null )
						SubmitLocationUrl(proxy, loc, this);
					break;
				case State.SEARCH_VERSION_AT_BRIDGEHEAD:
					proxy = lower.locationDB.GetOrAddBridgeHead(lastLocationURL);
					if ( proxy != null )
						SubmitVersion(proxy, this);
					break;
				case State.SEARCH_USER:
					if ( (proxy = lower.locationDB.GetMasterProxy()) == null )
						proxy = lower.locationDB.GetRootProxy();
					if ( proxy != null )
						SubmitFindUser(proxy);
					break;
				case State.SEARCH_USER_AT_LOCATION:
					proxy = lower.locationDB.GetLocationProxy(loc);
					if ( proxy != null )
						SubmitFindUser(proxy);
					else
					{
						state = State.SEARCH_LOCATION;
						SubmitRequest();
					}
					break;
				case State.SEARCH_USER_AT_ROOT_PROXY:
					proxy = lower.locationDB.GetRootProxy();
					if ( proxy != null )
						SubmitFindUser(proxy);
					break;
			}
		}

		/// <summary>
		/// SubmitFindUser invia una SOAP FindUser (richiesta documento di configurazione XML di un utente)
		/// </summary>
		private void SubmitFindUser(ProxyDBEntry proxy)
		{
			com.pelvovo.www.pbx pbxProxy;
			
			// Nothing is sent when the proxy has no request object, is marked noSoap (every bridge
			// head is), or when no search key is set.
			if ( (pbxProxy = proxy.GetReqProxy()) == null || proxy.noSoap || (cn == null && h323 == null && e164 == null) )
				return;

			if ( Tracer.traceToBuf )
				Tracer.WriteLine("FindUser: ip={0} cn='{1}' h323='{2}' e164='{3}' cnt='{4}'",
					proxy.ip, 
					cn != null ? cn : "",
					h323 != null ? h323 : "",
					e164 != null ? e164 : "",
					count);
			// ipLastProxy is stored before sending so SearchHasEnded can compare it with the proxy
			// known for the user's location.
			ipLastProxy = proxy.ip;
			pbxProxy.FindUserAsync("false", "true", "true", "true", cn, h323, e164, count, 0, false, this);
		}

		/// <summary>
		/// SubmitLocationUrl invia una SOAP LocationUrl, richiesta del URL di una posizione, ossia della
		/// proxy corrispondente e dell'intermediario.
		/// </summary>
		private void SubmitLocationUrl(ProxyDBEntry proxy, string loc, object userState)
		{
			com.pelvovo.www.pbx pbxProxy;

			if ( (pbxProxy = proxy.GetReqProxy()) == null )
				return;

			if ( Tracer.traceToBuf )
				Tracer.WriteLine("FindCtx.LocationUrl: @ip={0} loc='{1}'", proxy.ip, loc);
			
			ipLastProxy = proxy.ip;
			pbxProxy.LocationUrlAsync("false", "true", "true", "true", loc, false, userState);
		}

		/// <summary>
		/// SubmitVersion invia una SOAP Version, richiesta della versione del sistema
		/// </summary>
		private void SubmitVersion(ProxyDBEntry proxy, object userState)
		{
			com.pelvovo.www.pbx pbxProxy;

			if ( (pbxProxy = proxy.GetReqProxy()) == null )
				return;

			if ( Tracer.traceToBuf )
				Tracer.WriteLine("FindCtx.Version: @ip={0}", proxy.ip);

			ipLastProxy = proxy.ip;
			pbxProxy.VersionAsync(userState);
		}

		/// <summary>
		/// Controlla se la zona dell'ultima richiesta FindUser contiene già la posizione
		/// che corrisponde all'utente
		/// </summary>
		private bool SearchHasEnded(com.pelvovo.www.UserInfo ui)
		{
			if ( ui.loc == null || ui.loc.Length == 0 )
				return true;

			/* We may prefer asking directly to other proxies stored in db; double scanning avoided. */
			if ( ui.loc != null && ui.loc.Length > 0 )
			{
				// Example: the user reports location X, X is mapped to a proxy at IP A, and the
				// last FindUser went to IP B, so the search continues at A. If X is mapped to B,
				// the proxy already asked was the right one.
				ProxyDBEntry db = lower.locationDB.GetLocationProxy(ui.loc);
				if ( db != null && db.ip != null && !db.ip.Equals(ipLastProxy))
					return false;
			}

			/* l'utente ha una sede 
			 * Se il comando aveva gia' una locazione dall'utente, non richiedere */
			if ( loc != null && loc.Length > 0 )
				return true;
			return false;
		}

		/// <summary>
		/// risultato della richiesta FindUser
		/// </summary>
		internal void FindUserCompleted(object e)
		{
			com.pelvovo.www.FindUserCompletedEventArgs a = (com.pelvovo.www.FindUserCompletedEventArgs) e;
			FindUserContext ctx = (FindUserContext) a.UserState;

			// With no upperFindUserResult registered, the whole reply is dropped and no follow-up
			// search runs.
			if ( lower.upperFindUserResult != null )
			{
				com.pelvovo.www.UserInfo[] arrUser = (com.pelvovo.www.UserInfo[]) a.Result;
				int size = arrUser.Length;
				int nr = 0;

				foreach ( com.pelvovo.www.UserInfo ui in arrUser )
				{
					bool searchHasEnded;

					com.pelvovo.www.UserInfo[] arrUserSingle = new com.pelvovo.www.UserInfo[1];
					arrUserSingle[0] = ui;
					searchHasEnded = SearchHasEnded(ui);
					// The missing loc is filled in from the context before the single-element
					// array is passed up, so the receiver already sees it.
					if ( searchHasEnded && (ui.loc == null || ui.loc.Length <= 0) && ctx.loc != null )
						ui.loc = ctx.loc; /* Tweak when this information is missing */
					// Each user is reported alone with the batch size and its zero-based index nr,
					// so the receiver can tell when the last one of this reply has arrived.
					lower.upperFindUserResult(new LowerFindUserResult(arrUserSingle,
						ctx.userState,
						a.Error,
						size,
						nr++));
					// Users of type "loc" trigger a location proxy check, keyed by the H.323 alias
					// or, if that is empty, by the name.
					if ( "loc".Equals(ui.type) ) /* Prefetch location proxy */
						lower.CheckForLocationProxy(string.IsNullOrEmpty(ui.h323) ? ui.cn : ui.h323, null);
					if ( !searchHasEnded )
					{
						// The follow-up asks for this one user only (count 1) at the location the
						// user reported, starting with SEARCH_LOCATION.
						FindUserContext nextFindCtx = new FindUserContext(ctx);
						nextFindCtx.cn = ui.cn;
						nextFindCtx.e164 = ui.e164;
						nextFindCtx.h323 = ui.h323;
						nextFindCtx.count = 1;
						nextFindCtx.state = pelvovo.pbx.FindUserContext.State.SEARCH_LOCATION;
						nextFindCtx.loc = ui.loc;
						nextFindCtx.SubmitRequest();
					}
				}
			}
		}

		/// <summary>
		/// risultato della richiesta LocationUrl
		/// </summary>
		internal void LocationUrlCompleted(object e)
		{
			com.pelvovo.www.LocationUrlCompletedEventArgs a = (com.pelvovo.www.LocationUrlCompletedEventArgs) e;
			FindUserContext ctx = (FindUserContext) a.UserState;

			if ( Tracer.traceToBuf )
				Tracer.WriteLine("FindCtx.LocationUrlCompleted: @last='{0} loc='{1}' state={2} res='{3}'", ipLastProxy != null ? ipLastProxy : "", this.loc, this.state.ToString(), a != null ? a.Result : "");

			com.pelvovo.www.pbx proxy = lower.GetReqProxy();

			// Without a request object in lower, the reply is dropped and the search stops.
			if ( proxy == null ) return;

			string proxyUrl = null;
			switch ( state )
			{
				case State.SEARCH_MASTER_:
					// The master is stored only when neither isDynPbx nor noMasterSearch is set.
					// The search continues with SEARCH_USER either way, and that step falls back
					// to the root.
					if ( !lower.isDynPbx && !lower.noMasterSearch )
						lower.locationDB.SetMasterProxy(lower.TweakLocationUrl(a.Result));
					state = State.SEARCH_USER;
					SubmitRequest();
					break;
				case State.SEARCH_LOCATION:
				case State.SEARCH_LOCATION_AT_BRIDGEHEAD:
					proxyUrl = lower.TweakLocationUrl(a.Result);
					if ( Tracer.traceToBuf )
						Tracer.WriteLine("\trx-locationURL='" + proxyUrl + "'");
					// An empty reply ends the search. Otherwise the bridge head at that url is
					// asked for its version, to confirm which location it serves.
					if ( proxyUrl != null && proxyUrl.Length > 0 )
					{
						this.state = State.SEARCH_VERSION_AT_BRIDGEHEAD;
						this.lastLocationURL = proxyUrl;
						SubmitRequest(); /* continue search engine */
					}
					break;
				case State.SEARCH_USER:
					break;
			}
		}

		/// <summary>
		/// risultato della richiesta Version
		/// </summary>
		internal void VersionCompleted(object e)
		{
			com.pelvovo.www.VersionCompletedEventArgs a = (com.pelvovo.www.VersionCompletedEventArgs) e;
			FindUserContext ctx = (FindUserContext) a.UserState;
			
			if ( Tracer.traceToBuf )
				Tracer.WriteLine("FindCtx.VersionCompleted: @last='{0} loc='{1}' state={2}", 
					this.ipLastProxy != null ? this.ipLastProxy : "", this.loc, this.state.ToString());

			if ( Tracer.traceToBuf )
				Tracer.WriteLine("\trx-Version: loc='{0} gk='{1}' fw='{2}' ", a.Location, 
					a.GatekeeperID,
					a.FirmwareVersion);

			com.pelvovo.www.pbx proxy = lower.GetReqProxy();

			if ( proxy == null ) return;

			switch ( state )
			{
				// The url is bound to the location only if the bridge head reports the same
				// location, compared without case. Nothing is resubmitted here; later requests for
				// this location find the mapping through GetLocationProxy.
				case State.SEARCH_VERSION_AT_BRIDGEHEAD:
					if ( string.Compare(this.loc, a.Location, true) == 0 ) /* trust on evidence */
						lower.locationDB.SetLocationProxy(this.lastLocationURL, this.loc);
					break;
			}
		}
	}

	internal class GetCallsContext: AsyncRequestContext
	{
		/// <summary>
		/// Stati della richiesta SOAP
		/// </summary>
		internal enum State
		{
			/// <summary>
			/// non inizializzato
			/// </summary>
			UNKNOWN,
			/// <summary>
			/// chiede lo stato telefonico di un utente
			/// </summary>
			GET_CALLS
		}

		/// <summary>
		/// Nome dell'utente di cui si vogliono conoscere le conversazioni <br/>
		/// </summary>
		internal string cn;
		/// <summary>
		/// Stato della richiesta SOAP per l'individuazione delle conversazioni <br/>
		/// </summary>
		internal State state;
		/// <summary>
		/// Posizione nella quale è presumibilmente registrato l'utente <br/>
		/// </summary>
		internal string loc;

		/// <summary>
		/// Esegue la richiesta iniziale
		/// </summary>
		internal GetCallsContext(Lower lower, State state, string cn, string loc, object userState): base(lower, userState)
		{
			this.state = state;
			this.cn = cn;
			this.loc = loc;
		}

		/// <summary>
		/// SubmitRequest invia una richiesta di individuazione delle conversazioni di un utente.
		/// </summary>
		internal void SubmitRequest()
		{
			ProxyDBEntry proxy = null;

			switch ( state )
			{
				case State.GET_CALLS:
					// The nested ifs without braces form a chain: the master is tried only when
					// the location is unknown, and the root only when there is no master either.
					if ( (proxy = lower.locationDB.GetLocationProxy(loc)) == null )
					/* Owner does not have a location or location is unknown */
					if ( (proxy = lower.locationDB.GetMasterProxy()) == null )
					proxy = lower.locationDB.GetRootProxy();
					if ( proxy != null )
						proxy.CallsAsync(cn, this);
					break;
			}
		}

		internal void GetCallsCompleted(object e)
		{
			com.pelvovo.www.CallsCompletedEventArgs a = (com.pelvovo.www.CallsCompletedEventArgs) e;
			GetCallsContext ctx = (GetCallsContext) a.UserState;

			if ( lower.upperCallsResult != null )
			{
				com.pelvovo.www.CallInfo[] arrCalls = (com.pelvovo.www.CallInfo[]) a.Result;

				lower.upperCallsResult(new LowerResult(arrCalls, ctx.userState, a.Error));
			}
		}

	}

	/// <summary>
	/// Classe di stato per il trasferimento del documento XML di configurazione
	/// </summary>
	internal class AdminContext: AsyncRequestContext
	{
		///<summary>
		/// Stati per la gestione dell'operazione SOAP
		///</summary>
		internal enum State
		{
			/// <summary>
			/// non inizializzato
			/// </summary>
			UNKNOWN
		}
		/// <summary>
		/// Documento XML di configurazione con informazioni riguardanti l'utente ed il PBX
		/// </summary>
		internal string xml;
		/// <summary>
		/// Stato dell'operazione
		/// </summary>
		internal State state;
		/// <summary>
		/// Armiente dell'utente (trasmessa quasi sempre per completezza)
		/// </summary>
		internal string loc;

		internal AdminContext(Lower lower, string xml, string loc, object userState) : base(lower, userState)
		{
			this.state = State.UNKNOWN;
			this.xml = xml;
			this.loc = loc;
		}

		internal void SubmitRequest()
		{
			ProxyDBEntry proxy = null;

			// The fallback order is location proxy, then master, then root. If none exists,
			// nothing is sent and no result is reported.
			proxy = lower.locationDB.GetLocationProxy(loc);
			if ( proxy == null )
				proxy = lower.locationDB.GetMasterProxy();
			if ( proxy == null )
				proxy = lower.locationDB.GetRootProxy();
			if ( proxy != null )
			{
				if ( Tracer.traceToBuf )
					Tracer.WriteLine("Admin: ip={0} xml='{1}'", proxy.ip, xml);
				proxy.AdminAsync(this.xml, this);
			}
		}

		internal void AdminCompleted(object e)
		{
			com.pelvovo.www.AdminCompletedEventArgs a = (com.pelvovo.www.AdminCompletedEventArgs) e;

			if ( lower.upperAdminResult != null )
				lower.upperAdminResult(new LowerResult(a.Result, this.userState, null));
		}
	}

	/// <summary>
	/// Classe di stato per l'interrogazione del documento di configurazione
	/// </summary>
	internal class UserCfgQueryContext: AsyncRequestContext
	{
		///<summary>
		/// Stati per la gestione dell'operazione SOAP
		///</summary>
		internal enum State
		{
			/// <summary>
			/// non inizializzato
			/// </summary>
			UNKNOWN
		}
		/// <summary>
		/// Documento XML di configurazione con informazioni riguardanti l'utente ed il PBX
		/// </summary>
		internal string xml;
		/// <summary>
		/// Stato dell'operazione
		/// </summary>
		internal State state;

		private ProxyDBEntry proxy;
		private string guid;

		/// <summary>
		/// lower is null here; this context reaches only the proxy passed in.
		/// </summary>
		internal UserCfgQueryContext(ProxyDBEntry proxy, string guid, string cn, object userState): base(null, userState)
		{
			this.proxy = proxy;
			this.guid = guid;
			state = State.UNKNOWN;
			// Escape keeps quotes, ampersands and angle brackets in cn from breaking out of the
			// attribute.
			xml = "<show><user cn=\"" + System.Security.SecurityElement.Escape(cn) + "\"></user></show>";
		}

		internal void SubmitRequest()
		{
			if ( proxy != null )
			{
				if ( Tracer.traceToBuf )
					Tracer.WriteLine("UserCfgQueryContext: Admin: ip={0} xml='{1}'", proxy.ip, xml);
				proxy.AdminAsync(xml, this);
			}
		}

		internal void AdminCompleted(object e)
		{
			System.Xml.XmlDocument xd;
			com.pelvovo.www.AdminCompletedEventArgs args = (com.pelvovo.www.AdminCompletedEventArgs) e;

			string msn = null;
			string handsfree = null;
			xd = new System.Xml.XmlDocument();
			// LoadXml throws on a malformed reply, and then the update and Clear below are
			// skipped.
			xd.LoadXml(args.Result);
			Diversion[] diverts = AdminUtil.Read_Diversions_Et_Al(xd, ref msn, ref handsfree);

			proxy.UpdateUserCfg(guid, diverts, msn, handsfree);

			// After Clear the context is spent: SubmitRequest finds no proxy and sends nothing.
			Clear();
		}

		/// <summary>
		/// clear removes the cross references in this context to allow garbage collection
		/// </summary>
		private void Clear()
		{
			proxy = null;
			xml = null;
			guid = null;
		}
	}

}
