/*
 * Keeps a reverse index from group name to the user guids that belong to that group. AddEntry
 * creates a group entry the first time a name is seen and adds the guid to it. RemoveEntry takes
 * the guid out and drops a group once it has no members. GroupChangedForEntry runs the remove step
 * and then the add step. memberCount on the database counts groups rather than users, and it is
 * refreshed after every add and remove.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace switchboard
{
    internal class BFGroupDB
    {
        /// <summary>
        /// Number of distinct group names, not users; it is recomputed from groups.Count at the end
        /// of AddEntry and RemoveEntry.
        /// </summary>
        internal int memberCount = 0;
        /// <summary>
        /// Non-generic SortedList keyed by group name with BFGroupDBEntry values, so every lookup
        /// casts with as.
        /// </summary>
        internal SortedList groups = new SortedList();

        public BFGroupDB()
        {
            // nop
        }

        /// <summary>
        /// A null or empty array adds nothing but still refreshes memberCount. If a guid is already
        /// in a group, the entry ignores it.
        /// </summary>
        internal void AddEntry(String guid, pelvovo.pbx.IGroup[] groups)
        {
            if (groups != null && groups.Length > 0)
            {
                BFGroupDBEntry entry;
                foreach (pelvovo.pbx.IGroup g in groups)
                {
                    if (!this.groups.ContainsKey(g.name))
                    {
                        entry = new BFGroupDBEntry(g.name);
                        this.groups.Add(g.name, entry);
                    }
                    else
                    {
                        entry = this.groups[g.name] as BFGroupDBEntry;
                    }
                    entry.AddEntry(guid);
                }
            }
            this.memberCount = this.groups.Count;
        }

        /// <summary>
        /// Group names that are not indexed are skipped, so removing a guid from an unknown group
        /// is harmless.
        /// </summary>
        internal void RemoveEntry(String guid, pelvovo.pbx.IGroup[] groupsTest)
        {
            if(groupsTest != null && groupsTest.Length > 0)
            {
                BFGroupDBEntry entry;
                foreach (pelvovo.pbx.IGroup g in groupsTest)
                {
                    if (this.groups.ContainsKey(g.name))
                    {
                        entry = this.groups[g.name] as BFGroupDBEntry;
                        entry.RemoveEntry(guid);
                        // Dropping an emptied group makes GetGroup return null for it. For
                        // example, removing the only guid of group "A" brings its count to 0 and
                        // deletes "A".
                        if (entry.memberCount <= 0)
                        {
                            this.groups.Remove(g.name);
                        }
                    }
                }
            }
            this.memberCount = this.groups.Count;
        }

        /// <summary>
        /// The order matters when a group is in both arrays. Remove first drops the guid and may
        /// delete the group, then add restores it. Reversed, the add would be a duplicate no-op and
        /// the removal would leave the guid out.
        /// </summary>
        internal void GroupChangedForEntry(String guid, pelvovo.pbx.IGroup[] groups, pelvovo.pbx.IGroup[] oldGroups)
        {
            this.RemoveEntry(guid, oldGroups);
            this.AddEntry(guid, groups);
        }

        /// <summary>
        /// Returns null for names never added and for groups emptied by RemoveEntry.
        /// </summary>
        internal BFGroupDBEntry GetGroup(String group)
        {
            if (!this.groups.ContainsKey(group))
            {
                return null;
            }
            return this.groups[group] as BFGroupDBEntry;
        }
    } // endof class BFGroupDB

    internal class BFGroupDBEntry
    {
        internal String Name = "";
        /// <summary>
        /// Used as a sorted set: each guid is stored as both key and value.
        /// </summary>
        internal SortedList usersByGuid = new SortedList();
        internal int memberCount = 0;

        public BFGroupDBEntry(String name)
        {
            this.Name = name;
        }

        /// <summary>
        /// A duplicate guid returns early, so memberCount stays unchanged.
        /// </summary>
        internal void AddEntry(String guid)
        {
            if (this.usersByGuid.ContainsKey(guid))
            {
                return;
            }
            this.usersByGuid.Add(guid, guid);
            this.memberCount = this.usersByGuid.Count;
        }

        internal void RemoveEntry(string guid)
        {
            // SortedList.Remove leaves the list unchanged when the key is absent, so an unknown
            // guid only recounts.
            this.usersByGuid.Remove(guid);
            this.memberCount = this.usersByGuid.Count;
        }
    }
} // endof namespace switchboard
