<%@ Page Title="Comunidad" Language="C#" MasterPageFile="~/Site.Master" Inherits="Site.Comunidad" %>
<asp:Content ID="Contenido" ContentPlaceHolderID="MainContent" runat="server">
    <h1>Comunidad</h1>
    <p>Entidades que reciben donaciones para ayudar a las mascotas.</p>
    <div class="buscador">
        <asp:TextBox ID="TxtBuscar" runat="server" placeholder="Buscar por nombre, descripción o ubicación" />
        <asp:Button ID="BtnBuscar" runat="server" Text="Buscar" OnClick="BtnBuscar_Click" />
        <asp:Button ID="BtnMostrarTodas" runat="server" Text="Mostrar todas" OnClick="BtnMostrarTodas_Click" />
    </div>
    <p><asp:Label ID="LblTotalEntidades" runat="server" /> <asp:Label ID="LblResultadosBusqueda" runat="server" /></p>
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
    </div>
    <div id="entidades" class="entidades">
        <asp:Repeater ID="RepeaterEntidades" runat="server">
            <ItemTemplate>
                <div class="entidad">
                    <img src="<%# Eval("Imagen.Link") %>" alt="<%# Eval("Nombre") %>" width="160" />
                    <h3 class="nombre-entidad"><%# Eval("Nombre") %></h3>
                    <p><%# Eval("Descripcion") %></p>
                    <p><%# Eval("Localidad.Descripcion") %>, <%# Eval("Localidad.Municipio.Descripcion") %>, <%# Eval("Localidad.Municipio.Provincia.Descripcion") %></p>
                    <a href="<%# Eval("Link") %>" target="_blank"><%# Eval("Link") %></a>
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

        // Calcula cuántas entidades mostrar por página para completar filas (unas 15) según cuántas
        // muestra la página en su primera fila, y lo pasa en los enlaces de páginas como ?PageSize=.
        function calcPageSize() {
            var entidades = document.querySelectorAll('#entidades .entidad');
            var porFila = Math.max(1, [].filter.call(entidades, function (e) { return e.offsetTop === entidades[0].offsetTop; }).length);
            var cantidad = porFila * Math.ceil(15 / porFila);
            document.querySelectorAll('.paginacion a').forEach(function (a) {
                a.href = a.href.replace(/&PageSize=\d+/, '') + '&PageSize=' + cantidad;
            });
        }
    </script>
</asp:Content>
