/*
 * Checks the keyboard shortcut table. After SetDefaults, modifier and key pairs select their
 * actions and unbound pairs give Unknown. Assigning a pair to another action takes it from its
 * earlier owner.
 */
using System.Windows.Input;
using switchboard;
using Xunit;

namespace pelvovo.Tests
{
  public class ShortcutsTests
  {
    [Fact]
    public void DefaultKeysSelectTheirActionsAndOtherKeysNone()
    {
      Shortcuts shortcuts = new Shortcuts();
      shortcuts.SetDefaults();

      Assert.Equal(Shortcuts.ActionType.Connect, shortcuts.TestKeyInput(ModifierKeys.None, Key.Return));
      Assert.Equal(Shortcuts.ActionType.BlindTransfer, shortcuts.TestKeyInput(ModifierKeys.Control, Key.Return));
      Assert.Equal(Shortcuts.ActionType.Connect3, shortcuts.TestKeyInput(ModifierKeys.Control, Key.D3));
      Assert.Equal(Shortcuts.ActionType.HoldRetrieveInOut_Alternative1, shortcuts.TestKeyInput(ModifierKeys.None, Key.Multiply));
      Assert.Equal(Shortcuts.ActionType.Unknown, shortcuts.TestKeyInput(ModifierKeys.Shift, Key.P));

      // Help takes Return from Connect and F1 no longer maps to anything. Connect is left with no
      // shortcut text.
      shortcuts.SetShortcut(Shortcuts.ActionType.Help, ModifierKeys.None, Key.Return);
      Assert.Equal(Shortcuts.ActionType.Help, shortcuts.TestKeyInput(ModifierKeys.None, Key.Return));
      Assert.Equal(Shortcuts.ActionType.Unknown, shortcuts.TestKeyInput(ModifierKeys.None, Key.F1));
      Assert.Null(shortcuts.GetShortCutText(Shortcuts.ActionType.Connect));
    }
  }
}
