/*
 * Factory that wraps the given GUI form in a new Upper and returns it as the PBX wrapper.
 */
namespace pelvovo.pbx
{
    public class PbxWrapperCreator : IPbxWrapperCreator
    {
      public IPbxWrapper create(IPbxGui form)
      {
          return new Upper(form);
      }
    }
}
