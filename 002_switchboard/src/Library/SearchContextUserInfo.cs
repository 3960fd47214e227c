/*
 * Carries per-request state for searches and user lookups. SearchContextUserInfo records a
 * search's context id, requested count, name and number patterns, and several flags.
 * SwAppFindUserContext tags a lookup with a user type and cn and starts its reference count at
 * one. The diversion subclass adds a search context and is always typed as a search-result user.
 */
using pelvovo;
using pelvovo.pbx;

namespace switchboard
{
    internal class SearchContextUserInfo
    {
        internal ulong searchContext;
        internal bool isUpdate;
        internal int numRequested;
        internal string namePattern;
        internal string numPattern;
        internal bool discard;
        internal bool autoSelectResult;
        internal bool IsSearchIndexOverridden;
        internal IPBXSearchIndex overriddenSearchIndex;
        internal SearchContextUserInfo(ulong searchContext, bool isUpdate, int numRequested, string namePattern, string numPattern)
        {
            this.searchContext = searchContext;
            this.isUpdate = isUpdate;
            this.numRequested = numRequested;
            this.namePattern = namePattern;
            this.numPattern = numPattern;
            // A new search starts as not discarded; the other flags keep their default false and
            // the overridden index keeps its default enum value.
            this.discard = false;
        }
    }

    public class SwAppFindUserContext
    {
        public enum UserType
        {
            Unknown,
            MainUser,
            SearchPBXResultUser,
            BFUser
        };

        public ulong refCnt;
        public UserType userType;
        public string cn;

        public SwAppFindUserContext(UserType userType, string cn)
        {
            this.userType = userType;
            this.cn = cn;
            this.refCnt = 1;
        }
    }

    class SearchPBXQueryDiversionContextInfo : SwAppFindUserContext
    {
        internal ulong searchContext;

        internal SearchPBXQueryDiversionContextInfo(ulong searchContext) : base(UserType.SearchPBXResultUser, null)
        {
            this.searchContext = searchContext;
        }
    }
}
