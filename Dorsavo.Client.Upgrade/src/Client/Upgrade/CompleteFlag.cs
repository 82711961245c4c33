/*
 * Declares CompleteFlag, an enum with three members, Begining, Downing and Ended.
 */
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using Dorsavo.HotService;
using Dorsavo.Serializers;
using Dorsavo.HotService.Upgrade;

namespace Dorsavo.Client.Upgrade
{
    public enum CompleteFlag { Begining, Downing, Ended }
}
