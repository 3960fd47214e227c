using pelvovo.pbx;
using pelvovo.ldap;

namespace switchboard
{
}
