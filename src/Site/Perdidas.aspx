<%@ Page Title="Perdidas" Language="C#" MasterPageFile="~/Site.Master" Inherits="Site.Perdidas" %>
<asp:Content ID="Contenido" ContentPlaceHolderID="MainContent" runat="server">
    <h1>Perdidas</h1>
    <p>Mascotas perdidas.</p>
    <div class="buscador">
        <asp:TextBox ID="TxtBuscar" runat="server" placeholder="Buscar por nombre, raza, especie, sexo o ubicación" />
        <asp:Button ID="BtnBuscar" runat="server" Text="Buscar" OnClick="BtnBuscar_Click" />
        <asp:Button ID="BtnMostrarTodas" runat="server" Text="Mostrar todas" OnClick="BtnMostrarTodas_Click" />
    </div>
    <p><asp:Label ID="LblTotalMascotas" runat="server" /> <asp:Label ID="LblResultadosBusqueda" runat="server" /></p>
    <div class="filtros">
        <div id="divFiltroProvincia" runat="server">
            Provincia <asp:DropDownList ID="DdlFiltroProvincia" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DdlFiltroProvincia_SelectedIndexChanged" />
        </div>
        <div id="divFiltroLocalidad" runat="server" style="display:none">
            Localidad <asp:DropDownList ID="DdlFiltroLocalidad" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DdlFiltroLocalidad_SelectedIndexChanged" />
            <asp:Button ID="BtnMostrarDesplegableProvincias" runat="server" Text="Volver a provincias" OnClick="BtnMostrarDesplegableProvincias_Click" />
        </div>
        <div id="divFiltroUbicacionSeleccionada" runat="server" style="display:none">
            Ubicación: <asp:Label ID="LblUbicacionSeleccionada" runat="server" />
        </div>
        Especie <asp:DropDownList ID="DdlEspecies" runat="server" AppendDataBoundItems="true"><asp:ListItem Text="-" Value="0" /></asp:DropDownList>
        Sexo <asp:DropDownList ID="DdlSexos" runat="server" AppendDataBoundItems="true"><asp:ListItem Text="-" Value="0" /></asp:DropDownList>
        Edad <asp:DropDownList ID="DdlEdades" runat="server" AppendDataBoundItems="true"><asp:ListItem Text="-" Value="0" /></asp:DropDownList>
        Tamaño <asp:DropDownList ID="DdlTamaños" runat="server" AppendDataBoundItems="true"><asp:ListItem Text="-" Value="0" /></asp:DropDownList>
        <asp:Button ID="BtnFiltrar" runat="server" Text="Filtrar" OnClick="BtnFiltrar_Click" />
        <asp:Button ID="BtnLimpiarFiltros" runat="server" Text="Limpiar filtros" OnClick="BtnLimpiarFiltros_Click" />
    </div>
    <div class="publicaciones">
        <asp:Repeater ID="RepeaterMascotas" runat="server">
            <ItemTemplate>
                <div class="publicacion">
                    <img src="<%# ((Dominio.Mascota)Container.DataItem).Imagenes.Count > 0 ? ((Dominio.Mascota)Container.DataItem).Imagenes[0].Link : "" %>" alt="<%# Eval("Nombre") %>" width="160" />
                    <h3 class="nombre-mascota"><%# Eval("Nombre") %></h3>
                    <p><%# Eval("Especie.Descripcion") %> · <%# Eval("Sexo.Descripcion") %> · <%# Eval("Edad.Descripcion") %> · <%# Eval("Tamaño.Descripcion") %></p>
                    <p><%# Eval("Localidad.Descripcion") %>, <%# Eval("Localidad.Municipio.Provincia.Descripcion") %></p>
                    <p>Contacto: <%# Eval("Contacto.Contacto_1") %> <%# Eval("Contacto.Contacto_2") %> <%# Eval("Contacto.Contacto_3") %> <%# Eval("Contacto.Contacto_4") %></p>
                </div>
            </ItemTemplate>
        </asp:Repeater>
    </div>
    <ul class="paginacion"><%= GetPaginacion() %></ul>
    <asp:HiddenField ID="hfSuccess" runat="server" />
    <asp:HiddenField ID="hfWarning" runat="server" />
    <asp:HiddenField ID="hfError" runat="server" />
    <script>
        // Deja el cursor al final del texto del buscador.
        function setCursorPosition() {
            var buscador = document.getElementById('<%= TxtBuscar.ClientID %>');
            buscador.focus();
            buscador.setSelectionRange(buscador.value.length, buscador.value.length);
        }
    </script>
</asp:Content>
