<%@ Page Language="C#" Src="HQ_LineNotify.aspx.cs" Inherits="HQ_LineNotify" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>LINE 通報</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:NEWPMSEntities %>" ProviderName="Npgsql"
            SelectCommand='SELECT "Client_ID", "Client_Name" FROM "LINE_clientdoc" ORDER BY "Client_ID"' />
        <p>通報對象 <dx:ASPxComboBox ID="cbClient_ID" runat="server" DataSourceID="SqlDataSource1" TextField="Client_Name" ValueField="Client_ID" /></p>
        <p>訊息<br /><dx:ASPxMemo ID="ASPxMemo1" runat="server" Rows="6" Columns="60" /></p>
        <p>圖片 <asp:FileUpload ID="FileUpload1" runat="server" />
            <dx:ASPxButton ID="btnFileUpload" runat="server" Text="上傳" OnClick="btnFileUpload_Click" />
            <dx:ASPxTextBox ID="tbFILES" runat="server" /></p>
        <p><dx:ASPxButton ID="ASPxButton1" runat="server" Text="發送" OnClick="ASPxButton1_Click" />
            <dx:ASPxButton ID="ASPxButton2" runat="server" Text="清除" OnClick="ASPxButton2_Click" /></p>
        <p>結果<br /><dx:ASPxMemo ID="ASPxMemo2" runat="server" Rows="6" Columns="60" /></p>
    </form>
</body>
</html>
