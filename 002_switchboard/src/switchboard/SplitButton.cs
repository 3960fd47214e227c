/*
 * Declares the three modes a split button can work in.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace switchboard
{
  public enum MySplitButtonMode { Split, Dropdown, Button }
}
