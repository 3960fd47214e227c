using System;
using System.Collections.Generic;

namespace pelvovo.pbx
{
	/// <summary>
	/// Klasse zum Verwalten aller von der PBX gelieferten LDAP-Gruppen (innerhalb der begrenzten LDAP-Verwaltung der PBX).
	/// </summary>
	class SideProxyGroupDB
	{
		internal string location;
		internal int memberCount;

		private System.Collections.SortedList groups = new System.Collections.SortedList();
		private System.Collections.SortedList usersByGuid = new System.Collections.SortedList();

		/// <summary>
		/// Konstruktor
		/// </summary>
		public SideProxyGroupDB()
        {
            this.location = "";
        }

        /// <summary>
		/// Mit dieser Funktion wird ein <code>UserInfo</code> vormals von
		/// der PBX in einem <code>UserInfo</code>-Objekt
		/// gesendeter Informationsblock an die Datenbank weitergegeben. Nur der
		/// Datenbank sind die Beziehungen zwischen <code>SideProxyUser</code>,
		/// bzw auch zu den innerhalb von <code>SideProxyUser</code>, referenzierten 
		/// Gruppen bekannt, weshalb die Datenbank hier auch den <code>SideProxyUser</code>
		/// entsprechend erstelt oder revidiert.
		/// </summary>
		/// <param name="ui">das <code>UserInfo</code>-Objekt</param>
		internal void HandlerUserInfo(pelvovo.pbx.com.pelvovo.www.UserInfo ui)
		{
			string oldCN = null;
			string oldH323 = null;
			bool haveGroupsChanged;

			// Only entries of type "ep" are processed, and all other entries are ignored.
			if ((null == ui) || (!"ep".Equals(ui.type)))
				return;

			// The result is null only for an unknown user that is inactive. In that case
			// haveGroupsChanged stays false, which keeps the sUser access below from running.
			SideProxyUser sUser = AddOrUpdateUserInfo(ui, out oldCN, out oldH323, out haveGroupsChanged);

			// Hier wird der Gruppe der User aus ui hinzugefügt oder 
			// entfernt und das alles über sUser

			SideProxyGroup sGroup;
			if ((ui.groups != null) && (null != sUser))
			{
				foreach (com.pelvovo.www.Group group in ui.groups)
				{
					sGroup = (SideProxyGroup)this.groups[group.group];
					if (null == sGroup)
					{
						sGroup = new SideProxyGroup(this, group.group);
						this.groups.Add(group.group, sGroup);
                        pelvovo.util.Tracer.WriteLine("pbx={0}: NEW group={1}", this.location, sGroup.name);
					}
					// The group is dropped and cleared as soon as it has no members left. A null
					// group name throws in the lookup above.
					int c = sGroup.HandlerUserInfo(sUser, ui.active, oldCN, oldH323);
					if (0 >= c)
					{
						this.groups.Remove(group.group);
						sGroup.Clear();
						pelvovo.util.Tracer.WriteLine("pbx={0}: DEL group={1}", this.location, group.group);
					}
				}
			}

			// oldGroups holds the memberships from before the update. The user is removed from
			// each one they no longer belong to, or from all of them when the user became
			// inactive.
			if (haveGroupsChanged && (sUser.oldGroups != null))
			{
				// User verlässt eine Gruppe
				foreach (Group group in sUser.oldGroups)
				{
					bool removeFromGroup = (!sUser.IsGroupMember(group.name) || !ui.active);
					if (removeFromGroup)
					{
						sGroup = (SideProxyGroup)this.groups[group.name];
						if (null != sGroup)
						{
							sGroup.RemoveUser(sUser);
						}
					}
				}
				// This is reset so the same change is not applied again on the next update.
				sUser.oldGroups = null;
			}
		}


		private SideProxyUser AddOrUpdateUserInfo(pelvovo.pbx.com.pelvovo.www.UserInfo ui, out string oldCN, out string oldH323, out bool haveGroupsChanged)
		{
			SideProxyUser sUser = (SideProxyUser)this.usersByGuid[ui.guid];
			oldCN = null;
			oldH323 = null;
			haveGroupsChanged = false;


			if (null == sUser)
			{
				if (ui.active)
				{
					sUser = new SideProxyUser(ui);
					this.usersByGuid.Add(ui.guid, sUser);
				}
			}
			else
			{
				// An inactive known user is dropped here but still returned, so the caller can
				// remove it from its groups.
				if (!ui.active)
				{
					this.usersByGuid.Remove(ui.guid);
				}
				else
				{
					// update the user data
					if (sUser.name != null && !sUser.name.Equals(ui.cn))
					{
						oldCN = sUser.name; // name has changed
					}
					if (sUser.h323 != null && !sUser.h323.Equals(ui.h323))
					{
						oldH323 = sUser.h323;
					}
					sUser.Update(ui, out haveGroupsChanged);
				}
			}
			// memberCount always mirrors the number of known active users.
			this.memberCount = usersByGuid.Count;
			return sUser;
		}


		/// <summary>
		/// Diese Funktion schließt die Datenbank und gibt alle in ihr enthaltenen
		/// Resourcen wieder frei, da die Datenbank nun nicht mehr im Zugriff ist.
		/// </summary>
		internal void Clear()
		{
			if (null != this.groups)
			{
				System.Collections.IEnumerator ie = this.groups.GetEnumerator();
				while (ie.MoveNext())
				{
					SideProxyGroup sGroup = ((System.Collections.DictionaryEntry)ie.Current).Value as SideProxyGroup;
					sGroup.Clear();
				}
				this.groups.Clear();
			}
			// After Clear, groups and usersByGuid are null, so the lookup methods return null.
			this.groups = null;

			if (null != this.usersByGuid)
				this.usersByGuid.Clear();
			this.usersByGuid = null;
		}

		/// <summary>
		/// Diese Funktion ermittelt alle LDAP-Gruppen-Objekte.
		/// </summary>
		/// <returns>ein Feld mit den gefunden <code>IGroup</code>-Objekten oder null</returns>
		internal IGroup[] GetGroups()
		{
			IGroup[] result;

			if ((null == this.groups) || (0 >= this.groups.Count))
				return null;

			result = new IGroup[this.groups.Count];
			int n = 0;
			System.Collections.IEnumerator ie = this.groups.GetEnumerator();
			while (ie.MoveNext())
			{
				SideProxyGroup group = ((System.Collections.DictionaryEntry)ie.Current).Value as SideProxyGroup;
				result[n++] = group;
			}

			return result;
		}

		/// <summary>
		/// Funktion zum Erfragen der existierenden Objekte einer Gruppe
		/// </summary>
		/// <returns>Ein Array von IUser-Objekten</returns>
		internal IUser[] GetGroupMembers(string groupName)
		{
			if ((null == this.groups) || (0 >= this.groups.Count))
				return null;

			SideProxyGroup group = (SideProxyGroup)this.groups[groupName];
			if (null != group)
				return group.GetGroupMembers();

			return null;
		}

		/// <summary>
		/// Funktion zum Erfragen der ersten count Objekte einer Gruppe, deren
		/// Anzeigenamen mit cn beginnen
		/// </summary>
		/// <param name="cn">Die Anfangsbuchstaben der Anzeigenamen der zu erfragenden Benutzer</param>
		/// <param name="count">Die maximale Anzahl der zu erfragenden Objekte</param>
		/// <returns>Ein Array von IUser-Objekten</returns>
		internal IUser[] FindGroupMembersByCN(string groupName, string cn, int count)
		{
			if ((null == this.groups) || (0 >= this.groups.Count))
				return null;

			SideProxyGroup group = (SideProxyGroup)this.groups[groupName];
			if (null != group)
				return group.FindMembersByCN(cn, count);

			return null;
		}

		/// <summary>
		/// Funktion zum Erfragen der ersten count Objekte einer Gruppe, deren
		/// H323-Namen mit h323 beginnen
		/// </summary>
		/// <param name="h323">Die Anfangsbuchstaben der H323-Namen der zu erfragenden Benutzer</param>
		/// <param name="count">Die maximale Anzahl der zu erfragenden Objekte</param>
		/// <returns>Ein Array von IUser-Objekten</returns>
		internal IUser[] FindGroupMembersByH323(string groupName, string h323, int count)
		{
			if ((null == this.groups) || (0 >= this.groups.Count))
				return null;

			SideProxyGroup group = (SideProxyGroup)this.groups[groupName];
			if (null != group)
				return group.FindMembersByH323(h323, count);

			return null;
		}
	}
}
