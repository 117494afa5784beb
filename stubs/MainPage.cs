// Stand-in for the PMS main page and sign-in (another part of the site, not in this source):
// MainPage.aspx?user=ID puts ID in Session["LoginUserId"] and opens HQ_LineNotify; without it, a sign-in form.
using System.Web;
using System.Web.SessionState;

namespace stubs
{
    public class MainPage : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            string user = context.Request.QueryString["user"];
            if (!string.IsNullOrEmpty(user))
            {
                context.Session["LoginUserId"] = user;
                context.Response.Redirect("HQ_LineNotify.aspx?Sel=HQ_LineNotify");
            }
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.Write("<form>USER_ID <input name='user'> <input type='submit'></form>");
        }
    }
}
