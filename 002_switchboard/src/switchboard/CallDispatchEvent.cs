namespace switchboard
{
    /// <summary>
    /// Signalling Events
    /// </summary>
    public class CallDispatchEvent
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="e"></param>
        /// <param name="guidUser"></param>
        /// <param name="cn"></param>
        /// <param name="e164"></param>
        /// <param name="h323"></param>
        public CallDispatchEvent(CallDispatchEventType e, string guidUser, string cn, string e164, string h323)
        {
            // Stores the values exactly as passed, with no checks, so any of the strings may be
            // null or empty. The fields are public and writable, so a receiver can read or change
            // them after construction. A zero-initialised CallDispatchEventType is Unknown.
            this.e = e;
            this.guidUser = guidUser;
            this.cn = cn;
            this.e164 = e164;
            this.h323 = h323;
        }

        /// <summary>
        /// CallDispatchEvent
        /// </summary>
        public enum CallDispatchEventType
        {
            /// <summary>
            /// -
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Blind Transfer
            /// </summary>
            BlindTransfer = 1,
            /// <summary>
            /// Transfer
            /// </summary>
            Transfer = 2,
            /// <summary>
            /// Fallback
            /// </summary>
            Fallback = 3,
            /// <summary>
            /// Refetch
            /// </summary>
            Refetch = 4,
            /// <summary>
            /// Park
            /// </summary>
            Park = 5,
            /// <summary>
            /// Unpark
            /// </summary>
            UnPark = 6,
            /// <summary>
            /// DestinationBusy
            /// </summary>
            DestinationBusy = 7,
            /// <summary>
            /// OperatorDisconnect
            /// </summary>
            OperatorDisconnect = 8
        };

        /// <summary>
        /// e
        /// </summary>
        public CallDispatchEventType e;
        /// <summary>
        /// guidUser
        /// </summary>
        public string guidUser;
        /// <summary>
        /// cn
        /// </summary>
        public string cn;
        /// <summary>
        /// e164
        /// </summary>
        public string e164;
        /// <summary>
        /// h323
        /// </summary>
        public string h323;
    }
}
