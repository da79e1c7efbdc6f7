/*
 * Process-wide JSON serializer settings that any caller can set.
 */
using Newtonsoft.Json;

namespace Starfish.Communication
{
  public static class TeltarioContext
  {
    public static JsonSerializerSettings Settings { get; set; }
  }
}
