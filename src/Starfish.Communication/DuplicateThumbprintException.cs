/*
 * Raised when a session is added whose certificate thumbprint is already registered.
 */
using System;

namespace Starfish.Communication
{
  public class DuplicateThumbprintException : Exception
  {
    public DuplicateThumbprintException(string thumbprint) :
      base($"Client with '{thumbprint}' thumbprint already connected.")
    { }
  }
}
