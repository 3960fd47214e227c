// contains all code which handles the data structures below User

using System;
using System.Collections;

using pelvovo.ldap;
using pelvovo.util;

namespace pelvovo.pbx
{
  class Call: dlist_node, ICall
  {
    // bits of the state field which hold the call state
    internal const int STATE_MASK = 0x0F;

    // the call handle (locally generated handle, which is unique per webserver-session)
    private int p_handle;
    public int handle
    {
      get { return p_handle; }
      set { p_handle = value; }
    }

    // E164 of peer (maybe null)
    private string p_e164;
    public string e164
    {
      get { return p_e164; }
      set { p_e164 = value; }
    }

    // whether we originated the call
    private bool p_outbound;
    public bool outbound
    {
      get { return p_outbound; }
      set { p_outbound = value; }
    }

    // whether the peer of the call is anonymous
    private bool p_isAnonymous;
    public bool isAnonymous
    {
      // An inbound call is never reported as anonymous. An outbound call with neither e164 nor
      // h323 counts as anonymous whatever the stored flag says.
      get
      {
        if (!this.p_outbound)
        {
          return false;
        }

        if (string.IsNullOrEmpty(e164) && string.IsNullOrEmpty(h323))
        {
          return true;
        }

        return this.p_isAnonymous;
      }
      set { this.p_isAnonymous = value; }
    }


    // H323 of peer (maybe null)
    private string p_h323;
    public string h323
    {
      get { return p_h323; }
      set { p_h323 = value; }
    }

    // The call state (handling bitmask according protocol v9-application-reference.pdf ln. 758-..)
    private int p_state;
    public int state
    {
      get { return p_state; }
      set { p_state = value; }
    }

    // The user-handle connected to the call.
    private int p_user;
    public int user
    {
      get { return p_user; }
      set { p_user = value; }
    }

    // Leg2 (the outbound call branch ..)
    private string p_leg2_e164;
    public string leg2_e164
    {
      get { return p_leg2_e164; }
      set { p_leg2_e164 = value; }
    }

    // Leg2 (the outbound call branch ..)
    private string p_leg2_h323;
    public string leg2_h323
    {
      get { return p_leg2_h323; }
      set { p_leg2_h323 = value; }
    }

    // "anonymous call by.." or "diverted by callback"
    // is null in case of regular outbound call
    private string p_leg2orig_e164;
    public string leg2orig_e164
    {
      get { return p_leg2orig_e164; }
      set { p_leg2orig_e164 = value; }
    }

    // "anonymous call by.." or "diverted by callback"
    // is null in case of regular outbound call
    private string p_leg2orig_h323;
    public string leg2orig_h323
    {
      get { return p_leg2orig_h323; }
      set { p_leg2orig_h323 = value; }
    }

    // "Consult Transfer" target
    private string p_ct_e164;
    public string ct_e164
    {
      get { return p_ct_e164; }
      set { p_ct_e164 = value; }
    }

    // "Consult Transfer" target
    private string p_ct_h323;
    public string ct_h323
    {
      get { return p_ct_h323; }
      set { p_ct_h323 = value; }
    }

    // "Blind Transfer" target
    private string p_xfer_e164;
    public string xfer_e164
    {
      get { return p_xfer_e164; }
      set { p_xfer_e164 = value; }
    }

    // is this call the consequence of a "Blind Transfer"?
    private bool p_isXferredCall;
    public bool isXferredCall
    {
      get { return p_isXferredCall; }
      set { p_isXferredCall = value; }
    }

    // "Blind Transfer" target
    private string p_xfer_h323;
    public string xfer_h323
    {
      get { return p_xfer_h323; }
      set { p_xfer_h323 = value; }
    }

    // Leg1 (the inbound call branch ..)
    private string p_leg1_e164;
    public string leg1_e164
    {
      get { return p_leg1_e164; }
      set { p_leg1_e164 = value; }
    }

    // Leg1 (the inbound call branch ..)
    private string p_leg1_h323;
    public string leg1_h323
    {
      get { return p_leg1_h323; }
      set { p_leg1_h323 = value; }
    }

    // used to indentfiy different local connected legs
    private string p_this_e164;
    public string this_e164
    {
      get { return p_this_e164; }
      set { p_this_e164 = value; }
    }

    // used to indentfiy different local connected legs
    private string p_this_h323;
    public string this_h323
    {
      get { return p_this_h323; }
      set { p_this_h323 = value; }
    }

    // the initiator of the conf and the conference id, maybe null
    private string p_confId;
    public string confId
    {
      get { return p_confId; }
      set { p_confId = value; }
    }

    // is this call parked?
    private bool p_parked;
    public bool parked
    {
      get { return p_parked; }
      set { p_parked = value; }
    }

    // is this call mute
    private bool p_IsMicOff;
    public bool IsMicOff
    {
      get { return p_IsMicOff; }
      set { p_IsMicOff = value; }
    }

    // is this call external?
    private bool p_IsExternalCall;
    public bool IsExternalCall
    {
      get { return p_IsExternalCall; }
      set { p_IsExternalCall = value; }
    }

    // indicate whether the external state has been checked with a invoked h323 gatekeeper method
    private bool p_IsExternalCallChecked;
    internal bool IsExternalCallChecked
    {
      get { return p_IsExternalCallChecked; }
      set { p_IsExternalCallChecked = value; }
    }

    // give a remarks to a call
    private string p_remark;
    public string remark
    {
      get { return p_remark; }
      set { p_remark = value; }
    }

    //display from
    private string p_display;
    public string display
    {
      get { return p_display; }
      set { p_display = value; }
    }

    // call cause for callers which are waiting in a queue.
    private int p_cause;
    public int cause
    {
      get { return p_cause; }
      set { p_cause = value; }
    }

    // application_context
    internal System.Collections.Hashtable application_context = null;
    internal bool p_isReverseLookupTriggered;
    public bool isReverseLookupTriggered
    {
      get { return p_isReverseLookupTriggered; }
      set { p_isReverseLookupTriggered = value; }
    }


    internal Call(pelvovo.pbx.com.pelvovo.www.CallInfo c)
    {
      this.Update(c, false);

      // parked is derived from the initial state only. Update does not refresh it.
      this.parked = ((ICallState)(c.state & Call.STATE_MASK) == ICallState.PARKED);
    }

    internal Call(pelvovo.pbx.com.pelvovo.www.CallInfo c, bool forceConfId)
    {
      this.Update(c, forceConfId);
      this.parked = ((ICallState)(c.state & Call.STATE_MASK) == ICallState.PARKED);
    }


    /// <summary>
    /// Called again on every CallInfo for the same handle. leg2, leg2orig, leg1, xfer, display and
    /// confId are filled only once and then kept. peer, state, user, ct and this are overwritten
    /// each time, and cause only when a positive reason arrives.
    /// </summary>
    internal void Update(pelvovo.pbx.com.pelvovo.www.CallInfo c, bool forceConfId)
    {
      pelvovo.pbx.com.pelvovo.www.No peer = null;
      pelvovo.pbx.com.pelvovo.www.No peerleg2 = null;
      pelvovo.pbx.com.pelvovo.www.No peerleg2orig = null;
      pelvovo.pbx.com.pelvovo.www.No ct = null;
      pelvovo.pbx.com.pelvovo.www.No ctcall = null;
      pelvovo.pbx.com.pelvovo.www.No thiscall = null;
      pelvovo.pbx.com.pelvovo.www.No thiscalled = null;

      // Stays 0 unless PeerLeg2Ct reports a redirecting reason, and cause is then left unchanged.
      int redirectingReason = 0; // assume normal call

      Upper.PeerLeg2Ct(c, ref peer, ref peerleg2, ref peerleg2orig, ref ct, ref ctcall, ref thiscalled, ref thiscall, ref redirectingReason);


      this.handle = c.call;
      
      this.e164 = peer.e164;
      this.h323 = peer.h323;
      
      this.state = c.state;

      this.user = c.user;
            
      // set if not already set (exist for diverted calls)
      if (peerleg2 != null
          && string.IsNullOrEmpty(this.leg2_e164)
          && string.IsNullOrEmpty(this.leg2_h323))
      {
        this.leg2_e164 = peerleg2.e164;
        this.leg2_h323 = peerleg2.h323;
      }

      // set if not already set (exist for anonymous and diverted calls)
      if (peerleg2orig != null
          && string.IsNullOrEmpty(this.leg2orig_e164)
          && string.IsNullOrEmpty(this.leg2orig_h323))
      {
        this.leg2orig_e164 = peerleg2orig.e164;
        this.leg2orig_h323 = peerleg2orig.h323;
      }

      // set ct stuff and error-handling
      if (ct != null)
      {
        this.ct_e164 = ct.e164;
        this.ct_h323 = ct.h323;
      }

      // explicitly set "forceConfId" to "true" because we definitly transfer the target to local connected party
      if (ctcall != null && this.isXferredCall == false)
      {
        // Only the first update that carries a ctcall marks the call as transferred. Later updates
        // leave the xfer fields alone because isXferredCall is already true.
        forceConfId      = true;
        this.isXferredCall = true;
        this.xfer_e164 = ctcall.e164;
        this.xfer_h323 = ctcall.h323;
      }

      // set thiscalled stuff
      if (thiscalled != null
          && string.IsNullOrEmpty(this.leg1_e164)
          && string.IsNullOrEmpty(this.leg1_h323))
      {
        this.leg1_e164 = thiscalled.e164;
        this.leg1_h323 = thiscalled.h323;
      }

      // set thiscall stuff
      if (thiscall != null)
      {
        this.this_e164 = thiscall.e164;
        this.this_h323 = thiscall.h323;
      }

      // set cause if redirectingReason is set
      if (redirectingReason > 0)
      {
        this.cause = redirectingReason;
      }

      // check if there is a common conf id
      ICallState mystate = (ICallState)(this.state & Call.STATE_MASK);
      // SETUP and PARKED calls always get a conference id. This is why add_call can expect confId
      // on a new SETUP call even though the constructor passes false.
      if (mystate == ICallState.SETUP       ||
          mystate == ICallState.PARKED)
      {
        forceConfId = true;
      }


      // set if available and not already set
      if (peer != null
          && !string.IsNullOrEmpty(peer.dn)
          && string.IsNullOrEmpty(this.display))
      {
        this.display = peer.dn;
      }


      if (forceConfId)
      {
        // set confId for later usage
        if (this.confId == null)
        {
          this.confId = Upper.ConfId(c);
        }
      }

      if (Tracer.traceToBuf)
      {
        Tracer.WriteLine(
          "\tCall.Upd={0} peer={1}:{2} leg2={3}:{4} leg2orig={5}:{6} ct={7}:{8} xfer={9}:{10} leg1={11}:{12} this={13}:{14} cn={15} dn={16} active={17} callstate={18} user={19} state={20}",
          new object[] {
            this.handle,
            (this.e164 != null ? this.e164 : ""), (this.h323 != null ? this.h323 : ""),
            (this.leg2_e164 != null ? this.leg2_e164 : ""), (this.leg2_h323 != null ? this.leg2_h323 : ""),
            (this.leg2orig_e164 != null ? this.leg2orig_e164 : ""), (this.leg2orig_h323 != null ? this.leg2orig_h323 : ""),
            (this.ct_e164 != null ? this.ct_e164 : ""), (this.ct_h323 != null ? this.ct_h323 : ""),
            (this.xfer_e164 != null ? this.xfer_e164 : ""), (this.xfer_h323 != null ? this.xfer_h323 : ""),
            (this.leg1_e164 != null ? this.leg1_e164 : ""), (this.leg1_h323 != null ? this.leg1_h323 : ""),
            (this.this_e164 != null ? this.this_e164 : ""), (this.this_h323 != null ? this.this_h323 : ""),
            (peer != null ? peer.cn : ""), (peer != null ? peer.dn : ""),
            this.is_active(),
            ((this.state & Call.STATE_MASK) < Call.state_text.Length ? Call.state_text[this.state & Call.STATE_MASK] : "unknown call state"),
            this.user, this.state
          });
      }

      if (!string.IsNullOrEmpty(this.confId))
      {
        Tracer.WriteLine("\t\tconf={0}", new object[] { this.confId });
      }

      if (this.IsExternalCall)
      {
        Tracer.WriteLine("\t\texternal=true", new object[0]);
      }
    }

    /// <summary>
    /// Indexed by state &amp; STATE_MASK. Masked values 9 to 15 have no entry, so readers must
    /// check the length first, as get_state_text does.
    /// </summary>
    internal static string[] state_text = new string[] { "Idle", "Setup", "SetupAck", "CallProc", "Alert", "Connect", "Disc-In", "Disc-Out", "Parked" };

    public string get_state_text()
    {
      try
      {
        if ((this.state & Call.STATE_MASK) >= Call.state_text.Length)
        {
          return "unknown-call-state";
        }

        return Call.state_text[this.state & Call.STATE_MASK];
      }
      catch (System.Exception ex)
      {
        throw ex;
      }
    }


    // set the IGuiCtx in application_context hash with val
    public void application_context_set(object hash, object val)
    {
      try
      {
        if (this.application_context == null)
        {
          // Created lazily on the first set with capacity 5. Get and remove treat a missing table
          // as empty.
          this.application_context = new System.Collections.Hashtable(5);
        }
        // Hashtable.Add throws on a duplicate key, so an existing entry is removed first. As a
        // result, set replaces the value.
        if (this.application_context.Contains(hash))
        {
          this.application_context.Remove(hash);
        }
        this.application_context.Add(hash, val);
      }
      catch (System.Exception ex)
      {
        throw ex;
      }
    }


    // obtain the val of hash from application_context
    public object application_context_get_as(object hash, System.Type type)
    {
      try
      {
        if (this.application_context == null || !this.application_context.Contains(hash))
        {
          return null;
        }
        object val = this.application_context[hash];
        // Matches either the exact runtime type or any type implementing an interface whose simple
        // name equals type.Name. Base classes do not match. Interfaces are compared by name only,
        // not by namespace.
        if (val != null && val.GetType() == type)
        {
          return val;
        }
        else
        {
          System.Type type2 = val.GetType();
          if (type2 != null && type2.GetInterface(type.Name) != null)
          {
            return val;
          }
          return null;
        }
      }
      catch (System.Exception ex)
      {
        throw ex;
      }
    }
    

    // remove hash from application_context
    public void application_context_remove(object hash)
    {
      try
      {
        if (this.application_context == null || !this.application_context.Contains(hash))
        {
          return;
        }
        this.application_context.Remove(hash);
      }
      catch (System.Exception ex)
      {
        throw ex;
      }
    }


    // is this call in active state (= connected) or pending (=alerting, etc.)
    public bool is_active()
    {
      // Only CONNECT counts. Setup, alerting and the other pending states return false.
      if ((ICallState)(this.state & Call.STATE_MASK) == ICallState.CONNECT)
      {
        return true;
      }

      return false;
    }



    public  bool is_divertedByLeg2()
    {
      // True if either leg2 field is non-empty, so an h323-only diversion also counts.
      return (!string.IsNullOrEmpty(this.leg2_e164) || !string.IsNullOrEmpty(this.leg2_h323));
    }

    public bool is_divertedByLeg1()
    {
      return (!string.IsNullOrEmpty(this.leg1_e164) || !string.IsNullOrEmpty(this.leg1_h323));
    }


    // remove all members
    internal void Clear()
    {
      // Only the application context is emptied. The call's own fields stay as they are.
      if (this.application_context == null)
      {
        return;
      }

      this.application_context.Clear();
    }
  };

  // A collection of all ongoing calls and their mutual relations.

  class CallList
  {
    // child's in set
    private Hashtable hash_calls = new Hashtable(20);
    // list in which the items are sorted
    dlist list_calls = new dlist();

    // public var
    internal int Count = 0;

    
    internal CallList()
    {
    }

    internal void Clear(IPbxGui form)
    {
      IEnumerator it = hash_calls.GetEnumerator();
      while (it.MoveNext())
      {
        DictionaryEntry de = (DictionaryEntry)it.Current;
        Call call = (Call)de.Value;
        
        // The form argument is used only when there is no Upper.s_upper instance.
        if (Upper.s_upper != null)
        {
          Upper.s_upper.GuiRemoveCall(call);
        }
        else
        {
          form.GuiRemoveCall(call);
        }
        
        call.Clear();
      }

      hash_calls.Clear();
      list_calls.Clear();
    }


    // Add, update or remove a Call object from the local bookkeeping lists.
    internal void CallHandler(pelvovo.pbx.com.pelvovo.www.CallInfo c, bool outbound, Upper parent)
    {
      Call call = this.search_call(c.call);

      // An idle or inactive CallInfo always takes the removal path, even for an unknown handle;
      // remove_call then does nothing. A call first seen in that state is never added.
      if (((ICallState)(c.state & Call.STATE_MASK) == ICallState.IDLE) || c.active == false)
      {
        // remove call obj
        this.remove_call(c.call, parent);
      }
      else if (call == null)
      {
        // add new call obj
        Call newcall = new Call(c);
        // The stored flag is the negation of the argument, so callers pass the opposite sense of
        // what the Call keeps in outbound.
        newcall.outbound = !outbound;

        this.add_call(c.call, newcall, parent);
      }
      else
      {
        // update call obj
        this.update_call(c, call, parent);
      }
    }


    internal Call search_call(int call_handle)
    {
      return (Call)hash_calls[call_handle];
    }


    private void add_call(int call_handle, Call call, Upper parent)
    {
      // Hashtable.Add throws if the handle is already present. CallHandler only gets here after
      // search_call returned null.
      hash_calls.Add(call_handle, call);
      list_calls.add_tail(call);

      // Only SETUP or transferred calls that already have a confId are registered in list_confs.
      if (((ICallState)(call.state & Call.STATE_MASK) == ICallState.SETUP)
        || (call.isXferredCall))
      {
        if (call.confId != null)
        {
          parent.list_confs.Add(call);
        }
      }
      
      if (parent.gui != null)
      {
        // do a reverse lookup for call.
        parent.DirectoryGuessIsExternalCall(call);

        // update gui
        parent.gui.GuiAddCall(call);
      }

      this.Count++;
    }

    private void update_call(pelvovo.pbx.com.pelvovo.www.CallInfo c, Call call, Upper parent)
    {
      call.Update(c, false);

      if (parent.gui != null)
      {
        parent.gui.GuiUpdateCall(call);
      }
    }

    private void remove_call(int call_handle, Upper parent)
    {
      Call call = (Call)hash_calls[call_handle];

      if (call == null)
      {
        return;
      }

      //change listview element to removed
      if (parent != null)
      {
        parent.GuiRemoveCall(call);
      }
      // The Call is cleared only after the gui has been told to remove it.
      call.Clear();
      this.hash_calls.Remove(call_handle);
      this.list_calls.remove(call);
      // Count is kept in step with hash_calls by add_call and remove_call only.
      this.Count--;


      // try to remove from confs
      parent.list_confs.Remove(call, true);
    }
  }

  class RedialListEntry : dlist_node, IRedialEntry
  {
    // the creation time of the entry
    DateTime _cTime;
    public DateTime cTime
    {
      get { return _cTime; }
      set { _cTime = value; }
    }
    
    string _cn;
    public string cn
    {
      get { return _cn; }
      set { _cn = value; }
    }

    // E164 of peer (maybe null)
    string _e164;
    public string e164
    {
      get { return _e164; }
      set { _e164 = value; }
    }

    // H323 of peer (maybe null)
    string _h323;
    public string h323
    {
      get { return _h323; }
      set { _h323 = value; }
    }
    
    internal RedialListEntry(string cn, string e164, string h323)
    {
      this.cTime = DateTime.Now;
      this.cn = cn;
      this.e164 = e164;
      this.h323 = h323;
    }

    /// <summary>
    /// Based on local DateTime.Now, so a change of the system clock shifts the result.
    /// </summary>
    public double MillisecondsSinceCreation()
    {
      return (DateTime.Now - this.cTime).TotalMilliseconds;
    }


    /// <summary>
    /// Any single matching field is enough. Empty or null values on either side never match.
    /// </summary>
    public bool GuessEquality(string cn, string e164, string h323)
    {
      if (!string.IsNullOrEmpty(cn) && !string.IsNullOrEmpty(this.cn) && string.Compare(cn, this.cn) == 0)
      {
        return true;
      }
      if (!string.IsNullOrEmpty(h323) && !string.IsNullOrEmpty(this.h323) && string.Compare(h323, this.h323) == 0)
      {
        return true;
      }
      // The e164 check also accepts a longer argument that ends with the stored number. Example:
      // "0049891234" matches stored "891234". A shorter argument never matches this way, only an
      // exact match.
      if (!string.IsNullOrEmpty(e164) && !string.IsNullOrEmpty(this.e164))
      {
        if (e164.Length > this.e164.Length && e164.EndsWith(this.e164)) 
        { 
          return true; 
        }
        if (string.Compare(e164, this.e164) == 0)
        {
          return true;
        }
      }
      return false;
    }

  }

  class RedialList
  {
    private System.Collections.Generic.Queue<RedialListEntry> queue = new System.Collections.Generic.Queue<RedialListEntry>();

    // local definition of max. nummber of queue ele
    //
    internal int MAX = 50;

    internal RedialList()
    {
    }

    internal void Clear()
    {
      this.queue.Clear();
    }

    // adds an entity as head and makes it the current element
    //
    internal void Add(string cn, string e164, string h323)
    {
      // When full, the oldest entry is dropped before the new one is appended. If MAX is lowered
      // below Count, only one entry is dropped per Add, so the queue shrinks gradually.
      if (this.queue.Count >= this.MAX)
      {
        this.queue.Dequeue();
      }

      this.queue.Enqueue(new RedialListEntry(cn, e164, h323));
    }

    // gets the current entry, this used for ui selection, might be used for other domains as well
    //
    internal RedialListEntry[] GetEntries()
    {
      // Returns null rather than an empty array when empty. Entries come oldest first, so the head
      // is the last element.
      if (this.queue.Count <= 0)
      {
        return null;
      }
      RedialListEntry[] entries = new RedialListEntry[this.queue.Count];

      int i = 0;
      foreach (RedialListEntry entry in this.queue)
      {
        entries[i++] = entry;
      }

      return entries;
    }

    internal RedialListEntry GetHead()
    {
      if (this.queue.Count <= 0)
      {
        return null;
      }
      // The head is the most recently added entry, which is the tail of the queue. ToArray copies
      // the whole queue on each call.
      return this.queue.ToArray()[this.queue.Count - 1];
    }
  }


  class Diversion: IDiversion
  {
    public IDiversionType p_type;
    public IDiversionType type
    {
      get { return p_type; }
      set { p_type = value; }
    }

    public string p_dest;
    public string dest
    {
      get { return p_dest; }
      set { p_dest = value; }
    }

    public string p_boolean;
    public string boolean
    {
      get { return p_boolean; }
      set { p_boolean = value; }
    }

    public string p_xml;
    public string xml
    {
      get { return p_xml; }
      set { p_xml = value; }
    }

  }

  class Conference
  {
    internal Hashtable calls;
    internal string confId;

    internal Conference(string confId)
    {
      this.calls = new Hashtable();
      this.confId = confId;
    }


    internal void Add(Call call)
    {
      if (this.calls == null)
      {
        return;
      }

      // Keyed by call handle. A second Add with the same handle keeps the first object.
      if (this.calls.Contains(call.handle))
      {
        return;
      }
      this.calls.Add(call.handle, call);
    }

    internal void Remove(Call call)
    {
      if (this.calls == null)
      {
        return;
      }

      this.calls.Remove(call.handle);
    }

    internal void Clear()
    {
      if (this.calls == null)
      {
        return;
      }

      this.calls.Clear();
      // After Clear, calls is null, and Add and Remove silently do nothing from then on.
      this.calls = null;
    }
  }
}
