<%@ Page Title="Inicio" Language="C#" MasterPageFile="~/Site.Master" %>
<asp:Content ID="Contenido" ContentPlaceHolderID="MainContent" runat="server">
    <h1>Conectemos huellas, salvemos vidas</h1>
    <p>Publicá y encontrá mascotas en adopción, en búsqueda de tránsito o perdidas, y conocé las entidades que reciben donaciones.</p>
</asp:Content>
