/*
 * Declares a parameterless delegate for announcing a new configuration.
 */
namespace switchboard
{
  public delegate void SwNotify_NewConfig();

}
