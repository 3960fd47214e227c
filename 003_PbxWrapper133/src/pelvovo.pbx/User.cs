// contains all code which handles the data structures below User

using System;
using System.Collections;
using System.Security;

using pelvovo.util;

namespace pelvovo.pbx
{
  /// <summary>
  /// Client-side copy of one PBX user. Update overwrites all primary fields from each UserInfo.
  /// </summary>
  class User: IUser
  {
    // handle per web-application-session
    private int p_handle;
    public int handle
    {
      get { return p_handle; }
      set { p_handle = value; }
    }

    // cn of user
    private string p_name;
    public string name
    {
      get { return p_name; }
      set { p_name = value; }
    }

    // guid of user
    private string p_guid;
    public string guid
    {
      get { return p_guid; }
      set { p_guid = value; }
    }

    // state of user, see LDAP obj
    private int p_state;
    public int state
    {
      get { return p_state; }
      set { p_state = value; }
    }

    // alert of user, see LDAP obj
    private int p_alert;
    public int alert
    {
      get { return p_alert; }
      set { p_alert = value; }
    }

    // channel of user, see LDAP obj
    private int p_channel;
    public int channel
    {
      get { return p_channel; }
      set { p_channel = value; }
    }

    // e164 of user
    private string p_e164;
    public string e164
    {
      get { return p_e164; }
      set { p_e164 = value; }
    }

    // h323 of user
    private string p_h323;
    public string h323
    {
      get { return p_h323; }
      set { p_h323 = value; }
    }

    // knowns groups of user, see LDAP obj
    private Group[] p_groups;
    public IGroup[] groups
    {
      get { return p_groups; }
      set { p_groups = (Group[])value; }
    }

    // location of user, may be null, see LDAP obj
    private string p_loc;
    public string loc
    {
      get { return p_loc; }
      set { p_loc = value; }
    }

    // node the user is located at
    private string p_node;
    public string node
    {
      get { return p_node; }
      set { p_node = value; }
    }

    // nodenum
    private string p_nodenum;
    public string nodenum
    {
      get { return p_nodenum; }
      set { p_nodenum = value; }
    }

    // nodenum_e164
    public string nodenum_e164
    {
      get
      {
        if (string.IsNullOrEmpty(p_e164) || string.IsNullOrEmpty(p_nodenum))
        {
          return null;
        }
        return p_nodenum.ToString() + p_e164.ToString();
      }
      set
      {
        throw new System.NotSupportedException();
      }
    }

    // presence object of user, may be undefined, see LDAP obj
    private IPresence p_presence;
    public IPresence presence
    {
      get { return p_presence; }
      set { p_presence = value; }
    }

    // user type
    private IUserType p_usertype;
    public IUserType usertype
    {
      get { return p_usertype; }
      set { p_usertype = value; }
    }

    // user type: other
    private string p_other_usertype;
    public string other_usertype
    {
      get { return p_other_usertype; }
      set { p_other_usertype = value; }
    }

    // display name of user as defined in his profile (may be different to name)
    private string p_disp;
    public string disp
    {
      get { return p_disp; }
      set { p_disp = value; }
    }

    // retrieve mail address of user
    // In V9.1 this attribute is obsolete
    private string[] p_v10Email;
    public string[] v10Email
    {
      get { return p_v10Email; }
      set { p_v10Email = value; }
    }

    // retrieve mail domain of user
    private string p_v10Domain;
    public string v10Domain
    {
      get { return p_v10Domain; }
      set { p_v10Domain = value; }
    }

    // retrieve if a mail email equals h323
    // In V9.1 this attribute is obsolete
    private bool p_v10H323Email;
    public bool v10H323Email
    {
      get { return p_v10H323Email; }
      set { p_v10H323Email = value; }
    }


    public string GetV10EmailAddress()
    {
      bool isValidDomain = !string.IsNullOrEmpty(this.v10Domain) && this.v10Domain.Contains(".");

      // localname used as emailaddress
      if (this.v10H323Email)
      {
        return isValidDomain ? (this.h323 + "@" + this.v10Domain) : null;
      }

      if (this.v10Email == null || this.v10Email.Length <= 0 || string.IsNullOrEmpty(this.v10Email[0]))
      {
        return null;
      }

      string email = this.v10Email[0]; 
      return email.Contains("@") ? email : (isValidDomain ? email + "@" + this.v10Domain : null);
    }


    // rx cfg counter
    private ulong p_rxCfg;
    public ulong rxCfg
    {
      get { return p_rxCfg; }
      set { p_rxCfg = value; }
    }

    // user CFG
    private IUserCfg p_userCfg;
    public IUserCfg userCfg
    {
      get { return p_userCfg; }
      set { p_userCfg = value; }
    }

    // config item confirmed by last LDAP update
    private ulong p_confirmCfg;
    public ulong confirmCfg
    {
      get { return p_confirmCfg; }
      set { p_confirmCfg = value; }
    }

    // used in bin\Lib\UserPropertyForm
    internal bool isGuiUser;

    internal bool isBoolNightSwitch;

    
    internal CallList list_calls = new CallList();


    // application_context
    internal System.Collections.Hashtable application_context = null;

    // set the IGuiCtx in application_context hash with val
    public void application_context_set(object hash, object val)
    {
      try
      {
        if (this.application_context == null)
        {
          this.application_context = new System.Collections.Hashtable(5);
        }
        // Replaces any existing value for the key.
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
        // A missing key, a stored null and a type mismatch all return null.
        if (this.application_context == null || !this.application_context.Contains(hash))
        {
          return null;
        }
        object val = this.application_context[hash];
        // Exact runtime type match; a base class or interface type returns null.
        if ((val == null) || (val.GetType() != type))
        {
          return null;
        }
        return val;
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

    // BEGIN define Nomad-Roaming interface
    // method invoked for retrieving full-text index items from the registered module
    // MUST !!NEVER!! return null!!! result may be from any size of 0 to many..
    public String[] FullText_GetWords()
    {
      System.Collections.Generic.List<string> fullTextList = new System.Collections.Generic.List<string>();

      if (this.name != null)
      {
        // Splits on single spaces only, so repeated spaces add empty words. Example: name "Op One"
        // and h323 "op1" give ["Op","One","op1"].
        fullTextList.AddRange(this.name.Split(' '));
      }

      if (this.h323 != null)
      {
        fullTextList.AddRange(this.h323.Split(' '));
      }

      return fullTextList.ToArray();
    }
    // END define Nomad-Roaming interface


    internal User(pelvovo.pbx.com.pelvovo.www.UserInfo u, Upper parent)
    {
      // Update already sets presence, so this rebuilds it unconditionally. usertype stays None for
      // an empty type, and for Other the raw type string is kept.
      this.Update(u, parent);

      if (u.presence != null)
      {
        this.presence = new UserPresence(u.presence.activitySpecified, u.presence.activitySpecified ? FromPresenceActivity(u.presence.activity) : IPresenceActivity.unknown, u.presence.status.ToString(), u.presence.note != null ? u.presence.note.ToString() : null);
      }

      this.usertype = IUserType.None;
      if (u.type != null && u.type.Length > 0)
      {
        this.usertype = Upper.GetuserType(u.type);
        if (IUserType.Other == this.usertype)
        {
          this.other_usertype = u.type;
        }
      }
    }

    internal User(string name)
    {
      this.name = name;
      // name must be non-null. Users built this way carry only a handle and no guid.
      this.isBoolNightSwitch = this.name.EndsWith("-nightswitch");
    }


    // Individual user call handling.
    internal void CallHandler(pelvovo.pbx.com.pelvovo.www.CallInfo c, Upper parent)
    {
      if (c.user != this.handle)
      {
        if (Tracer.traceToBuf)
        {
          Tracer.WriteLine(this.name + ":Call not for user " + this.handle, new object[0]);
        }
        return;
      }
      // Bit 0x80 of the call state marks an outbound call.
      bool outbound = (c.state & 128) > 0;
      if (!c.active && list_calls.search_call(c.call) == null && Tracer.traceToBuf)
      {
        Tracer.WriteLine(this.name + ": CallInfo Unhandled!", new object[0]);
      }
      list_calls.CallHandler(c, outbound, parent);
    }

    internal void set_user_handle(int handle)
    {
      this.handle = handle;
    }

    internal void Update(pelvovo.pbx.com.pelvovo.www.UserInfo u, Upper parent)
    {
      this.name = u.cn;
      this.guid = u.guid;
      this.state = u.state;
      this.e164 = u.e164;
      this.h323 = u.h323;
      this.alert = u.alert;
      this.channel = u.channel;
      this.loc = u.loc;
      this.node = u.node;
      this.nodenum = u.nodenum;
      this.disp = u.dn;

      if (u.cfg)
      {
        // Counts updates flagged as configuration changes.
        this.rxCfg += 1;
      }

      // v10
      this.v10Email = u.email;
      this.v10Domain = u.domain;
      this.v10H323Email = u.h323email;

      // update also seconary properties

      UpdateInfo(u);

      UpdateGroup(u);
      
      UpdatePresence(u);
    }

    /// <summary>
    /// Rebuilds the array only when the length or content differs. Null incoming groups clear the
    /// list.
    /// </summary>
    private void UpdateGroup(pelvovo.pbx.com.pelvovo.www.UserInfo u)
    {
      bool update = false;

      if (u.groups != null)
      {
        // stuff not yet set?
        if (this.groups == null)
        {
          update = true;
        }
        else if (this.groups != null && (u.groups.Length != this.groups.Length || GroupsDiffer(u.groups)))
        {
          // check diff on array-length or contents
          update = true;
        }
      }
      else
      {
        this.groups = null;
      }

      if (update)
      {
        // do update...
        this.p_groups = new Group[u.groups.Length];

        int i = 0;

        foreach (pelvovo.pbx.com.pelvovo.www.Group group in u.groups)
        {
          if (this.p_groups[i] == null)
          {
            this.p_groups[i] = new Group();
          }

          this.p_groups[i].active = group.active;
          this.p_groups[i].name = group.group;

          i++;
        }
      }
    }

    private bool GroupsDiffer(pelvovo.pbx.com.pelvovo.www.Group[] from)
    {
      for (int i = 0; i < from.Length; i++)
      {
        // Compared by position, so reordered groups count as a change.
        if (this.p_groups[i] == null || this.p_groups[i].active != from[i].active || this.p_groups[i].name != from[i].group)
        {
          return true;
        }
      }
      return false;
    }

    private void UpdatePresence(pelvovo.pbx.com.pelvovo.www.UserInfo u)
    {
      bool update = false;

      // Only activity and note are compared, so a status-only change keeps the old presence. A
      // null incoming presence also keeps it.
      if (u.presence != null && this.presence != null)
      {
        // check diff
        // test only activity and note changes, but not the status!
        if (u.presence.activity != (pelvovo.pbx.com.pelvovo.www.PresenceActivity)this.presence.presenceActivity ||
            u.presence.note != this.presence.note)
        {
          update = true;
        }
      }
      else if (u.presence != null && this.presence == null)
      {
        update = true;
      }


      if (update)
      {
        // update

        this.presence = new UserPresence(u.presence.activitySpecified, u.presence.activitySpecified ? FromPresenceActivity(u.presence.activity) : IPresenceActivity.unknown, u.presence.status.ToString(), u.presence.note != null ? u.presence.note.ToString() : null);
      }
    }

    private void UpdateInfo(pelvovo.pbx.com.pelvovo.www.UserInfo u)
    {      
      if (u.info != null)
      {
        foreach (pelvovo.pbx.com.pelvovo.www.Info info in u.info)
        {
          if (info.type != null && info.type.Equals("loc"))
          {
            this.loc = info.vals;
          }
        }
      }
    }

    internal static IPresenceActivity FromPresenceActivity(pelvovo.pbx.com.pelvovo.www.PresenceActivity from)
    {
      // Values 0..27 are cast directly, so both enums must share numbering in that range. Anything
      // else maps to unknown.
      if ((int)from >= 0 && (int)from <= 27)
      {
        return (IPresenceActivity)from;
      }

      // fallback
      return IPresenceActivity.unknown;
    }

    internal static pelvovo.pbx.com.pelvovo.www.PresenceActivity ToPresenceActivity(IPresenceActivity to)
    {
      if ((int)to >= 0 && (int)to <= 27)
      {
        return (pelvovo.pbx.com.pelvovo.www.PresenceActivity)to;
      }

      // fallback
      return pelvovo.pbx.com.pelvovo.www.PresenceActivity.unknown;
    }
  }


  // List of all users.
  // Indexed via guid and via handle (local generated ids).

  class UserList
  {
    /// <summary>
    /// Handle-indexed users come only from set_user_handle. Guid-indexed users come from
    /// UserHandler. Count covers the guid table only.
    /// </summary>
    private Hashtable handles_users;
    private Hashtable guids_users;

    internal IPbxGui form;

    // create as new
    internal UserList()
    {
      this.handles_users= new Hashtable(200);
      this.guids_users = new Hashtable(200);
    }
    

    // Handles user update from LDAP response as well as after nomad/basic-auth (SetPresence)
    internal void UserHandler(pelvovo.pbx.com.pelvovo.www.UserInfo u, Upper parent)
    {
      // Inactive info for an unknown guid is ignored. form must be set before the first call.
      User existingUser = get_user_by_guid(u.guid);

      if (u.active)
      {
        if (existingUser == null)
        {
          User newUser = new User(u, parent);
          this.Add(newUser);
          form.GuiAddUser(newUser);
        }
        else
        {
          // update presence
          existingUser.Update(u, parent);
          form.GuiUpdateUser(existingUser);
        }
      }
      else
      {
        if (existingUser != null)
        {
          form.GuiRemoveUser(existingUser);
          this.Remove(existingUser);
        }
      }
    }


    // Add user to bookkeeping list.
    internal void Add(User user)
    {
      // Hashtable.Add throws on a null or duplicate guid.
      this.guids_users.Add(user.guid, user);
    }

    // Remote user from bookkeeping list.
    private void Remove(User user)
    {
      this.guids_users.Remove(user.guid);
      // Drops per-user context so GUI objects stored there are released.
      user.application_context = null;
    }
    
    internal int Count
    {
      get { return this.guids_users.Count; }
    }
    

    internal User get_user_by_handle(int handle)
    {
      return (User)this.handles_users[handle];
    }

    internal User get_user_by_guid(string guid)
    {
      return (User)this.guids_users[guid];
    }

    // Retrieve handle for activation of the connection to the PBX and store reference. WA-SESSION
    internal void set_user_handle(string name, int handle)
    {
      if (get_user_by_handle(handle) != null)
      {
        // A handle can be registered only once.
        throw new Exception("userhandle already existent!");
      }

      User user = new User(name);
      user.set_user_handle(handle);
      this.handles_users.Add(handle, user);
    }





    // Remove all user and every Call from user.
    internal void Clear()
    {
      if (Tracer.traceToBuf)
      {
        Tracer.WriteLine("Clear UserList", new object[0]);
      }

      IEnumerator it1 = this.guids_users.GetEnumerator();
      while (it1.MoveNext())
      {
        DictionaryEntry de = (DictionaryEntry)it1.Current;
        User user = (User)de.Value;
        
        // Each user is removed from the GUI and its calls cleared before both tables are emptied.
        form.GuiRemoveUser(user);
        user.list_calls.Clear(form);
      }

      IEnumerator it2 = this.handles_users.GetEnumerator();
      while (it2.MoveNext())
      {
        DictionaryEntry de = (DictionaryEntry)it2.Current;
        User user = (User)de.Value;

        form.GuiRemoveUser(user);
        user.list_calls.Clear(form);
      }

      this.handles_users.Clear();
      this.guids_users.Clear();
    }

    internal ICollection get_user_collection()
    {
      // Returns the live table, not a copy. Enumerating it while users are added or removed throws
      // InvalidOperationException.
      return this.guids_users;
    }
  }
}
