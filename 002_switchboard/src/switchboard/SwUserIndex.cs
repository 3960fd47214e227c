// The full-text index of the PBX users (swApp.index), whose namespace SwUser imports; its types come
// with the PBX search screen.
namespace pelvovo.idx
{
}
