using System.Text;
using Newtonsoft.Json;

namespace Starfish.Communication.Messages
{
  /// <summary>
  /// A message holding a value as JSON, written and read with <see cref="TeltarioContext.Settings"/>.
  /// </summary>
  public class JsonMessage : TeltarioMessage
  {
    public string Json { get; set; }
    public override TeltarioContentType ContentType => TeltarioContentType.Json;

    public void SetValue(object value)
    {
      Json = JsonConvert.SerializeObject(value, TeltarioContext.Settings);
    }

    public T GetValue<T>()
    {
      return JsonConvert.DeserializeObject<T>(Json, TeltarioContext.Settings);
    }

    public override byte[] GetContent() => Encoding.UTF8.GetBytes(Json ?? "");

    public override void Process(byte[] content)
    {
      Json = Encoding.UTF8.GetString(content);
    }
  }
}
