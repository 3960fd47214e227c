// Namespaces that files of the switchboard import without using a type of them (Options_*.cs, SoftKeyControl.cs:
// pelvovo.json; WaitingQueueControl: pelvovo.Com, pelvovo.LdapHelper); declared so that the imports resolve.
namespace pelvovo.json
{
}

namespace pelvovo.Com
{
}

namespace pelvovo.LdapHelper
{
}
