using System;
using System.Reflection;
using System.Resources;

namespace pelvovo.util
{
  /// <summary>
  /// Serves the localized strings of the application. The strings live in the resources
  /// "[application].Resources.Resources" of the starting application, which this library
  /// cannot reference; PatchStringResources hands them to ResMan at start-up.
  /// </summary>
  public static class ResMan
  {
    private static ResourceManager resourceManager;

    public static void PatchStringResources()
    {
      Assembly app = Assembly.GetEntryAssembly();
      // GetEntryAssembly is null when no managed entry point started the process; resourceManager
      // then stays null.
      if (app != null)
        resourceManager = new ResourceManager(app.GetName().Name + ".Resources.Resources", app);
    }

    /// <returns>Returns the string of the current UI culture, or null for an unknown key.</returns>
    public static string GetString(string key)
    {
      // Before PatchStringResources, or without an entry assembly, every key gives null.
      if (resourceManager == null || key == null) return null;

      try
      {
        return resourceManager.GetString(key);
      }
      catch (MissingManifestResourceException)
      {
        // A missing resource set is handled like an unknown key.
        return null;
      }
    }
  }
}
