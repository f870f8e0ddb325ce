/*
 * Access-denied exception; the parameterless form carries a fixed key-not-found message, and the
 * others pass message and inner exception straight through.
 */
using System;

namespace SeldeTro.Exceptions
{
  [Serializable()]
  public class TornevanSecurityException : System.Exception
  {
    public TornevanSecurityException() : base("No access:  Key not found") { }
    public TornevanSecurityException(string message) : base(message) { }
    public TornevanSecurityException(string message, System.Exception innerException) : base(message, innerException) { }
  }
}
