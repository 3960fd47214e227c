/*
 * Carries a BF user's guid as a find-user context, built with UserType.BFUser and null.
 */
using System;

using pelvovo.appwebsocket;

namespace switchboard
{
    class BFQueryDiversionContextInfo : SwAppFindUserContext
    {
        internal String guid;

        internal BFQueryDiversionContextInfo(String guid):base(UserType.BFUser, null)
        {
            this.guid = guid;
        }
    } // endof class BFQueryDiversionContextInfo
}
