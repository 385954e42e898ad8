<%@ Page Title="Reportes" Language="C#" MasterPageFile="~/Site.Master" Inherits="Site.Reportes" %>
<asp:Content ID="Contenido" ContentPlaceHolderID="MainContent" runat="server">
    <h1>Reportes</h1>
    <p>Cada botón descarga una tabla como planilla de Excel.</p>
    <div class="reportes">
        <asp:Button ID="BtnPets_List" runat="server" Text="Mascotas" OnClick="BtnPets_List_Click" />
        <asp:Button ID="BtnPets_Images" runat="server" Text="Imágenes de mascotas" OnClick="BtnPets_Images_Click" />
        <asp:Button ID="BtnUsers" runat="server" Text="Usuarios" OnClick="BtnUsers_Click" />
        <asp:Button ID="BtnPet_Sections" runat="server" Text="Secciones" OnClick="BtnPet_Sections_Click" />
        <asp:Button ID="BtnPet_Sexes" runat="server" Text="Sexos" OnClick="BtnPet_Sexes_Click" />
        <asp:Button ID="BtnPet_Sizes" runat="server" Text="Tamaños" OnClick="BtnPet_Sizes_Click" />
        <asp:Button ID="BtnPet_Types" runat="server" Text="Especies" OnClick="BtnPet_Types_Click" />
        <asp:Button ID="BtnPet_Ages" runat="server" Text="Edades" OnClick="BtnPet_Ages_Click" />
        <asp:Button ID="BtnPet_Behaviors" runat="server" Text="Comportamientos" OnClick="BtnPet_Behaviors_Click" />
        <asp:Button ID="BtnPets_Behaviors" runat="server" Text="Comportamientos de mascotas" OnClick="BtnPets_Behaviors_Click" />
        <asp:Button ID="BtnPet_Vaccines" runat="server" Text="Vacunas" OnClick="BtnPet_Vaccines_Click" />
        <asp:Button ID="BtnPets_Vaccines" runat="server" Text="Vacunas de mascotas" OnClick="BtnPets_Vaccines_Click" />
        <asp:Button ID="BtnLocalities_List" runat="server" Text="Ubicaciones" OnClick="BtnLocalities_List_Click" />
        <asp:Button ID="BtnEntities" runat="server" Text="Entidades" OnClick="BtnEntities_Click" />
    </div>
</asp:Content>
