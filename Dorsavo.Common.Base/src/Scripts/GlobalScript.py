# Global script of Dorsavo.Common.Base (embedded as Dorsavo.Common.Base.Scripts.GlobalScript.py).
# It runs once into the builtins, so every script scope can call the script functions of
# Dorsavo.Scripts.TelleraScriptUtils by their plain names, e.g. IIF(IsNull(x), 0, Int32(x)).
from Dorsavo.Scripts import TelleraScriptUtils

IIF = TelleraScriptUtils.IIF
NVL = TelleraScriptUtils.NVL
IsNull = TelleraScriptUtils.IsNull
IsNotNull = TelleraScriptUtils.IsNotNull
IsValidIP = TelleraScriptUtils.IsValidIP
IsValidMail = TelleraScriptUtils.IsValidMail
Int32 = TelleraScriptUtils.Int32
Int64 = TelleraScriptUtils.Int64
String = TelleraScriptUtils.String
Decimal = TelleraScriptUtils.Decimal
DateTime = TelleraScriptUtils.DateTime
Date = TelleraScriptUtils.Date
Guid = TelleraScriptUtils.Guid
GetDateTime = TelleraScriptUtils.GetDateTime
NewGuid = TelleraScriptUtils.NewGuid
GetTimeDiff = TelleraScriptUtils.GetTimeDiff
AddTimeValue = TelleraScriptUtils.AddTimeValue
