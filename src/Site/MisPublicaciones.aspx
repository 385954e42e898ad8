<%@ Page Title="Mis publicaciones" Language="C#" MasterPageFile="~/Site.Master" Inherits="Site.MisPublicaciones" %>
<%@ Register TagPrefix="hc" Namespace="Site" Assembly="Site" %>
<asp:Content ID="Contenido" ContentPlaceHolderID="MainContent" runat="server">
    <div id="FormLogin" runat="server" class="form-login">
        <h2>Iniciá sesión para publicar</h2>
        <div id="g_id_onload" data-client_id="<%= System.Configuration.ConfigurationManager.AppSettings["GoogleClientId"] %>" data-callback="validarLoginGoogle"></div>
        <div class="g_id_signin" data-type="standard"></div>
        <asp:ImageButton ID="BtnLoginCancelar" runat="server" ImageUrl="data:image/gif;base64,R0lGODlhAQABAAAAACw=" AlternateText="Cancelar" OnClick="BtnLoginCancelar_Click" />
        <script src="https://accounts.google.com/gsi/client" async></script>
        <script>
            function validarLoginGoogle(respuesta) {
                fetch('api/auth/ValidaLoginGoogle', {
                    method: 'POST', headers: { 'Content-Type': 'application/json' },
                    body: JSON.stringify({ IdToken: respuesta.credential })
                }).then(function (r) { return r.json(); }).then(function (datos) {
                    if (datos.success) location.href = 'MisPublicaciones.aspx?GToken=' + encodeURIComponent(respuesta.credential);
                });
            }
        </script>
    </div>

    <div id="DivBanner" runat="server" style="display:none">
        <h2>¡Hola, <asp:Label ID="LblNombreUsuario" runat="server" />!</h2>
    </div>

    <section id="sectionMenuPrincipal" runat="server">
        <asp:Button ID="BtnAdopcion" runat="server" CssClass="btn-menu-principal" Text="Adopción" OnClick="BtnAdopcion_Click" />
        <asp:Button ID="BtnTransitos" runat="server" CssClass="btn-menu-principal" Text="Tránsitos" OnClick="BtnTransitos_Click" />
        <asp:Button ID="BtnPerdidas" runat="server" CssClass="btn-menu-principal" Text="Perdidas" OnClick="BtnPerdidas_Click" />
        <asp:Button ID="BtnAgregar" runat="server" Text="Nueva publicación" OnClick="BtnAgregar_Click" />
    </section>

    <section id="sectionCrud" runat="server" visible="false">
        <div id="sectionCampos" runat="server">
            <asp:HiddenField ID="hfIdMascota" runat="server" />
            <h2><asp:Label ID="LblTitleSection" runat="server" Visible="false" /></h2>
            <div>
                <asp:Label ID="LblTitleUbicacionProvincia" runat="server" Text="Provincia" /><asp:Label ID="LblAsteriscoTitleUbicacionProvincia" runat="server" Text="*" />
                <asp:DropDownList ID="DdlProvincias" runat="server" AppendDataBoundItems="true" AutoPostBack="true" OnSelectedIndexChanged="DdlProvincias_SelectedIndexChanged">
                    <asp:ListItem Text="Seleccionar..." Value="0" />
                </asp:DropDownList>
                <asp:Button ID="BtnMostrarDesplegableProvincias" runat="server" Text="Cambiar provincia" Visible="false" OnClick="BtnMostrarDesplegableProvincias_Click" />
                <asp:Label ID="LblTitleUbicacionMunicipio" runat="server" Text="Municipio" Visible="false" /><asp:Label ID="LblAsteriscoTitleUbicacionMunicipio" runat="server" Text="*" Visible="false" />
                <asp:DropDownList ID="DdlMunicipios" runat="server" AppendDataBoundItems="true" AutoPostBack="true" Visible="false" OnSelectedIndexChanged="DdlMunicipios_SelectedIndexChanged">
                    <asp:ListItem Text="Seleccionar..." Value="0" />
                </asp:DropDownList>
                <asp:Button ID="BtnMostrarDesplegableMunicipios" runat="server" Text="Cambiar municipio" Visible="false" OnClick="BtnMostrarDesplegableMunicipios_Click" />
                <asp:Label ID="LblTitleUbicacionLocalidad" runat="server" Text="Localidad" Visible="false" /><asp:Label ID="LblAsteriscoTitleUbicacionLocalidad" runat="server" Text="*" Visible="false" />
                <asp:DropDownList ID="DdlLocalidades" runat="server" AppendDataBoundItems="true" AutoPostBack="true" Visible="false" OnSelectedIndexChanged="DdlLocalidades_SelectedIndexChanged">
                    <asp:ListItem Text="Seleccionar..." Value="0" />
                </asp:DropDownList>
                <a id="linkUbicacion" runat="server" target="_blank"><asp:Label ID="LblUbicacionAutocompletar" runat="server" Text="Ubicación: -" /></a>
            </div>
            <div id="DivSeccionPublicar" runat="server">
                Sección*
                <asp:DropDownList ID="DdlSeccionPublicar" runat="server" AppendDataBoundItems="true" AutoPostBack="true" OnSelectedIndexChanged="DdlSeccionPublicar_SelectedIndexChanged" />
            </div>
            <div id="div_2_form" runat="server">
                <asp:TextBox ID="TxtNombre" runat="server" placeholder="Nombre*" />
                <asp:DropDownList ID="DdlEspecie" runat="server" AppendDataBoundItems="true" onchange="filtrarVacunasPorEspecie()">
                    <asp:ListItem Text="Especie" Value="0" />
                </asp:DropDownList>
                <asp:DropDownList ID="DdlSexo" runat="server" AppendDataBoundItems="true">
                    <asp:ListItem Text="Sexo" Value="0" />
                </asp:DropDownList>
                <asp:DropDownList ID="DdlEdad" runat="server" AppendDataBoundItems="true">
                    <asp:ListItem Text="Edad" Value="0" />
                </asp:DropDownList>
                <asp:TextBox ID="TxtRaza" runat="server" placeholder="Raza" />
                <asp:CheckBoxList ID="CheckboxComportamiento" runat="server" RepeatLayout="Flow" />
                <asp:TextBox ID="TxtLink" runat="server" placeholder="Link" />
                <asp:TextBox ID="TxtColor" runat="server" placeholder="Color" />
                <asp:DropDownList ID="DdlTamaño" runat="server" AppendDataBoundItems="true">
                    <asp:ListItem Text="Tamaño" Value="0" />
                </asp:DropDownList>
                <asp:TextBox ID="TxtPeso" runat="server" placeholder="Peso" />
                <asp:DropDownList ID="DdlCastracion" runat="server">
                    <asp:ListItem Text="Sí Castrada/o" Value="1" />
                    <asp:ListItem Text="No Castrada/o" Value="2" />
                    <asp:ListItem Text="Castración desconocida" Value="3" Selected="True" />
                </asp:DropDownList>
                <div id="LiVacunacion" runat="server">Vacunas <asp:CheckBoxList ID="CheckboxVacunacion" runat="server" RepeatLayout="Flow" /></div>
            </div>
            <div id="div_3_form" runat="server">
                <asp:TextBox ID="TxtDescripcion" runat="server" TextMode="MultiLine" placeholder="Descripción" />
            </div>
            <div id="div_4_form" runat="server">
                <asp:TextBox ID="TxtContacto1" runat="server" placeholder="Teléfono" />
                <asp:TextBox ID="TxtContacto2" runat="server" placeholder="Email" />
                <asp:TextBox ID="TxtContacto3" runat="server" placeholder="Instagram" />
                <asp:TextBox ID="TxtContacto4" runat="server" placeholder="Facebook" />
            </div>
            <div id="div_5_form" runat="server">
                <div id="uploadForm" runat="server">
                    <label id="LabelImageUpload" runat="server">Seleccionar Imágenes...</label>
                    <hc:SubidaArchivos ID="imageUpload" runat="server" accept=".jpg,.jpeg,.png,.webp" />
                </div>
                <div id="previewContainer" runat="server">
                    <ul id="sortable" runat="server"></ul>
                </div>
            </div>
            <div id="DivFechaPublicacion" runat="server">Publicada: <asp:Label ID="LblFechaPublicacion" runat="server" /></div>
            <div id="DivEstadoPublicacion" runat="server">
                <asp:DropDownList ID="DdlEstadoPublicacion" runat="server">
                    <asp:ListItem Text="Activa" Value="1" />
                    <asp:ListItem Text="Pausada" Value="2" />
                    <asp:ListItem Text="Finalizada" Value="3" />
                </asp:DropDownList>
            </div>
        </div>

        <div id="sectionPublicaciones" runat="server">
            <asp:TextBox ID="TxtBuscar" runat="server" placeholder="Buscar" />
            <asp:Button ID="BtnBuscar" runat="server" Text="Buscar" OnClick="BtnBuscar_Click" />
            <asp:Label ID="LblTotalMascotas" runat="server" />
            <asp:Label ID="LblResultadosBusqueda" runat="server" />
            <asp:Repeater ID="RepeaterMascotas" runat="server">
                <ItemTemplate>
                    <div class="publicacion">
                        <img src="<%# ((Dominio.Mascota)Container.DataItem).Imagenes.Count > 0 ? ((Dominio.Mascota)Container.DataItem).Imagenes[0].Link : "" %>" alt="<%# Eval("Nombre") %>" width="120" />
                        <strong class="nombre-mascota"><%# Eval("Nombre") %></strong>
                        <span><%# Eval("Especie.Descripcion") %> · <%# Eval("Sexo.Descripcion") %> · <%# Eval("Estado_Publicacion") %></span>
                        <asp:Button ID="btnModificar" runat="server" Text="Editar" CommandArgument='<%# Eval("ID") %>' OnCommand="btnModificar_Command" />
                        <a class="eliminar" href='MisPublicaciones.aspx?IdMascota=<%# Eval("ID") %>&Accion=Eliminar&Token=<%# TokenEliminar %>'>Eliminar</a>
                    </div>
                </ItemTemplate>
            </asp:Repeater>
        </div>

        <asp:HiddenField ID="hfAccion" runat="server" />
        <asp:Button ID="BtnConfirmar" runat="server" Text="Confirmar" Visible="false" OnClick="BtnConfirmar_Click" />
        <asp:Button ID="BtnCancelar" runat="server" Text="Cancelar" Visible="false" OnClick="BtnCancelar_Click" />
    </section>

    <asp:HiddenField ID="hfAllImages" runat="server" />
    <asp:HiddenField ID="hfImagesOrder" runat="server" />
    <asp:HiddenField ID="hfSuccess" runat="server" />
    <asp:HiddenField ID="hfSuccess2" runat="server" />
    <asp:HiddenField ID="hfSuccess3" runat="server" />
    <asp:HiddenField ID="hfWarning" runat="server" />
    <asp:HiddenField ID="hfError" runat="server" />

    <script>
        // Muestra solo las vacunas de la especie elegida (su valor termina en "|<especie>").
        function filtrarVacunasPorEspecie() {
            var especie = document.getElementById('<%= DdlEspecie.ClientID %>');
            var texto = especie.options[especie.selectedIndex].text;
            document.querySelectorAll('#<%= CheckboxVacunacion.ClientID %> input[type=checkbox]').forEach(function (cb) {
                var visible = cb.value.endsWith('|' + texto);
                if (!visible) cb.checked = false;
                cb.style.display = cb.nextElementSibling.style.display = visible ? '' : 'none';
            });
        }

        // Mantiene hfAllImages ([{name, isNew, order}]) y hfImagesOrder ("name:order,...") al día con las
        // imágenes elegidas y las ya guardadas: agregar, quitar y reordenar arrastrando.
        (function () {
            var input = document.getElementById('<%= imageUpload.ClientID %>');
            var lista = document.getElementById('<%= sortable.ClientID %>');
            if (!input || !lista) return;
            var nuevos = [];
            var arrastrado = null;
            function actualizar() {
                var todas = [], orden = [];
                var transfer = new DataTransfer();
                nuevos.forEach(function (f) { transfer.items.add(f); });
                input.files = transfer.files;
                lista.querySelectorAll('li').forEach(function (li, i) {
                    var existente = li.dataset.existing === 'true';
                    var nombre = existente ? li.dataset.filename : li.id;
                    todas.push({ name: nombre, isNew: !existente, order: i + 1 });
                    orden.push(li.id + ':' + (i + 1));
                    li.querySelector('.image-order-label').textContent = i + 1;
                    li.draggable = true;
                });
                document.getElementById('<%= hfAllImages.ClientID %>').value = JSON.stringify(todas);
                document.getElementById('<%= hfImagesOrder.ClientID %>').value = orden.join(',');
                document.getElementById('<%= LabelImageUpload.ClientID %>').textContent = todas.length + ' imágen/es cargada/s';
            }
            input.addEventListener('change', function () {
                Array.prototype.forEach.call(input.files, function (f) {
                    if (nuevos.some(function (n) { return n.name === f.name; })) return;
                    nuevos.push(f);
                    var li = document.createElement('li');
                    li.id = f.name;
                    li.className = 'sortable-item';
                    li.innerHTML = "<span class='image-order-label'></span><img class='preview-image' width='80' /><button type='button' class='remove-btn'>✖</button>";
                    li.querySelector('img').src = URL.createObjectURL(f);
                    lista.appendChild(li);
                });
                actualizar();
            });
            lista.addEventListener('click', function (e) {
                if (!e.target.classList.contains('remove-btn')) return;
                var li = e.target.closest('li');
                nuevos = nuevos.filter(function (f) { return f.name !== li.id; });
                li.remove();
                actualizar();
            });
            lista.addEventListener('dragstart', function (e) { arrastrado = e.target.closest('li'); });
            lista.addEventListener('dragover', function (e) { e.preventDefault(); });
            lista.addEventListener('drop', function (e) {
                e.preventDefault();
                var destino = e.target.closest('li');
                if (arrastrado && destino && destino !== arrastrado) lista.insertBefore(arrastrado, destino);
                actualizar();
            });
            if (lista.querySelector('li')) actualizar();
        })();
    </script>
</asp:Content>
