using System;
using pelvovo.pbx;

namespace switchboard
{
    /// <summary>
    /// Handed with a call to the screen that takes it: the type of the list entry the call had before (null for a new call).
    /// </summary>
    public class SwitchboardCallContext
    {
        public Type prevType;

        /// <summary>
        /// Only the Type of the earlier list entry is kept, not the entry object itself.
        /// </summary>
        public SwitchboardCallContext(Type prevType)
        {
            this.prevType = prevType;
        }
    }

    /// <summary>
    /// Context of a pickup (unpark, refetch, pickup from a waiting queue): the call comes back as a call of the operator.
    /// </summary>
    public class SwitchboardPickupContext : SwitchboardCallContext
    {
        public int callHandle;

        public SwitchboardPickupContext(Type prevType, int callHandle)
            : base(prevType)
        {
            this.callHandle = callHandle;
        }

        /// <summary>
        /// Takes the runtime type of the entry, so a subclass of WQCallEntry is recorded as that
        /// subclass, together with its call_handle.
        /// </summary>
        public SwitchboardPickupContext(WQCallEntry entry)
            : this(entry.GetType(), entry.call_handle)
        {
        }
    }

    /// <summary>
    /// Context of PbxUserInitializeAsync for the users that are not the operator (the waiting queues).
    /// </summary>
    public class SwAppUserInitializeContext
    {
        /// <summary>
        /// Unknown is the zero value of this enum, so a default-initialised field reads as Unknown.
        /// </summary>
        public enum UserType
        {
            Unknown,
            WqUser
        }

        public UserType userType;
        public WaitingQueueControl wq;
        public WqConfig wqConfig;

        public SwAppUserInitializeContext(UserType userType, WaitingQueueControl wq, WqConfig wqConfig)
        {
            this.userType = userType;
            this.wq = wq;
            this.wqConfig = wqConfig;
        }
    }
}
