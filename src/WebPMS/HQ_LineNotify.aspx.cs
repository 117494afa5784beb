/*
 * Lets a logged-in user send a text message, optionally with an uploaded image, to every user
 * registered for the client picked in cbClient_ID. Page_Load checks menu access on the first
 * request and clears the inputs. btnFileUpload_Click saves an image under the LINEPATH folder and
 * keeps its file name in tbFILES. ASPxButton1_Click joins that name to LINEURL when it sends. It
 * first checks that the sender may use the client and holds a token, then collects each matching
 * user's token and sends one notification per token. It ends by writing a success and failure
 * summary into ASPxMemo2, while ASPxButton2_Click resets the message, result and file name.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxEditors;
using System.Collections.Generic;
using System.Web.Configuration;

/// <summary>
/// Implementing IRequiresSessionState makes Session available, which every handler reads for
/// "LoginUserId".
/// </summary>
public class HQ_LineNotify : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    private const int CONST_SUCCEED = 0;
    private const int CONST_FAILURE = 1;

    /// <summary>
    /// These strings are parsed with Convert.ToInt16, so CONST_L1 gives USER_PREM 1 on the
    /// placeholder user records built in ASPxButton1_Click.
    /// </summary>
    private string CONST_L1 = "1";
    private string CONST_L2 = "2";
    private string CONST_L3 = "3";

    /// <summary>
    /// The selected item's Value is the client ID matched against comma-separated Client_ID lists,
    /// and its Text is the name shown in alerts.
    /// </summary>
    protected ASPxComboBox cbClient_ID;
    /// <summary>
    /// ASPxMemo1 holds the message to send, and ASPxMemo2 receives the send summary.
    /// </summary>
    protected ASPxMemo ASPxMemo1;
    protected ASPxMemo ASPxMemo2;
    protected ASPxButton ASPxButton1;
    protected ASPxButton ASPxButton2;
    /// <summary>
    /// Holds the saved image name; a non-empty value switches sending from plain text to text plus
    /// image.
    /// </summary>
    protected ASPxTextBox tbFILES;
    protected ASPxButton btnFileUpload;
    protected FileUpload FileUpload1;
    protected Panel Panel1;
    protected SqlDataSource SqlDataSource1;
    protected EntityDataSource edsLINE_clientdoc;
    protected DevExpress.Web.ASPxTabControl.ASPxPageControl ASPxPageControl1;

    //User權限設定
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            // Casts the request's profile to the default profile type.
            return (System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }

    //取得global.asax的SESSION使用
    protected ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)this.Context.ApplicationInstance; } }

    //搜尋PAGE上物件 
    public T FindControl<T>(string id) where T : Control
    {
        // Starts the recursive search at the page root.
        return FindControl<T>(this.Page, id);
    }

    /// <summary>
    /// Depth-first search over the control tree with a case-insensitive ID match, returning null
    /// when nothing matches. Only controls that are not of type T are descended into, so a T whose
    /// ID differs is skipped together with its children.
    /// </summary>
    public static T FindControl<T>(Control startingControl, string id) where T : Control
    {
        T found = default(T);

        int controlCount = startingControl.Controls.Count;

        if (controlCount > 0)
        {
            for (int i = 0; i < controlCount; i++)
            {
                Control activeControl = startingControl.Controls[i];
                if (activeControl is T)
                {
                    found = startingControl.Controls[i] as T;

                    // The third argument makes the comparison ignore case, so "BtnSend" matches
                    // "btnsend".
                    if (string.Compare(id, found.ID, true) == 0)
                        break;
                    else
                        found = default(T);
                }
                else
                {
                    // A non-null result from a subtree ends the scan of the remaining siblings.
                    found = FindControl<T>(activeControl, id);

                    if (found != null)
                        break;
                }
            }
        }

        return found;
    }

    //function showAlert
    public void showAlert(string mesg)
    {
        // JavaScriptStringEncode escapes quotes and line breaks so the message stays inside the
        // alert's string literal. The fixed key "ALERT" means a later call with the same key in
        // the same request adds no second script.
        ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "ALERT", "alert('" + HttpUtility.JavaScriptStringEncode(mesg) + "');", true);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        mainlib.mainfunc MF = new mainlib.mainfunc();

        // Runs only on the first request, not on postbacks from the buttons.
        if (!this.Page.IsPostBack)
        {
            string sLoginUserId = MF.ISDBNULLT(Session["LoginUserId"]);

            string url_Sel = MF.ISDBNULLT(Request.QueryString["Sel"]);
            string url_State = MF.ISDBNULLT(Request.QueryString["State"]);

            // There are three cases. Sel without State checks menu rights through MF.CheckUserMenu
            // and redirects when it returns 0. Sel with State alerts the State text. Anything else
            // alerts the login ID, Sel and State values.
            if (url_Sel.Length > 0 && url_State.Length == 0)
            {
                if (MF.CheckUserMenu(Session["LoginUserId"].ToString(), Request.QueryString["Sel"]) == 0)
                    Response.Redirect("MainPage.aspx?Sel=HQ_LineNotify");
            }
            else if (url_Sel.Length > 0 && url_State.Length > 0)
            {
                // Response.Write emits the script ahead of the page markup rather than registering
                // it with the ScriptManager.
                Response.Write("<Script language='JavaScript'>alert('" + HttpUtility.JavaScriptStringEncode(url_State) + "');</Script>");
            }
            else
                showAlert(string.Format("LoginUserId={0},Sel={1},State={2}", sLoginUserId, url_Sel, url_State));

            // Preselects the first client so SelectedItem is set when the send button is pressed.
            this.cbClient_ID.SelectedIndex = 0;

            this.ASPxMemo1.Text = "";
            this.ASPxMemo2.Text = "";
            this.tbFILES.Text = "";
        }
    }

    protected void btnFileUpload_Click(object sender, EventArgs e)
    {
        HttpBrowserCapabilities browser = Request.Browser;
        string sBrowser = browser.Browser;

        if (FileUpload1.HasFile)
        {
            string ROOT_UPLOAD_DIR = System.Web.Configuration.WebConfigurationManager.AppSettings["LINEPATH"];
            string fileUploadDir = ROOT_UPLOAD_DIR;
            string fileName = string.Empty;

            // The browser name decides which property supplies the name. Path.GetFileName below
            // then drops any directory part in either case.
            if (sBrowser.Equals("Firefox") || sBrowser.Equals("Chrome"))
            {
                //Firefix 需使用PostedFile.FileName
                fileName = FileUpload1.PostedFile.FileName;
            }
            else
            {
                //IE
                fileName = FileUpload1.FileName;
            }

            //只取檔名，只收圖片檔，同名檔案已存在時另取檔名
            fileName = System.IO.Path.GetFileName(fileName);
            // For example, "Photo.PNG" passes after ToLower, while "doc.pdf" is rejected with an
            // alert and nothing is saved.
            string fileExt = System.IO.Path.GetExtension(fileName);
            if (!new[] { ".jpg", ".jpeg", ".png", ".gif" }.Contains(fileExt.ToLower()))
            {
                Response.Write("<Script language='JavaScript'>alert('請上傳圖片檔。');</Script>");
                return;
            }
            string fileBase = System.IO.Path.GetFileNameWithoutExtension(fileName);
            // Appends a counter until the name is free: if "a.png" exists it tries "a_1.png", then
            // "a_2.png". The directory and name are concatenated directly, so LINEPATH has to end
            // with a path separator.
            for (int i = 1; System.IO.File.Exists(fileUploadDir + fileName); i++)
                fileName = string.Format("{0}_{1}{2}", fileBase, i, fileExt);

            FileUpload1.SaveAs(fileUploadDir + fileName);

            // ASPxButton1_Click reads this name to build the image address.
            this.tbFILES.Text = fileName;

            Response.Write("<Script language='JavaScript'>alert('上傳成功。');</Script>");
        }
        else
        {
            Response.Write("<Script language='JavaScript'>alert('請先讀取檔案。');</Script>");
        }
    }

    protected void ASPxButton2_Click(object sender, EventArgs e)
    {
        // Clears the message, the result and the attached file name, so the next send is text
        // only.
        this.ASPxMemo1.Text = "";
        this.ASPxMemo2.Text = "";
        this.tbFILES.Text = "";
    }

    protected void ASPxButton1_Click(object sender, EventArgs e)
    {
        mainlib.mainfunc MF = new mainlib.mainfunc();
        mainlib.lineapi ln = new mainlib.lineapi();
        using (dblib.NEWPMSEntities PMSEntities = new dblib.NEWPMSEntities())
        {
            try
            {
                //share
                var IQsys_userdat = (from a in PMSEntities.SYS_userdat
                                     where a.USER_ID == Session["LoginUserId"].ToString() && a.CANCEL == "N"
                                     select a);
                // Starts with empty strings so the Length checks below work when no row is found.
                // If several rows match, the last one's values remain.
                var SYS_userdat = new dblib.SYS_userdat()
                {
                    MsgId = "",
                    USER_ID = MF.ISDBNULLT(Session["LoginUserId"]),
                    USER_PASSWD = "",
                    USER_NAME = "",
                    USER_DEPT = "",
                    USER_MEMO = "",
                    USER_PREM = Convert.ToInt16(CONST_L1),
                    CREATE_ID = "",
                    CREATE_DT = DateTime.Now,
                    NO_STORE = "",
                    CANCEL = "",
                    TEL1 = "",
                    TEL2 = "",
                    EMAIL = "",
                    IMG = "",
                    Client_ID = "",
                };
                foreach (var item in IQsys_userdat)
                {
                    SYS_userdat.MsgId = MF.ISDBNULLT(item.MsgId);
                    SYS_userdat.USER_ID = MF.ISDBNULLT(item.USER_ID);
                    SYS_userdat.USER_PASSWD = MF.ISDBNULLT(item.USER_PASSWD);
                    SYS_userdat.USER_NAME = MF.ISDBNULLT(item.USER_NAME);
                    SYS_userdat.USER_DEPT = MF.ISDBNULLT(item.USER_DEPT);
                    SYS_userdat.USER_MEMO = MF.ISDBNULLT(item.USER_MEMO);
                    SYS_userdat.USER_PREM = Convert.ToInt16(item.USER_PREM);
                    SYS_userdat.CREATE_ID = MF.ISDBNULLT(item.CREATE_ID);
                    SYS_userdat.CREATE_DT = Convert.ToDateTime(item.CREATE_DT);
                    SYS_userdat.NO_STORE = MF.ISDBNULLT(item.NO_STORE);
                    SYS_userdat.CANCEL = MF.ISDBNULLT(item.CANCEL);
                    SYS_userdat.TEL1 = MF.ISDBNULLT(item.TEL1);
                    SYS_userdat.TEL2 = MF.ISDBNULLT(item.TEL2);
                    SYS_userdat.EMAIL = MF.ISDBNULLT(item.EMAIL);
                    SYS_userdat.IMG = MF.ISDBNULLT(item.IMG);
                    SYS_userdat.Client_ID = MF.ISDBNULLT(item.Client_ID);
                }

                // An empty Client_ID list means the sender may use no client.
                if (SYS_userdat.Client_ID.Length == 0)
                {
                    showAlert(string.Format("通報【{0}】您尚未被授權使用。", this.cbClient_ID.SelectedItem.Text));
                    return;
                }
                else
                {
                    bool FlagClientID = false;
                    // Matching is exact and case-sensitive with no trimming. A list "A, B"
                    // therefore matches "A" but not "B", because the second entry is " B".
                    string[] str = SYS_userdat.Client_ID.Split(',');
                    foreach (string val in str)
                    {
                        if (val.Equals(this.cbClient_ID.SelectedItem.Value))
                        {
                            FlagClientID = true;
                        }
                    }
                    if (!FlagClientID)
                    {
                        showAlert(string.Format("通報【{0}】您尚未被授權使用。", this.cbClient_ID.SelectedItem.Text));
                        return;
                    }
                }


                // Looks up the sender's own registration for this client. An empty access_token
                // after the loop means no row or an empty token, so sending stops.
                var LineNotify = new dblib.LineNotify()
                {
                    access_token = "",
                    authorize_code = "",
                    Client_ID = this.cbClient_ID.SelectedItem.Value.ToString(),
                    CREATE_ID = MF.ISDBNULLT(Session["LoginUserId"]),
                    CREATE_DT = DateTime.Now,
                };
                int LineNotifyRecord = 0;
                var IQLineNotify = (from b in PMSEntities.LineNotify
                                    where b.Client_ID == LineNotify.Client_ID && b.CREATE_ID == LineNotify.CREATE_ID
                                    select b);
                foreach (var item in IQLineNotify)
                {
                    LineNotify.access_token = MF.ISDBNULLT(item.access_token);
                    LineNotify.authorize_code = MF.ISDBNULLT(item.authorize_code);
                    LineNotify.Client_ID = MF.ISDBNULLT(item.Client_ID);
                    LineNotify.CREATE_ID = MF.ISDBNULLT(item.CREATE_ID);
                    LineNotify.CREATE_DT = Convert.ToDateTime(item.CREATE_DT);
                    LineNotifyRecord++;
                }

                if (LineNotify.access_token.Length == 0)
                {
                    showAlert(string.Format("通報【{0}】您尚未註冊無法發送。", this.cbClient_ID.SelectedItem.Text));
                    return;
                }

                // The message check comes after the authorization and registration checks, so
                // those alerts take precedence.
                if (this.ASPxMemo1.Text.Length == 0)
                {
                    showAlert("請輸入訊息。");
                    return;
                }

                List<string> USER_IDs = new List<string>();
                // a1 is one reusable buffer overwritten by each row of the full user table,
                // cancelled users included.
                var a1 = new dblib.SYS_userdat()
                {
                    MsgId = "",
                    USER_ID = "",
                    USER_PASSWD = "",
                    USER_NAME = "",
                    USER_DEPT = "",
                    USER_MEMO = "",
                    USER_PREM = Convert.ToInt16(CONST_L1),
                    CREATE_ID = "",
                    CREATE_DT = DateTime.Now,
                    NO_STORE = "",
                    CANCEL = "",
                    TEL1 = "",
                    TEL2 = "",
                    EMAIL = "",
                    IMG = "",
                    Client_ID = "",
                };

                var IQa1 = (from a in PMSEntities.SYS_userdat
                            select a);
                foreach (var item in IQa1)
                {
                    a1.MsgId = MF.ISDBNULLT(item.MsgId);
                    a1.USER_ID = MF.ISDBNULLT(item.USER_ID);
                    a1.USER_PASSWD = MF.ISDBNULLT(item.USER_PASSWD);
                    a1.USER_NAME = MF.ISDBNULLT(item.USER_NAME);
                    a1.USER_DEPT = MF.ISDBNULLT(item.USER_DEPT);
                    a1.USER_MEMO = MF.ISDBNULLT(item.USER_MEMO);
                    a1.USER_PREM = Convert.ToInt16(item.USER_PREM);
                    a1.CREATE_ID = MF.ISDBNULLT(item.CREATE_ID);
                    a1.CREATE_DT = Convert.ToDateTime(item.CREATE_DT);
                    a1.NO_STORE = MF.ISDBNULLT(item.NO_STORE);
                    a1.CANCEL = MF.ISDBNULLT(item.CANCEL);
                    a1.TEL1 = MF.ISDBNULLT(item.TEL1);
                    a1.TEL2 = MF.ISDBNULLT(item.TEL2);
                    a1.EMAIL = MF.ISDBNULLT(item.EMAIL);
                    a1.IMG = MF.ISDBNULLT(item.IMG);
                    a1.Client_ID = MF.ISDBNULLT(item.Client_ID);

                    // A user is added once per matching list entry, so a list naming the client
                    // twice adds that user twice.
                    string[] str = a1.Client_ID.Split(',');
                    foreach (string val in str)
                    {
                        if (val.Equals(LineNotify.Client_ID))
                        {
                            USER_IDs.Add(a1.USER_ID);
                        }
                    }
                }

                if (USER_IDs.Count == 0)
                {
                    showAlert(string.Format("無通報註冊會員可發送(USERS={0})。", USER_IDs.Count));
                    return;
                }
                // Builds a comma-terminated string; for example, IDs u1 and u2 give "u1,u2,".
                string VERICODE = string.Empty;
                for (int i = 0; i < USER_IDs.Count; i++)
                {
                    VERICODE += string.Format("{0},", USER_IDs[i]);
                }

                // Each recipient's LineNotify rows for this client add one token apiece, so two
                // rows give two sends and no row gives none. The loop writes into the sender's
                // LineNotify object, but Client_ID is rewritten with the same value that filtered
                // the query.
                List<string> USER_Tokens = new List<string>();
                for (int i = 0; i < USER_IDs.Count; i++)
                {
                    var LineNotify2 = new dblib.LineNotify()
                    {
                        access_token = "",
                        authorize_code = "",
                        Client_ID = LineNotify.Client_ID,
                        CREATE_ID = USER_IDs[i],
                        CREATE_DT = DateTime.Now,
                    };
                    var IQLineNotify2 = (from b in PMSEntities.LineNotify
                                         where b.Client_ID == LineNotify2.Client_ID && b.CREATE_ID == LineNotify2.CREATE_ID
                                         select b);
                    foreach (var item in IQLineNotify2)
                    {
                        LineNotify.access_token = MF.ISDBNULLT(item.access_token);
                        LineNotify.authorize_code = MF.ISDBNULLT(item.authorize_code);
                        LineNotify.Client_ID = MF.ISDBNULLT(item.Client_ID);
                        LineNotify.CREATE_ID = MF.ISDBNULLT(item.CREATE_ID);
                        LineNotify.CREATE_DT = Convert.ToDateTime(item.CREATE_DT);
                        USER_Tokens.Add(LineNotify.access_token);
                    }
                }
                if (USER_Tokens.Count == 0)
                {
                    showAlert(string.Format("無通報註冊會員可發送(TOKENS={0})。", USER_Tokens.Count));
                    return;
                }
                VERICODE = string.Empty;
                for (int i = 0; i < USER_Tokens.Count; i++)
                {
                    VERICODE += string.Format("{0},", USER_Tokens[i]);
                }

                var LineErrors = new List<String>();

                int SuccessCount = 0;
                int FailedCount = 0;
                // Sends once per collected token, in list order, and continues after individual
                // failures.
                for (int i = 0; i < USER_Tokens.Count; i++)
                {
                    string access_token = USER_Tokens[i];
                    string LineError;
                    // Prefixes a newline and trims the memo text before each send.
                    string Message = Environment.NewLine + this.ASPxMemo1.Text.Trim();

                    if (this.tbFILES.Text.Length > 0)
                    {
                        string ImgURL = System.Web.Configuration.WebConfigurationManager.AppSettings["LINEURL"];

                        // The image address is LINEURL followed directly by the saved name; for
                        // example, a LINEURL ending in "/img/" and file "a_1.png" give
                        // ".../img/a_1.png".
                        LineError = ln.NotificationImage(access_token, Message, string.Format("{0}{1}", ImgURL, this.tbFILES.Text));
                    }
                    else
                    {
                        LineError = ln.Notification(access_token, Message);
                    }

                    // A non-empty returned string counts as a failure, and its text is kept for
                    // the summary.
                    if (LineError.Length > 0)
                    {
                        LineErrors.Add(LineError);
                        FailedCount = FailedCount + 1;
                    }
                    else
                        SuccessCount = SuccessCount + 1;
                }

                // The summary line gives both counts, for example "3 succeeded, 1 failed", and
                // each error follows on its own line.
                if (LineErrors.Count == 0)
                {
                    string Result = string.Format("發送完成，成功 {0} 筆，失敗 {1} 筆。", SuccessCount, FailedCount) + Environment.NewLine;
                    this.ASPxMemo2.Text = Result;
                }
                else
                {
                    string Result = string.Format("發送完成，成功 {0} 筆，失敗 {1} 筆。", SuccessCount, FailedCount) + Environment.NewLine;
                    for (int i = 0; i < LineErrors.Count; i++)
                    {
                        Result = Result + LineErrors[i] + Environment.NewLine;
                    }
                    this.ASPxMemo2.Text = Result;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the queries or sends is shown with its full ToString text,
                // and the using block still disposes the entity context.
                showAlert(string.Format("發送失敗({0})。", ex.ToString()));
            }
        }
    }
}
