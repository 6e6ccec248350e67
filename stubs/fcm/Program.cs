// Stand-in for Firebase Cloud Messaging's legacy send endpoint, which cannot be reached here.
// POST /fcm/send with "Authorization: key=<server key>" and a JSON message (to, notification,
// data): each delivered message is written, whole, as one line to the log (FCM_LOG, default
// fcm.log), and the answer carries FCM's counts. Started by stubs/fcm/start.sh on 127.0.0.1:5100.
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
string log = Environment.GetEnvironmentVariable("FCM_LOG") ?? "fcm.log";
var gate = new object();
long sent = 0;

app.MapPost("/fcm/send", async (HttpRequest request) =>
{
    string auth = request.Headers.Authorization.ToString();
    if (!auth.StartsWith("key=") || auth.Length == 4)
        return Results.Unauthorized();
    JsonNode message;
    try { message = await JsonNode.ParseAsync(request.Body); }
    catch (JsonException) { return Results.BadRequest(); }
    if (message?["to"] is not JsonValue to || to.ToString().Length == 0)
        return Results.BadRequest();
    long id;
    lock (gate)
    {
        File.AppendAllText(log, message.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }) + "\n");
        id = ++sent;
    }
    return Results.Json(new { multicast_id = DateTime.UtcNow.Ticks, success = 1, failure = 0, canonical_ids = 0, results = new[] { new { message_id = "0:" + id } } });
});

app.Run();
