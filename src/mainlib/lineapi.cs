/*
 * Posts LINE Notify messages as form data to the URL in appSettings LINENOTIFY, with the access
 * token sent as a Bearer header. Both public methods only build the form fields and share Send,
 * which turns the outcome into a string: empty on success, otherwise the error text.
 */
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web.Configuration;

namespace mainlib
{
    //LINE Notify API (網址: web.config appSettings LINENOTIFY)
    public class lineapi
    {
        //成功回傳空字串，失敗回傳原因
        public string Notification(string access_token, string message)
        {
            return Send(access_token, new NameValueCollection { { "message", message } });
        }

        public string NotificationImage(string access_token, string message, string imageUrl)
        {
            // One URL fills both the thumbnail and full-size fields, so the same picture is sent
            // at both sizes.
            return Send(access_token, new NameValueCollection { { "message", message }, { "imageThumbnail", imageUrl }, { "imageFullsize", imageUrl } });
        }

        private string Send(string access_token, NameValueCollection form)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.Authorization] = "Bearer " + access_token;
                try
                {
                    wc.UploadValues(WebConfigurationManager.AppSettings["LINENOTIFY"], form);
                    return "";
                }
                catch (WebException ex)
                {
                    // Response is null when no HTTP reply arrived, such as on a timeout, so only
                    // the exception message is returned. Otherwise the result is the code plus the
                    // body, e.g. "401 {...Invalid access token}".
                    HttpWebResponse res = ex.Response as HttpWebResponse;
                    if (res == null)
                        return ex.Message;
                    using (StreamReader sr = new StreamReader(res.GetResponseStream()))
                        return string.Format("{0} {1}", (int)res.StatusCode, sr.ReadToEnd());
                }
            }
        }
    }
}
