/*
 * Keeps a two-way mapping between key combinations and switchboard actions. Two hashtables hold
 * the same Shortcut objects: one is keyed by the text of modifiers plus key and resolves
 * keystrokes, and the other is keyed by action and shows the assigned keys. SetShortcut keeps both
 * tables one-to-one, so assigning a key takes it away from any action that held it. SetDefaults
 * fills the tables with the standard bindings.
 */
using System;
using System.Collections;
using System.Windows.Input;
using pelvovo.util;

namespace switchboard {
	/// <summary>
	/// Class handling the keyboard shortcuts
	/// </summary>
	public class Shortcuts {

		/// <summary>
		/// List of possible actions
		/// </summary>
		public enum ActionType {
			/// <summary>
			/// TestKeyInput returns this when a key combination has no binding.
			/// </summary>
			Unknown,
			Connect,
			Connect1,
			Connect2,
			Connect3,
			Connect4,
			Connect5,
			Connect6,
			Connect7,
			Connect8,
			Connect9,
			BlindTransfer,
			HangupTransfer,
			DiscIncoming,
			DiscOutgoing,
			Park,
			UnPark,
			ExplicitTransfer,
			HoldRetrieveInOut,
			HoldRetrieveInOut_Alternative1,
			SendMessage,
			Help,
			ToggleSearchDest,
            ToggleToBLF
		};

		Hashtable shortCuts = new Hashtable(100);
		Hashtable shortCutsByAction = new Hashtable(100);

		/// <summary>
		/// Sets a shortcut to a given action
		/// </summary>
		/// <param name="type"></param>
		/// <param name="modifiers"></param>
		/// <param name="key"></param>
		public void SetShortcut(ActionType type, ModifierKeys modifiers, Key key) {

			// The key text joins the two enum names: Control with D1 gives ControlD1, and None
			// with Return gives NoneReturn.
			object k = modifiers.ToString() + key.ToString();

			Shortcut s = new Shortcut(type, modifiers, key);

			// Removing the action's previous key and the previous owner of the new key keeps each
			// action on one key and each key on one action; for example, setting UnPark to
			// Control+P unbinds Park and frees UnPark's old Control+U.
			Shortcut old = shortCutsByAction[type] as Shortcut;
			if (old != null) {
				shortCuts.Remove(old.modifiers.ToString() + old.key.ToString());
			}
			Shortcut taken = shortCuts[k] as Shortcut;
			if (taken != null) {
				shortCutsByAction.Remove(taken.type);
			}

			// Hashtable.Add throws on an existing key, so the entry is removed first.
			shortCuts.Remove(k);
			shortCuts.Add(k, s);

			shortCutsByAction.Remove(type);
			shortCutsByAction.Add(type, s);
		}

		/// <summary>
		/// Tests a key combination for a matching action
		/// </summary>
		/// <param name="modifiers"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public ActionType TestKeyInput(ModifierKeys modifiers, Key key) {

			object k = modifiers.ToString() + key.ToString();

			Shortcut s = shortCuts[k] as Shortcut;
			if (s != null) {
				return s.type;
			}

			return ActionType.Unknown;
		}

		/// <summary>
		/// Sets the default keys for the shortcuts
		/// </summary>
		public void SetDefaults() {
			// All defaults use distinct combinations, so none of these calls displaces another.
			SetShortcut(ActionType.Connect, ModifierKeys.None, Key.Return);
			SetShortcut(ActionType.Connect1, ModifierKeys.Control, Key.D1);
			SetShortcut(ActionType.Connect2, ModifierKeys.Control, Key.D2);
			SetShortcut(ActionType.Connect3, ModifierKeys.Control, Key.D3);
			SetShortcut(ActionType.Connect4, ModifierKeys.Control, Key.D4);
			SetShortcut(ActionType.Connect5, ModifierKeys.Control, Key.D5);
			SetShortcut(ActionType.Connect6, ModifierKeys.Control, Key.D6);
			SetShortcut(ActionType.Connect7, ModifierKeys.Control, Key.D7);
			SetShortcut(ActionType.Connect8, ModifierKeys.Control, Key.D8);
			SetShortcut(ActionType.Connect9, ModifierKeys.Control, Key.D9);
			SetShortcut(ActionType.BlindTransfer, ModifierKeys.Control, Key.Return);
			SetShortcut(ActionType.HangupTransfer, ModifierKeys.None, Key.Add);
			SetShortcut(ActionType.DiscIncoming, ModifierKeys.Control, Key.A);
			SetShortcut(ActionType.DiscOutgoing, ModifierKeys.None, Key.Subtract);
			SetShortcut(ActionType.Park, ModifierKeys.Control, Key.P);
			SetShortcut(ActionType.UnPark, ModifierKeys.Control, Key.U);
			SetShortcut(ActionType.ExplicitTransfer, ModifierKeys.Control, Key.T);

			SetShortcut(ActionType.HoldRetrieveInOut, ModifierKeys.Control, Key.R);

			SetShortcut(ActionType.HoldRetrieveInOut_Alternative1, ModifierKeys.None, Key.Multiply);

			SetShortcut(ActionType.SendMessage, ModifierKeys.Control, Key.M);
			SetShortcut(ActionType.Help, ModifierKeys.None, Key.F1);
			SetShortcut(ActionType.ToggleSearchDest, ModifierKeys.Control, Key.S);
            SetShortcut(ActionType.ToggleToBLF, ModifierKeys.Control, Key.B);
		}

		private String GetModifierText(ModifierKeys modKeys) {
			String s = null;
			// Parts are added in the order Alt, Control, Shift, Windows and joined with +; with
			// none of these flags set the result stays null.
			if ((modKeys & ModifierKeys.Alt) > 0) {
				if (!string.IsNullOrEmpty(s)) {
					s += "+";
				}
				s += ResMan.GetString("strModifierKeysAlt");
			}
			if ((modKeys & ModifierKeys.Control) > 0) {
				if (!string.IsNullOrEmpty(s)) {
					s += "+";
				}
				s += ResMan.GetString("strModifierKeysControl");
			}
			if ((modKeys & ModifierKeys.Shift) > 0) {
				if (!string.IsNullOrEmpty(s)) {
					s += "+";
				}
				s += ResMan.GetString("strModifierKeysShift");
			}
			if ((modKeys & ModifierKeys.Windows) > 0) {
				if (!string.IsNullOrEmpty(s)) {
					s += "+";
				}
				s += ResMan.GetString("strModifierKeysWindows");
			}
			return s;
		}

		public string GetShortCutText(ActionType action) {
			Shortcut s = shortCutsByAction[action] as Shortcut;
			if (s != null) {
				// Control with D1 yields the localized control name followed by +D1; without
				// modifiers only the key name, such as F1, is returned, and an unbound action
				// gives null.
				String str = s.modifiers != ModifierKeys.None ? GetModifierText(s.modifiers) : null;

				if (!string.IsNullOrEmpty(str)) {
					str += "+";
				}

				str = str != null ? str + s.key.ToString() : s.key.ToString();

				return str;
			}
			return null;
		}
	}

	/// <summary>
	/// Internal class for one keyboard shortcut
	/// </summary>
	class Shortcut {
		internal Shortcuts.ActionType type;
		internal ModifierKeys modifiers;
		internal Key key;

		public Shortcut(Shortcuts.ActionType type, ModifierKeys modifiers, Key key) {
			this.type = type;
			this.modifiers = modifiers;
			this.key = key;
		}
	}

}
