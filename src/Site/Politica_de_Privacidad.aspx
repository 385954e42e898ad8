<%@ Page Title="Política de Privacidad" Language="C#" MasterPageFile="~/Site.Master" Inherits="Site.Politica_de_Privacidad" %>
<asp:Content ID="Contenido" ContentPlaceHolderID="MainContent" runat="server">
    <h1>Política de Privacidad</h1>
    <p>Huellas Conectadas guarda el nombre, el email y la imagen de la cuenta de Google con la que iniciás sesión,
        y los datos de las mascotas que publicás. Los datos de contacto de cada publicación se muestran a quien la visita.
        No compartimos tus datos con terceros.</p>
</asp:Content>
