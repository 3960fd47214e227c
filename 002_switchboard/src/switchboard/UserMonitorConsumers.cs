/*
 * Tracks, for each target-user GUID, which call entries currently refer to that user.
 * UserMonitorConsumers keys a Hashtable by the GUID string and creates a UserMonitorConsumer on
 * first use, holding a list of CallEntry references without duplicates. When the last call for a
 * user is removed, that consumer is cleared and dropped from the table, so Query returns null
 * again. Clearing the outer collection clears every consumer and empties the table; the call
 * entries themselves are left alone.
 */
namespace switchboard
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// UserMonitorConsumer
    /// </summary>
    public class UserMonitorConsumer
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="guidTargetUser"></param>
        public UserMonitorConsumer(string guidTargetUser)
        {
            this.calls = new List<CallEntry>();
            this.guidTargetUser = guidTargetUser;
        }

        /// <summary>
        /// AddCall
        /// </summary>
        /// <param name="call"></param>
        public void AddCall(CallEntry call)
        {
            // Contains uses CallEntry's equality, so adding the same entry twice keeps a single
            // copy.
            if (this.calls.Contains(call))
            {
                return;
            }
            this.calls.Add(call);
        }

        /// <summary>
        /// RemoveCall
        /// </summary>
        /// <param name="call"></param>
        public void RemoveCall(CallEntry call)
        {
            if (this.calls.Contains(call))
            {
                this.calls.Remove(call);
            }
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            // Resets both the list and the user id; the outer collection calls this before
            // discarding a consumer.
            this.calls.Clear();
            this.guidTargetUser = null;
        }

        #region fields

        private string guidTargetUser;
        internal List<CallEntry> calls;
        #endregion fields
    }

    /// <summary>
    /// UserMonitorConsumers
    /// </summary>
    public class UserMonitorConsumers
    {
        /// <summary>
        /// constructor
        /// </summary>
        public UserMonitorConsumers()
        {
            // 20 is only the starting capacity; the table grows as more users are added.
            this.consumers = new Hashtable(20);
        }

        /// <summary>
        /// AddCall
        /// </summary>
        /// <param name="guidTargetUser"></param>
        /// <param name="call"></param>
        public void AddCall(string guidTargetUser, CallEntry call)
        {
            // Null or empty GUIDs are ignored, both here and in RemoveCall and Query.
            if (string.IsNullOrEmpty(guidTargetUser))
            {
                return;
            }
            // The Hashtable indexer yields null for a missing key, which leads to creating a
            // consumer below.
            UserMonitorConsumer umc = this.consumers[guidTargetUser] as UserMonitorConsumer;
            if (umc == null)
            {
                umc = new UserMonitorConsumer(guidTargetUser);
                // Reached only when the key is absent, so Add, which throws on an existing key,
                // always gets a new one.
                this.consumers.Add(guidTargetUser, umc);
            }
            umc.AddCall(call);
        }

        /// <summary>
        /// RemoveCall
        /// </summary>
        /// <param name="guidTargetUser"></param>
        /// <param name="call"></param>
        public void RemoveCall(string guidTargetUser, CallEntry call)
        {
            if (string.IsNullOrEmpty(guidTargetUser))
            {
                return;
            }
            UserMonitorConsumer umc = this.consumers[guidTargetUser] as UserMonitorConsumer;
            if (umc != null)
            {
                umc.RemoveCall(call);
                // An emptied consumer is removed; for example, one call added and then removed
                // leaves no entry for that GUID.
                if (umc.calls.Count <= 0)
                {
                    umc.Clear();
                    this.consumers.Remove(guidTargetUser);
                }
            }
        }

        /// <summary>
        /// Query
        /// </summary>
        /// <param name="guidTargetUser"></param>
        /// <returns></returns>
        public UserMonitorConsumer Query(string guidTargetUser)
        {
            if (string.IsNullOrEmpty(guidTargetUser))
            {
                return null;
            }
            // Null when no call for this user was added, or all of them were removed.
            return this.consumers[guidTargetUser] as UserMonitorConsumer;
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            // Consumers are cleared while enumerating, and the table is emptied only after the
            // loop, because a Hashtable must not change during enumeration.
            IDictionaryEnumerator den = this.consumers.GetEnumerator();
            while (den.MoveNext())
            {
                UserMonitorConsumer umc = (UserMonitorConsumer)den.Value;
                umc.Clear();
                // hash table contains UserMonitorConsumers but does not contain CallEntry* objects
            }
            this.consumers.Clear();
        }

        #region fields

        private Hashtable consumers;
        #endregion fields
    }
}
