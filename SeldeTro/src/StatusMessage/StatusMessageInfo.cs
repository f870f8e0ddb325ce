/*
 * Pairs a status message with its type and a relative icon path chosen by that type; a type other
 * than Error, Warning or Info leaves ImageLink null.
 */
using System;

namespace SeldeTro.StatusMessage
{
  public class StatusMessageInfo
  {
    public StatusMessageInfo(StatusMsgType type, string message)
    {
      Type = type;
      Message = message;

      switch (type)
      {
        case StatusMsgType.Error:
          ImageLink = "../../icons/error.ico";
          break;
        case StatusMsgType.Warning:
          ImageLink = "../../icons/warning.ico";
          break;
        case StatusMsgType.Info:
          ImageLink = "../../icons/INFO.ICO";
          break;
      }
    }
    public StatusMsgType  Type        { get; private set; }
    public string         Message     { get; private set; }
    public string         ImageLink   { get; private set; }
  }
}
