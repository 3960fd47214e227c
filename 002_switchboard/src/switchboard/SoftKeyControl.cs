using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

using pelvovo.pbx;

using SIPJSONMESSAGE = pelvovo.json;
using pelvovo.util;

namespace switchboard
{
}
