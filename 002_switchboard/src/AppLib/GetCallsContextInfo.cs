/*
 * Pairs an integer handle with a 64-bit context value; the subclass adds no members and only gives
 * search-result requests their own type.
 */
using pelvovo;
using pelvovo.pbx;

namespace switchboard
{
    public class GetCallsContextInfo
    {
        public int handle;
        public ulong context;
        internal GetCallsContextInfo(int handle, ulong context)
        {
            this.handle = handle;
            this.context = context;
        }
    }

    class SearchPbxGetCallsContextInfo : GetCallsContextInfo
    {
        internal SearchPbxGetCallsContextInfo(int handle, ulong context) : base (handle, context)
        {
        }
    }
}
