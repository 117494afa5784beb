/*
 * Drives the running site over HTTP as a browser would. Each test signs in through
 * MainPage.aspx?user=, which stores the user in the session, then posts the notify page's form
 * back. Click echoes the hidden fields scraped from the last HTML, so it must follow a Get or
 * Click that returned that page. A fresh GUID marker per instance tags messages and upload names,
 * so Delivered can pick this test's entries out of the shared LINE log.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

// Drives the running site (bash run.sh test) as a browser would: sign in at the MainPage stand-in, then postbacks
// that echo the page's hidden fields. Users and tokens: tests/seed.sql.
public class HQ_LineNotifyTests
{
    /// <summary>
    /// The cookie container keeps the session cookie between requests, so the sign-in carries into
    /// later posts. xUnit builds a new instance per test, so each test has its own session.
    /// </summary>
    readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri("http://localhost:8080/") };
    readonly string marker = Guid.NewGuid().ToString("N");
    string html = "";
    Uri address = new Uri("http://localhost:8080/");

    async Task Get(string path)
    {
        var response = await client.GetAsync(path);
        // After redirects this is the final page's URL, which Click posts back to and OpenPage
        // checks.
        address = response.RequestMessage!.RequestUri!;
        html = await response.Content.ReadAsStringAsync();
    }

    Task SignIn(string user) => Get("MainPage.aspx?user=" + user);

    async Task Click(string button, string message = "", string files = "", string result = "", byte[]? picture = null, string extension = ".png")
    {
        var form = new MultipartFormDataContent();
        // Matches hidden inputs rendered with attributes in the order type, name, id, value, so
        // the postback carries the page's view state.
        foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            form.Add(new StringContent(m.Groups[2].Value), m.Groups[1].Value);
        form.Add(new StringContent("T1"), "cbClient_ID");
        form.Add(new StringContent(message), "ASPxMemo1");
        form.Add(new StringContent(files), "tbFILES");
        form.Add(new StringContent(result), "ASPxMemo2");
        // Sending the button's name as a field is how ASP.NET tells which button raised the
        // postback.
        form.Add(new StringContent(button), button);
        if (picture != null)
            form.Add(new ByteArrayContent(picture), "FileUpload1", marker + extension);
        html = await (await client.PostAsync(address, form)).Content.ReadAsStringAsync();
    }

    string Field(string id)
    {
        // Group 1 tells input from textarea: an input yields its value attribute, a textarea its
        // inner text. With no match both groups are empty, so the result is "".
        var m = Regex.Match(html, $"<(input|textarea)[^>]* id=\"{id}\"[^>]*>([^<]*)");
        return WebUtility.HtmlDecode(m.Groups[1].Value == "input" ? Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value : m.Groups[2].Value).Trim();
    }

    // What the LINE Notify stand-in delivered for this test's message.
    List<JsonElement> Delivered() => File.ReadAllLines(Environment.GetEnvironmentVariable("LINE_LOG")!)
        .Select(line => JsonDocument.Parse(line).RootElement).Where(n => n.GetProperty("message").GetString()!.Contains(marker)).ToList();

    [Fact]
    public async Task OpenPage()
    {
        await SignIn("t1");
        Assert.EndsWith("/HQ_LineNotify.aspx?Sel=HQ_LineNotify", address.ToString());
        // The first option in the markup must be the selected one.
        Assert.Matches("^<option selected=\"selected\"", html.Substring(html.IndexOf("<option")));
        Assert.Contains("value=\"T1\">測試客戶</option>", html);
        Assert.Equal("", Field("ASPxMemo1") + Field("ASPxMemo2") + Field("tbFILES"));

        await Get("HQ_LineNotify.aspx");
        Assert.Contains("alert('LoginUserId=t1,Sel=,State=')", html);
        await Get("HQ_LineNotify.aspx?Sel=HQ_LineNotify&State=" + marker);
        Assert.Contains($"alert('{marker}')", html);

        await SignIn("t6");
        // User t6 ends on MainPage.aspx instead of the notify page.
        Assert.EndsWith("/MainPage.aspx?Sel=HQ_LineNotify", address.ToString());
    }

    [Fact]
    public async Task SendToEveryMember()
    {
        await SignIn("t1");
        await Click("ASPxButton1", "通知 " + marker);
        // Client T1 has three registrations in the seed data: two tokens are accepted, and one
        // gets the 401 whose body is shown.
        Assert.StartsWith("發送完成，成功 2 筆，失敗 1 筆。", Field("ASPxMemo2"));
        Assert.Contains("401 {\"status\":401,\"message\":\"Invalid access token\"}", Field("ASPxMemo2"));
        Assert.Equal(new[] { "tokA", "tokB" }, Delivered().Select(n => n.GetProperty("token").GetString()).Order());
    }

    [Fact]
    public async Task SendRefused()
    {
        await SignIn("t4");
        await Click("ASPxButton1", marker);
        Assert.Contains("alert('通報【測試客戶】您尚未被授權使用。')", html);
        await SignIn("t5");
        await Click("ASPxButton1", marker);
        Assert.Contains("alert('通報【測試客戶】您尚未註冊無法發送。')", html);
        await SignIn("t1");
        await Click("ASPxButton1");
        Assert.Contains("alert('請輸入訊息。')", html);
        // None of the refused or empty sends reached the log.
        Assert.Empty(Delivered());
    }

    [Fact]
    public async Task UploadAndSendPicture()
    {
        var picture = Guid.NewGuid().ToByteArray();
        await SignIn("t1");
        await Click("btnFileUpload");
        Assert.StartsWith("<Script language='JavaScript'>alert('請先讀取檔案。');", html);
        await Click("btnFileUpload", picture: picture);
        Assert.StartsWith("<Script language='JavaScript'>alert('上傳成功。');", html);
        Assert.Equal(marker + ".png", Field("tbFILES"));
        await Click("btnFileUpload", picture: new byte[] { 1 });
        Assert.Equal(marker + "_1.png", Field("tbFILES"));
        await Click("btnFileUpload", picture: picture, extension: ".aspx");
        Assert.StartsWith("<Script language='JavaScript'>alert('請上傳圖片檔。');", html);

        await Click("ASPxButton1", marker, marker + ".png");
        // Only one send in this test carries the marker, so the first entry is that send.
        var delivered = Delivered()[0];
        var url = delivered.GetProperty("imageFullsize").GetString()!;
        Assert.Equal(url, delivered.GetProperty("imageThumbnail").GetString());
        // The image URL in the notification serves back exactly the uploaded bytes.
        Assert.Equal(picture, await client.GetByteArrayAsync(url));
    }

    [Fact]
    public async Task Clear()
    {
        await SignIn("t1");
        await Click("ASPxButton2", "message", "picture.png", "result");
        // The clear button empties all three fields, whatever they held.
        Assert.Equal("", Field("ASPxMemo1") + Field("ASPxMemo2") + Field("tbFILES"));
    }
}
