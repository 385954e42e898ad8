<%@ Page Title="Términos y Condiciones" Language="C#" MasterPageFile="~/Site.Master" Inherits="Site.Terminos_y_Condiciones" %>
<asp:Content ID="Contenido" ContentPlaceHolderID="MainContent" runat="server">
    <h1>Términos y Condiciones</h1>
    <p>Al publicar te comprometés a que los datos sean reales y a que la mascota no se venda. Las publicaciones que no
        cumplan con estas condiciones pueden darse de baja y el usuario puede ser bloqueado.</p>
</asp:Content>
