// Stand-in for the LINE Notify API server (the service is gone).
// LineNotify PREFIX LOG TOKEN...: listens on PREFIX (e.g. http://127.0.0.1:8081/); POST /api/notify with
// "Authorization: Bearer TOKEN" and form fields message, imageThumbnail, imageFullsize answers 401 for a token
// not given, 400 for an empty message, else 200, and appends each delivered notification to LOG as a JSON line.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;

var json = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var listener = new HttpListener();
listener.Prefixes.Add(args[0]);
listener.Start();
while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    var token = (request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
    var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
    // Unlike LINE Notify, the stub sets no upper limit on message length.
    var (status, text) = request.HttpMethod != "POST" || request.Url!.AbsolutePath != "/api/notify" ? (404, "Not found")
        : !args[2..].Contains(token) ? (401, "Invalid access token")
        : string.IsNullOrEmpty(form["message"]) ? (400, "message: must not be empty")
        : (200, "ok");
    if (status == 200)
        File.AppendAllText(args[1], JsonSerializer.Serialize(new { token, message = form["message"], imageThumbnail = form["imageThumbnail"], imageFullsize = form["imageFullsize"] }, json) + "\n");
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { status, message = text }, json)));
    context.Response.Close();
}
