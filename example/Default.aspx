<%@ Page Language="C#" Inherits="Example.DefaultPage" %>
<html>
<body>
    <form id="form1" runat="server">
        Phone: <asp:TextBox id="txtPhone" runat="server" />
        <asp:Button id="btnSave" runat="server" Text="Save" />
        <asp:HyperLink id="lnkHelp" runat="server" NavigateUrl="Default.aspx" Text="Help" />
        <asp:LinkButton id="lbtnDelete" runat="server" Text="Delete" />
    </form>
</body>
</html>
