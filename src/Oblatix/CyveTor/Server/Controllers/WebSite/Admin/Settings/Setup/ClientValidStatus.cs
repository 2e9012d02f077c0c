using System.Text.Json.Serialization;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ClientValidStatus
{
    Invalid,
    Locked,
    Valid,
}
