/*
 * Declares a recording's assignment, recording or greeting, and its started or stopped status for
 * each; None is the default of both enums.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

using pelvovo.pbx;

using SIPJSONMESSAGE = pelvovo.json;
using pelvovo.util;

namespace switchboard
{
  public enum PhoneRecordingAssignment { None, Recording, Greeting }
  public enum PhoneRecordingStatus { None, RecordingStarted, RecordingStopped, GreetingStarted, GreetingStopped }
}
