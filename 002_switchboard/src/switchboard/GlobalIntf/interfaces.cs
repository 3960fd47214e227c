/*
 * Declares the shared contracts, enums and delegates of the switchboard: user identity, user
 * database change notification, XML persistence, search control, drag and drop, screen and menu
 * choices, and hiding calls by conference id. These are declarations only, so they carry no state
 * or call order of their own.
 */
using pelvovo.pbx;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace switchboard
{
  public interface ISwAppUser
  {
    string cn { get; }
    string h323 { get; }
    string e164 { get; }
    string node { get; }
    int handle { get; }
    bool NodeEquals(string node);

  }

  public enum IBLFOptionMenu
  {
    OnAcceptSwitchToSearchScreen
  }
  public interface ISwitchBoardUserInfoHandler
  {
    /// <summary>
    /// Passes the groups the user held before the change beside the changed user, so a handler can
    /// compare them with the user's current groups.
    /// </summary>
    void GuiUserDBUpdate(string ip, string location, IUser user, IUserDBUpdateAction action, IGroup[] oldGroups);
  }

  public interface ISwitchboardPersistenceHandler
  {
    string persistenceInfoName { get; }
    void SetDefaultPersistenceInfo();
    void WritePersistenceInfo(System.Xml.XmlDocument doc, System.Xml.XmlNode parent);
    void ReadPersistenceInfo(System.Xml.XmlDocument doc);
  }

  public interface ISwitchboardSearchHandler
  {
    /// <summary>
    /// All four parameters are ref, so an implementer returns the chosen call target by overwriting
    /// the caller's strings.
    /// </summary>
    void SwSearchGetTargetForOutgoingCall(ref string guid, ref string e164, ref string cn, ref string h323);
    void SwSearchClearResults();
    void SwSearchClear();
    void SwSearchSetFocusOnSearchBox();
    void SwSearchSingleObjectDetails(string location, string e164, string cn, string h323);
    void SwVisibilityChanged();

    void SetDefaultPersistenceInfo();
    void WritePersistenceInfo(System.Xml.XmlDocument doc, System.Xml.XmlNode parent);
    void ReadPersistenceInfo(System.Xml.XmlDocument doc);
  }

  public enum ISwitchboardScreen
  {
    /// <summary>
    /// The explicit values fix each screen's number, and None is zero, which is also the enum's
    /// default.
    /// </summary>
    None = 0,

    Main = 1,

    Help = 2,
    ConfigurationLogin = 3,
    Configuration = 4,
  }

  public interface IDropHelper
  {
    object dropContext { get; set; }

    void DragDrop_PerformDrop(object data);
    /// <summary>
    /// Returns whether the data may be dropped here, and dragTip is ref so the implementer can
    /// replace the hint text.
    /// </summary>
    bool DragDrop_IsDroppable(object data, ref string dragTip);
  }

  public interface IDragHelper
  {
    UIElement DragDrop_GetVisual(MouseButtonEventArgs e, ref object data);
  }

  public enum ILocationMenu
  {
    BarPbx
  }

  public enum ILDAPSearchIndex
  {
    FullText
  , AttributeList
  }

  public enum IPBXSearchIndex
  {
    FullText
  , LongName
  , Name
  }

  public enum ISearchScreen
  {
    None
  , PbxSearch
  , LdapSearch
  , BusyField
  }

  public delegate void SwAppClosing();

  public enum ICommonAppInfo
  {
    None
  , Activated
  }

  /// <summary>
  /// params lets a sender pass any number of extra arguments alongside the info value.
  /// </summary>
  public delegate void SwNotify_CommonAppInfo(ICommonAppInfo info, params object[]arg);

  public interface ISwitchboardWQHandler
  {
    void TryHideWQCallByConfId(string confId);
  }

  public interface ISwitchboardXferredCallHandler
  {
    void TryHideXferCallByConfId(string confId);
  }
}
