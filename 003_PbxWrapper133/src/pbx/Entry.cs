/*
 * Keeps an in-memory directory of one proxy's users and groups, built from UserInfo records.
 * GroupDB.HandlerUserInfo filters each record, and AddOrUpdateUserInfo adds, updates or removes a
 * UserDBEntry keyed by guid. It then hands the user to a GroupDBEntry for every group the record
 * lists, creating groups on demand and dropping any whose membership falls to zero.
 * UserDBEntry.Update leaves the previous group array in oldGroups when membership changes, so
 * GroupDB can take the user out of groups no longer listed and then clear oldGroups. GroupDBEntry
 * indexes members by guid, name, h323 and e164 for paged lookups, and changes are reported through
 * the lower proxy's upperUserDBUpdate callback.
 */
using pelvovo.ldap;
using pelvovo.pbx.com.pelvovo.www;
using pelvovo.util;
using System;
using System.Collections;

namespace pelvovo.pbx
{
  /// <summary>
  /// One user's state, copied field by field from UserInfo. The groups setter casts to Group[], so
  /// assigning an array whose runtime type is not Group[] throws InvalidCastException.
  /// </summary>
  internal class UserDBEntry : IUser
  {
    private int p_handle;
    private string p_name;
    private string p_guid;
    private int p_state;
    private int p_alert;
    private int p_channel;
    private string p_e164;
    private string p_h323;
    private Group[] p_groups;
    private string p_loc;
    private string p_node;
    private string p_nodenum;
    private IPresence p_presence;
    private IUserType p_usertype;
    private string p_other_usertype;
    private string p_disp;
    private string[] p_v10Email;
    private string p_v10Domain;
    private bool p_v10H323Email;

    public int handle { get { return p_handle; } set { p_handle = value; } }
    public string name { get { return p_name; } set { p_name = value; } }
    public string guid { get { return p_guid; } set { p_guid = value; } }
    public int state { get { return p_state; } set { p_state = value; } }
    public int alert { get { return p_alert; } set { p_alert = value; } }
    public int channel { get { return p_channel; } set { p_channel = value; } }
    public string e164 { get { return p_e164; } set { p_e164 = value; } }
    public string h323 { get { return p_h323; } set { p_h323 = value; } }
    public IGroup[] groups { get { return p_groups; } set { p_groups = (Group[])value; } }
    public string loc { get { return p_loc; } set { p_loc = value; } }
    public string node { get { return p_node; } set { p_node = value; } }
    public string nodenum { get { return p_nodenum; } set { p_nodenum = value; } }
    /// <summary>
    /// Joins node number and E.164 number, e.g. nodenum "9" and e164 "123" give "9123". It is null
    /// when either part is null or empty, and the property is read-only because the setter throws.
    /// </summary>
    public string nodenum_e164
    {
      get
      {
        if (String.IsNullOrEmpty(p_e164) || String.IsNullOrEmpty(p_nodenum))
          return null;
        return (p_nodenum + p_e164);
      }
      set { throw new NotSupportedException(); }
    }
    public IPresence presence { get { return p_presence; } set { p_presence = value; } }
    public IUserType usertype { get { return p_usertype; } set { p_usertype = value; } }
    public string other_usertype { get { return p_other_usertype; } set { p_other_usertype = value; } }
    public string disp { get { return p_disp; } set { p_disp = value; } }
    public String[] v10Email { get { return p_v10Email; } set { p_v10Email = value; } }
    public string v10Domain { get { return p_v10Domain; } set { p_v10Domain = value;} }
    public bool v10H323Email { get { return p_v10H323Email; } set { p_v10H323Email = value;} }

    
    public string GetV10EmailAddress() 
    {
      bool validDomain = (!String.IsNullOrEmpty(v10Domain) && v10Domain.Contains("."));
      if (v10H323Email)
      {
        if (!validDomain)
          return null;
        return h323 + "@" + v10Domain;
      }
      else if (v10Email != null && v10Email.Length > 0 && !String.IsNullOrEmpty(v10Email[0]))
      {
        String ret = v10Email[0];
        if (ret.Contains("@"))
          return ret;
        if (validDomain)
          return ret + "@" + v10Domain;
      }
      return null;
    }

    /// <summary>
    /// Per-user store for arbitrary caller values, created on the first set.
    /// </summary>
    internal Hashtable application_context;
    public void application_context_set(object hash, object val)
    {
      try
      {
        if (application_context == null)
          application_context = new Hashtable(5); // preallocate some space for the context
        // Hashtable.Add throws on an existing key, so the old entry is removed first and a set
        // acts as a replace.
        if (application_context.Contains(hash))
          application_context.Remove(hash); // remove to refresh the value
        application_context.Add(hash, val);
      }
      catch (System.Exception ex)
      {
        throw ex;
      }
    }
    /// <summary>
    /// Matches on the exact runtime type only. A stored string asked for as typeof(object) returns
    /// null, as do a missing key and a stored null.
    /// </summary>
    public object application_context_get_as(object hash, System.Type type)
    {
      try
      {
        if (application_context == null || application_context.Contains(hash) == false)
          return null;
        object ric = application_context[hash];
        if (ric == null || ric.GetType() != type)
          return null;
        return ric;
      }
      catch (System.Exception ex)
      {
        throw ex;
      }
    }
    /// <summary>
    /// Does nothing when the context was never created or the key is absent.
    /// </summary>
    public void application_context_remove(object hash)
    {
      try
      {
        if (application_context == null || application_context.Contains(hash) == false)
          return;
        application_context.Remove(hash);
      }
      catch (System.Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Counter raised by one in Update each time the incoming record has cfg set.
    /// </summary>
    private ulong p_rxCfg;
    public ulong rxCfg { get { return p_rxCfg; } set { p_rxCfg = value; } }
    private ulong p_confirmCfg;
    public ulong confirmCfg { get { return p_confirmCfg; } set { p_confirmCfg = value; } }
    private IUserCfg p_userCfg;
    public IUserCfg userCfg { get { return p_userCfg; } set { p_userCfg = value; } }

    /// <summary>
    /// guid is assigned first because Update never copies it. Since groups start null, any non-null
    /// u.groups counts as a change and fills the array, while oldGroups stays null. The user type
    /// is then mapped from u.type, and the raw string is kept when it maps to Other.
    /// </summary>
    public UserDBEntry(UserInfo u)
    {
      guid = u.guid;
      bool haveGroupsChanged;
      Update(u, out haveGroupsChanged);
      usertype = IUserType.None;
      if ((null != u.type) && (0 < u.type.Length))
      {
        usertype = Upper.GetuserType(u.type);
        if (IUserType.Other == usertype)
          other_usertype = u.type;
      }
    }

    /// <summary>
    /// Previous group array, saved by UpdateGroup only when the groups differ and the new list is
    /// non-null. GroupDB.HandlerUserInfo reads it and then sets it back to null.
    /// </summary>
    internal Group[] oldGroups;
    /// <summary>
    /// Overwrites the copied fields, then runs UpdateInfo, UpdateGroup and UpdatePresence in that
    /// order.
    /// </summary>
    internal void Update(UserInfo u, out bool haveGroupsChanged) // groups altered previously if haveGroupsChanged==true
    {
      name = u.cn;
      state = u.state;
      e164 = u.e164;
      h323 = u.h323;
      alert = u.alert;
      channel = u.channel;
      if (!String.IsNullOrEmpty(u.loc)) // auto learned loc is prefered
        loc = u.loc;
      node = u.node;
      nodenum = u.nodenum;

      disp = u.dn;
      // Counts configuration notices rather than storing a flag, so repeated cfg records keep
      // raising the value.
      if (u.cfg)
       rxCfg += 1;

      v10Email = u.email;
      v10Domain = u.domain;
      v10H323Email = u.h323email;
      // Runs after the loc copy above, so an info entry of type "loc" replaces u.loc.
      UpdateInfo(u);
      haveGroupsChanged = UpdateGroup(u);
      UpdatePresence(u);
    }

    /// <summary>
    /// Compares group names ignoring case; returns false when the user has no groups.
    /// </summary>
    internal bool IsGroupMember(String name)
    {
      if (groups != null)
        foreach (Group g in groups)
          if (String.Compare(name, g.name, true) == 0)
            return true;
      return false;
    }

    /// <summary>
    /// A difference exists when exactly one side is null, the lengths differ, or any position holds
    /// a different name ignoring case. The check depends on position, so ["a","b"] against
    /// ["b","a"] differs, while ["A","b"] against ["a","B"] does not. The active flags are not
    /// compared.
    /// </summary>
    private bool HasGroupDifferences(IGroup[] igs, pelvovo.pbx.com.pelvovo.www.Group[] ugs)
    {
      bool hadGroupDifferences = ((null != igs) != (null != ugs));
      if (!hadGroupDifferences && (null != igs))
      {
        if (igs.Length != ugs.Length)
          hadGroupDifferences = true;
        else
          for (int i = 0; i < igs.Length; i++)
            if (String.Compare(igs[i].name, ugs[i].group, true) != 0)
            {
              hadGroupDifferences = true;
              break;
            }
      }
      if (!hadGroupDifferences)
        return false; // groups are identical

      if (Tracer.traceToBuf)
        Tracer.WriteLine("user name={0} has group differences", name);
      return true;
    }
    /// <summary>
    /// When the new list is null the groups are cleared without saving oldGroups. Otherwise a fresh
    /// array is allocated, so oldGroups keeps the previous instance intact while the new names and
    /// active flags are copied in order.
    /// </summary>
    private bool UpdateGroup(UserInfo u) // returns previous groups have changed
    {
      bool hadGroupDifferences = HasGroupDifferences(groups, u.groups);
      if (hadGroupDifferences)
      {
        if (null == u.groups)
        {
          groups = null;
          return hadGroupDifferences;
        }
        oldGroups = p_groups; // backup previous groups
        p_groups = new Group[u.groups.Length];
        int j = 0;
        foreach (pelvovo.pbx.com.pelvovo.www.Group g in u.groups)
        {
          if (null == p_groups[j])
            p_groups[j] = new Group();
          p_groups[j].active = g.active;
          p_groups[j].name = g.group;
          j++;
        }
      }
      return hadGroupDifferences;
    }

    /// <summary>
    /// Presence is rebuilt only when the record carries one and either none is held yet or its
    /// activity or note differs. A record without presence leaves the current value, and a change
    /// in status alone does not trigger a rebuild. The activity becomes unknown when
    /// activitySpecified is false.
    /// </summary>
    private void UpdatePresence(UserInfo u)
    {
      bool updatePresence = false;
      if ((null != u.presence) && (null != presence))
      {
        if (((IPresenceActivity) u.presence.activity != presence.presenceActivity)
          || (u.presence.note != presence.note))
          updatePresence = true;
      }
      else if ((null != u.presence) && (null == presence))
      {
        updatePresence = true;
      }
      if (updatePresence)
      {
        presence = new UserPresence(u.presence.activitySpecified,
                                    u.presence.activitySpecified ? User.FromPresenceActivity(u.presence.activity) : IPresenceActivity.unknown,
                                    u.presence.status.ToString(),
                                    (u.presence.note != null) ? u.presence.note.ToString() : null);
      }
    }

    /// <summary>
    /// Every info entry of type "loc" sets loc from its vals, so the last such entry wins.
    /// </summary>
    private void UpdateInfo(UserInfo u)
    {
      if (null != u.info)
      {
        pelvovo.pbx.com.pelvovo.www.Info[] userInfo = u.info;
        foreach (pelvovo.pbx.com.pelvovo.www.Info i in userInfo)
        {
          if ((null != i.type) && i.type.Equals("loc"))
          {
            loc = i.vals;
          }
        }
      }
    }
  }

  /// <summary>
  /// One group's members. The guid index defines membership and the count. The name, h323 and e164
  /// indexes keep only the first member seen for each key and skip null keys.
  /// </summary>
  internal class GroupDBEntry : IGroup
  {
    GroupDB groupDB;
    public string p_name;
    public bool p_active;
    public string name { get { return p_name; } set { p_name = value; } }
    public bool active { get { return p_active; } set { p_active = value; } }
    public int memberCount { get { return GetCount(); } } 
    System.Collections.SortedList usersByGuid = new System.Collections.SortedList();
    System.Collections.SortedList usersByCN = new System.Collections.SortedList();
    System.Collections.SortedList usersByH323 = new System.Collections.SortedList();
    System.Collections.SortedList usersByE164 = new System.Collections.SortedList();

    public GroupDBEntry(GroupDB groupDB, string name)
    {
      this.groupDB = groupDB;
      this.name = name;
      active = false;
    }
    /// <summary>
    /// Handles three cases. A non-member that is active is added. A member that is inactive is
    /// removed. An active member has each key re-indexed whose old value was passed non-empty. A
    /// non-member that is inactive changes nothing. The returned count is what GroupDB uses to
    /// delete emptied groups.
    /// </summary>
    internal int HandlerUserInfo(UserDBEntry sUser, bool active, string oldCN, string oldH323, string oldE164)
    { // returns users.Count
      bool userExists = (null != usersByGuid[sUser.guid]);
      if (!userExists)
      {
        if (active)
        { // add
          usersByGuid.Add(sUser.guid, sUser);
          if (null != sUser.name && !usersByCN.Contains(sUser.name))
            usersByCN.Add(sUser.name, sUser);
          if (null != sUser.h323 && !usersByH323.Contains(sUser.h323))
            usersByH323.Add(sUser.h323, sUser);
          if (null != sUser.e164 && !usersByE164.Contains(sUser.e164))
            usersByE164.Add(sUser.e164, sUser);
        }
      }
      else if (!active)
      { // remove
        RemoveUser(sUser);
      }
      else
      { // update  cn, h323 or e164
        if (!String.IsNullOrEmpty(oldCN))
        {
          // The key in the index is still the old value, so the entry is found by the user object
          // instead.
          int index = usersByCN.IndexOfValue(sUser);
          if (0 <= index)
          {
            usersByCN.RemoveAt(index);
            if (null != sUser.name && !usersByCN.Contains(sUser.name))
              usersByCN.Add(sUser.name, sUser); // skipped if empty or held by another member
          }
        }
        if (!String.IsNullOrEmpty(oldH323))
        {
          int index = usersByH323.IndexOfValue(sUser);
          if (0 <= index)
          {
            usersByH323.RemoveAt(index);
            if (null != sUser.h323 && !usersByH323.Contains(sUser.h323))
              usersByH323.Add(sUser.h323, sUser); // skipped if empty or held by another member
          }
        }
        if (!String.IsNullOrEmpty(oldE164))
        {
          int index = usersByE164.IndexOfValue(sUser);
          if (0 <= index)
          {
            usersByE164.RemoveAt(index);
            if (null != sUser.e164 && !usersByE164.Contains(sUser.e164))
              usersByE164.Add(sUser.e164, sUser); // skipped if empty or held by another member
          }
        }
      }
      return usersByGuid.Count;
    }

    /// <summary>
    /// Removes the user from the guid index and from each secondary index where the user is a
    /// value. Users absent from an index are skipped.
    /// </summary>
    internal void RemoveUser(UserDBEntry sUser)
    {
      usersByGuid.Remove(sUser.guid);
      if (usersByCN.ContainsValue(sUser))
      {
        int index = usersByCN.IndexOfValue(sUser);
        usersByCN.RemoveAt(index);
      }
      if (usersByH323.ContainsValue(sUser))
      {
        int index = usersByH323.IndexOfValue(sUser);
        usersByH323.RemoveAt(index);
      }
      if (usersByE164.ContainsValue(sUser))
      {
        int index = usersByE164.IndexOfValue(sUser);
        usersByE164.RemoveAt(index);
      }
    }

    /// <summary>
    /// Returns null for an empty group; otherwise a snapshot ordered by guid key.
    /// </summary>
    internal IUser[] GetGroupMembers()
    {
      if (null == usersByGuid || 0 >= usersByGuid.Count)
        return null;
      IUser[] users = new IUser[usersByGuid.Count];
      int i = 0;
      IEnumerator ie = usersByGuid.GetEnumerator();
      while (ie.MoveNext())
      {
        UserDBEntry u = (((System.Collections.DictionaryEntry)ie.Current).Value) as UserDBEntry;
        users[i++] = u;
      }
      return users;
    }

    /// <summary>
    /// Returns up to count members in index order, starting at the first whose name is at or after
    /// cn ignoring case, or at the first entry when cn is null. Example: names Ann, Bob, Cy with cn
    /// "b" and count 2 give Bob and Cy. The result is null when no name qualifies, and any
    /// exception, such as a negative count, also yields null.
    /// </summary>
    internal IUser[] FindMembersByCN(string cn, int count)
    {
      try
      {
        if (null == usersByCN || 0 >= usersByCN.Count)
          return null;

        int i = 0;
        bool positioned = false;
        IEnumerator ie = usersByCN.GetEnumerator();
        if (null == cn)
          positioned = ie.MoveNext();
        else
          while (ie.MoveNext())
          {
            DictionaryEntry entry = (DictionaryEntry) ie.Current;
            UserDBEntry u = entry.Value as UserDBEntry;
            int ret = String.Compare(cn, u.name, true); 
            if (0 >= ret)
            {
              positioned = true;
              break;
            }
          }
        if (false == positioned)
          return null;

        // get the sub set
        IUser[] usersTmp = new IUser[count];
        // Current still holds the entry that satisfied the positioning. The loop stops once count
        // entries are taken or MoveNext reports the end.
        while ((null != ie.Current) && (i < count))
        {
          UserDBEntry u = ((System.Collections.DictionaryEntry)ie.Current).Value as UserDBEntry;

          usersTmp[i++] = u;


          if (false == ie.MoveNext())
            break;
        }
        // Fewer than count matches remain, so the result is trimmed to exactly i entries, e.g.
        // count 5 with 2 found gives a 2-element array.
        if (i < count)
        { // do shrink
          IUser[] users = new IUser[i];
          Array.Copy(usersTmp, users, users.Length);
          usersTmp = users;
        }
        return usersTmp;
      }
      catch { return null; }
    }

    /// <summary>
    /// Same positioning and paging as FindMembersByCN, over the h323 index.
    /// </summary>
    internal IUser[] FindMembersByH323(string h323, int count)
    {
      try
      {
        if (null == usersByH323 || 0 >= usersByH323.Count)
          return null;

        int i = 0;
        bool positioned = false;
        IEnumerator ie = usersByH323.GetEnumerator();
        if (null == h323)
          positioned = ie.MoveNext();
        else
          while (ie.MoveNext())
          {
            DictionaryEntry entry = (DictionaryEntry)ie.Current;
            UserDBEntry u = entry.Value as UserDBEntry;
            int ret = String.Compare(h323, u.h323, true);
            if (0 >= ret)
            {
              positioned = true;
              break;
            }
          }
        if (false == positioned)
          return null;

        // get the sub set
        IUser[] usersTmp = new IUser[count];
        while ((null != ie.Current) && (i < count))
        {
          UserDBEntry u = ((System.Collections.DictionaryEntry)ie.Current).Value as UserDBEntry;

          usersTmp[i++] = u;


          if (false == ie.MoveNext())
            break;
        }
        if (i < count)
        { // do shrink
          IUser[] users = new IUser[i];
          Array.Copy(usersTmp, users, users.Length);
          usersTmp = users;
        }
        return usersTmp;
      }
      catch { return null; }
    }

    /// <summary>
    /// Same positioning and paging as FindMembersByCN, over the e164 index.
    /// </summary>
    internal IUser[] FindMembersByE164(string e164, int count)
    {
      try
      {
        if (null == usersByE164 || 0 >= usersByE164.Count)
          return null;

        int i = 0;
        bool positioned = false;
        IEnumerator ie = usersByE164.GetEnumerator();
        if (null == e164)
          positioned = ie.MoveNext();
        else
          while (ie.MoveNext())
          {
            DictionaryEntry entry = (DictionaryEntry)ie.Current;
            UserDBEntry u = entry.Value as UserDBEntry;
            int ret = String.Compare(e164, u.e164, true);
            if (0 >= ret)
            {
              positioned = true;
              break;
            }
          }
        if (false == positioned)
          return null;

        // get the sub set
        IUser[] usersTmp = new IUser[count];
        while ((null != ie.Current) && (i < count))
        {
          UserDBEntry u = ((System.Collections.DictionaryEntry)ie.Current).Value as UserDBEntry;

          usersTmp[i++] = u;


          if (false == ie.MoveNext())
            break;
        }
        if (i < count)
        { // do shrink
          IUser[] users = new IUser[i];
          Array.Copy(usersTmp, users, users.Length);
          usersTmp = users;
        }
        return usersTmp;
      }
      catch { return null; }
    }

    /// <summary>
    /// Empties all four indexes and drops the name and the back-reference to the owning GroupDB.
    /// </summary>
    internal void Clear()
    {
      usersByGuid.Clear();
      usersByCN.Clear();
      usersByH323.Clear();
      usersByE164.Clear();
      name = null;
      groupDB = null;
    }

    internal int GetCount()
    {
      if (null == usersByGuid)
        return 0;
      return usersByGuid.Count;
    }
  }

  /// <summary>
  /// Users and groups learned from one proxy; parentProxy supplies the filters, the config query
  /// and the update callback.
  /// </summary>
  internal class GroupDB
  {
    private System.Collections.SortedList groups = new System.Collections.SortedList(); // sorted by name
    private System.Collections.SortedList usersByGuid = new System.Collections.SortedList(); // sorted by guid - used to create groups[] new on each sync cycle

    /// <summary>
    /// Used in trace output and callbacks, and as the default loc for new users.
    /// </summary>
    internal string location;
    internal ProxyDBEntry parentProxy;
    /// <summary>
    /// Refreshed from the guid index after every AddOrUpdateUserInfo call.
    /// </summary>
    internal int memberCount;

    public GroupDB(ProxyDBEntry parentProxy)
    {
      this.parentProxy = parentProxy;
      location = "";
    }

    /// <summary>
    /// Records are dropped when null or blacklisted by cn. A record of type "loc" triggers the
    /// location-proxy check even if its type is then filtered out as unsupported.
    /// </summary>
    internal void HandlerUserInfo(UserInfo ui)
    {
      if ((null == ui) || (parentProxy.lower.IsInUserBlackList(ui.cn)))
        return;
      if ("loc".Equals(ui.type))
        parentProxy.lower.CheckForLocationProxy(ui.h323, parentProxy);

      if (false == parentProxy.lower.IsUserTypeInGroupDBSupportedList(ui.type))
        return;

      // user takes over the data from the parsed XML document

      // update existing user
      // create or get new group
      // update group membership

      // perfom update
      string oldCN = null;
      string oldH323 = null;
      string oldE164 = null;
      // get user and update/add/remove
      bool haveGroupsChanged;
      UserDBEntry sUser = AddOrUpdateUserInfo(ui, ref oldCN, ref oldH323, ref oldE164, out haveGroupsChanged);
      // Null means an unknown user arrived inactive. A known inactive user is still returned, so
      // the loop below removes it from every listed group.
      if (null == sUser)
        return;
      if (null != ui.groups)
      foreach (pelvovo.pbx.com.pelvovo.www.Group g in ui.groups)
      {
        // get group
        GroupDBEntry sGroup = (GroupDBEntry)groups[g.group];
        // activate group
        if (sGroup == null)
        { // create new group
          sGroup = new GroupDBEntry(this, g.group);
          groups.Add(g.group, sGroup);
          if (pelvovo.util.Tracer.traceToBuf)
            pelvovo.util.Tracer.WriteLine("pbx={0}: NEW group={1}", location, sGroup.name);
        }

        // The old keys tell the group which secondary indexes to rebuild for this user.
        int count = sGroup.HandlerUserInfo(sUser, ui.active, oldCN, oldH323, oldE164);
        // The group has no members left, so it is removed from the list and cleared.
        if (0 >= count)
        {
          groups.Remove(g.group);
          sGroup.Clear();
          if (pelvovo.util.Tracer.traceToBuf)
            pelvovo.util.Tracer.WriteLine("pbx={0}: DEL group={1}", location, g.group);
        }
      }
      // Only set by Update, which runs for known active users; oldGroups is null when the new
      // group list was null.
      if (haveGroupsChanged)
        if (null != sUser.oldGroups)
        {
          foreach (Group og in sUser.oldGroups)
          {
            // The user leaves each previous group that its refreshed list no longer contains.
            bool remove = !sUser.IsGroupMember(og.name) || !ui.active;
            if (remove)
            {
              GroupDBEntry sGroup = groups[og.name] as GroupDBEntry;
              if (null != sGroup)
                sGroup.RemoveUser(sUser); // remove old group from user
            }
          }
          if (null != parentProxy.lower.upperUserDBUpdate)
            parentProxy.lower.upperUserDBUpdate(parentProxy.ip, parentProxy.location, sUser, IUserDBUpdateAction.groupsHaveChanged, sUser.oldGroups);
          // Cleared so the next record does not repeat the removal and notification.
          sUser.oldGroups = null;
        }

    }

    /// <summary>
    /// An unknown active user is created, reported as added, given the proxy location when loc is
    /// empty, and queued for a config query. A known inactive user leaves the guid index and is
    /// reported removed. A known active user has its changed keys recorded before Update overwrites
    /// them, and is then reported updated. The add is reported before the loc default is applied.
    /// </summary>
    private UserDBEntry AddOrUpdateUserInfo(UserInfo ui, ref string oldCN, ref string oldH323, ref string oldE164, out bool haveGroupsChanged)
    {
      bool requireConfigQuery = false;
      UserDBEntry user = usersByGuid[ui.guid] as UserDBEntry;
      haveGroupsChanged = false;
      if (null == user)
      { // add not known user
        if (ui.active)
        {
          user = new UserDBEntry(ui);
          usersByGuid.Add(ui.guid, user);

          GuiUserDBUpdate(user, IUserDBUpdateAction.add, null);
          if (string.IsNullOrEmpty(user.loc))
            user.loc = location;
          requireConfigQuery = true;
        }
      }
      else
      { // handle known user
        if (!ui.active)
        { // remove passive user
          usersByGuid.Remove(ui.guid);
          GuiUserDBUpdate(user, IUserDBUpdateAction.remove, null);
        }
        else
        {
          // An old value is recorded only when one existed and differs, e.g. name "A" becoming "B"
          // sets oldCN to "A", while null becoming "B" leaves oldCN null.
          if ((null != user.name) && (!user.name.Equals(ui.cn)))
            oldCN = user.name;
          if ((null != user.h323) && (!user.h323.Equals(ui.h323)))
            oldH323 = user.h323;
          if ((null != user.e164) && (!user.e164.Equals(ui.e164)))
            oldE164 = user.e164;
          user.Update(ui, out haveGroupsChanged);

          GuiUserDBUpdate(user, IUserDBUpdateAction.update, null);
        }
      }
      // Besides new users, any active record that has cfg set also requests the user
      // configuration.
      if (!requireConfigQuery)
        requireConfigQuery = ui.cfg && ui.active;
      if (requireConfigQuery)
        parentProxy.UserConfigQuery(ui.guid, ui.cn);
      memberCount = usersByGuid.Count;
      return user;
    }

    /// <summary>
    /// Clears every group, then reports each user removed. Both lists end up null, so later lookups
    /// that check for null return null.
    /// </summary>
    internal void Clear()
    {
      if (null != groups)
      {
        IEnumerator ie = groups.GetEnumerator();
        while (ie.MoveNext())
        {
          GroupDBEntry g = ((System.Collections.DictionaryEntry)ie.Current).Value as GroupDBEntry;
          g.Clear();
        }
        groups.Clear();
      }
      groups = null;
      ClearUsersByGuid();
    }

    /// <summary>
    /// Sends a remove callback for every known user before the index is dropped.
    /// </summary>
    private void ClearUsersByGuid()
    {
      if (null != usersByGuid)
      {
        IEnumerator ie = usersByGuid.GetEnumerator();
        while (ie.MoveNext())
        {
          UserDBEntry user = ((System.Collections.DictionaryEntry)ie.Current).Value as UserDBEntry;
          if (null != parentProxy.lower.upperUserDBUpdate)
            parentProxy.lower.upperUserDBUpdate(parentProxy.ip, parentProxy.location, user, IUserDBUpdateAction.remove, null);
        }
        usersByGuid.Clear();
        usersByGuid = null;
      }
    }

    /// <summary>
    /// Snapshot of all groups ordered by name; null when there are none.
    /// </summary>
    internal IGroup[] GetGroups()
    {
      if (null == groups || 0 >= groups.Count)
        return null;
      IGroup[] groupsTmp = new IGroup[groups.Count];
      int i = 0;
      IEnumerator ie = groups.GetEnumerator();
      while (ie.MoveNext())
      {
        GroupDBEntry g = (((System.Collections.DictionaryEntry)ie.Current).Value) as GroupDBEntry;
        groupsTmp[i++] = g;
      }
      return groupsTmp;
    }

    internal IUser[] GetGroupMembers(String groupName)
    {
      if (null == groups || 0 >= groups.Count)
        return null;
      GroupDBEntry g = groups[groupName] as GroupDBEntry;
      if (null != g)
        return (g.GetGroupMembers());
      return null;
    }

    // Get all users
    internal IUser[] GetAllUsers()
    {
      // Return all active users
      SortedList cNIndexList = new SortedList();
      if (null == usersByGuid || 0 >= usersByGuid.Count)
        return null;
      // Users are first re-keyed by name plus guid so the result comes out in name order; a null
      // name counts as empty.
      IUser[] users = new IUser[usersByGuid.Count];
      int i = 0;
      IEnumerator ie = usersByGuid.GetEnumerator();

      while (ie.MoveNext())
      {
        DictionaryEntry entry = (DictionaryEntry) ie.Current;
        UserDBEntry u = entry.Value as UserDBEntry;
        cNIndexList.Add((u.name ?? String.Empty) + " " + u.guid, u); // sort by CN, guid keeps keys unique
      }

      ie = cNIndexList.GetEnumerator();
      while (ie.MoveNext())
      {
        UserDBEntry u = (((System.Collections.DictionaryEntry)ie.Current).Value) as UserDBEntry;
        users[i++] = u;
      }
      return users;
    }

    /// <summary>
    /// These lookups return null when there are no groups or the named group is unknown; otherwise
    /// they delegate to the group's paged search.
    /// </summary>
    internal IUser[] FindGroupMembersByCN(String groupName, string cn, int count)
    {
      if (null == groups || 0 >= groups.Count)
        return null;
      GroupDBEntry g = groups[groupName] as GroupDBEntry;
      if (null != g)
        return g.FindMembersByCN(cn, count);
      return null;
    }

    internal IUser[] FindGroupMembersByH323(String groupName, string h323, int count)
    {
      if (null == groups || 0 >= groups.Count)
        return null;
      GroupDBEntry g = groups[groupName] as GroupDBEntry;
      if (null != g)
        return g.FindMembersByH323(h323, count);
      return null;
    }

    internal IUser[] FindGroupMembersByE164(String groupName, string e164, int count)
    {
      if (null == groups || 0 >= groups.Count)
        return null;
      GroupDBEntry g = groups[groupName] as GroupDBEntry;
      if (null != g)
        return g.FindMembersByE164(e164, count);
      return null;
    }

    // userCfg
    internal void UpdateUserCfg(string guid, Diversion[] diversions, string gi, string description)
    {
      // Records for an unknown guid are ignored. The config object is created on first use, and
      // its diversions, gi and description are replaced on every call before the update is
      // reported.
      UserDBEntry user = usersByGuid[guid] as UserDBEntry;
      if (null == user)
        return;
      if (null == user.userCfg)
        user.userCfg = new UserCfg();
      (user.userCfg as UserCfg).diversions = diversions;
      (user.userCfg as UserCfg).gi = gi;
      (user.userCfg as UserCfg).description = description;

      // notify GUI list
      parentProxy.lower.upperUserDBUpdate(parentProxy.ip, location, user, IUserDBUpdateAction.update, null);
    }

    /// <summary>
    /// Forwards to the upper callback only when both the lower proxy and its callback are set.
    /// </summary>
    private void GuiUserDBUpdate(IUser user, IUserDBUpdateAction action, IGroup[] oldGroups)
    {
      if (null != parentProxy.lower && null != parentProxy.lower.upperUserDBUpdate)
        parentProxy.lower.upperUserDBUpdate(parentProxy.ip, location, user, action, oldGroups);
    }


    /// <summary>
    /// Returns null when the guid is not known.
    /// </summary>
    internal IUser GetUserByGuid(string guid)
    {
      if (usersByGuid.ContainsKey(guid))
        return usersByGuid[guid] as IUser;
      return null;
    }
  }
}
