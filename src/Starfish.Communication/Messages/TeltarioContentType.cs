/*
 * Fixed MIME type values that a message reports as its ContentType; JsonMessage reports Json, and
 * Data names raw bytes.
 */
using Starfish.Common.Infrastructure;

namespace Starfish.Communication.Messages
{
  public class TeltarioContentType : BasicConstant
  {
    public static readonly TeltarioContentType Json = new TeltarioContentType("application/json");
    public static readonly TeltarioContentType Data = new TeltarioContentType("application/octet-stream");

    public TeltarioContentType(string name) : base(name)
    { }
  }
}
