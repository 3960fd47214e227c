// Namespaces that files of the switchboard import without using a type of them (Options_*.cs, SoftKeyControl.cs:
// pelvovo.json; WaitingQueueControl: pelvovo.Com, pelvovo.LdapHelper; the busy lamp field's layout and
// BFQueryDiversionContextInfo: pelvovo.appwebsocket); declared so that the imports resolve.
namespace pelvovo.json
{
}

namespace pelvovo.Com
{
}

namespace pelvovo.LdapHelper
{
}

namespace pelvovo.appwebsocket
{
}
