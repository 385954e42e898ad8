<%@ Page Title="Entidades" Language="C#" MasterPageFile="~/Site.Master" Inherits="Site.CrudComunidades" %>
<asp:Content ID="Contenido" ContentPlaceHolderID="MainContent" runat="server">
    <h1>Entidades de donación</h1>
    <div>
        Entidad existente
        <asp:DropDownList ID="DdlEntidadesExistentes" runat="server" AppendDataBoundItems="true" AutoPostBack="true" OnSelectedIndexChanged="DdlEntidadesExistentes_SelectedIndexChanged">
            <asp:ListItem Text="-" Value="0" />
        </asp:DropDownList>
    </div>
    <div>
        <asp:TextBox ID="TxtNombre" runat="server" placeholder="Nombre*" />
        Provincia* <asp:DropDownList ID="DdlProvincias" runat="server" AppendDataBoundItems="true" AutoPostBack="true" OnSelectedIndexChanged="DdlProvincia_SelectedIndexChanged">
            <asp:ListItem Text="-" Value="0" />
        </asp:DropDownList>
        Municipio* <asp:DropDownList ID="DdlMunicipios" runat="server" AppendDataBoundItems="true" AutoPostBack="true" OnSelectedIndexChanged="DdlMunicipio_SelectedIndexChanged">
            <asp:ListItem Text="-" Value="0" />
        </asp:DropDownList>
        Localidad* <asp:DropDownList ID="DdlLocalidades" runat="server" AppendDataBoundItems="true">
            <asp:ListItem Text="-" Value="0" />
        </asp:DropDownList>
    </div>
    <div>
        <asp:TextBox ID="TxtDescripcion" runat="server" TextMode="MultiLine" placeholder="Descripción" />
        <asp:TextBox ID="TxtLink" runat="server" placeholder="Link" />
    </div>
    <div>
        <asp:TextBox ID="TxtContacto1" runat="server" placeholder="Teléfono" />
        <asp:TextBox ID="TxtContacto2" runat="server" placeholder="Email" />
        <asp:TextBox ID="TxtContacto3" runat="server" placeholder="Instagram" />
        <asp:TextBox ID="TxtContacto4" runat="server" placeholder="Facebook" />
    </div>
    <div>
        <label id="LabelImageUpload" runat="server" data-file-names="Seleccionar imágen...">Imagen*</label>
        <asp:FileUpload ID="FileUploadImagen" runat="server" accept=".jpg,.jpeg,.png,.webp" />
        <img id="imgPreview" runat="server" src="#" alt="Imagen de la entidad" width="160" style="display:none" />
    </div>
    <div id="DivEstadoEntidad" runat="server">
        Estado
        <asp:DropDownList ID="DdlEstado" runat="server">
            <asp:ListItem Text="Activa" Value="1" />
            <asp:ListItem Text="Inactiva" Value="0" />
        </asp:DropDownList>
    </div>
    <asp:Button ID="BtnAgregar" runat="server" Text="Agregar" OnClick="BtnAgregar_Click" />
    <asp:Button ID="BtnModificar" runat="server" Text="Modificar" Enabled="false" OnClick="BtnModificar_Click" />
    <asp:Button ID="BtnCancelar" runat="server" Text="Cancelar" Enabled="false" OnClick="BtnCancelar_Click" />
    <asp:HiddenField ID="hfSuccess" runat="server" />
    <asp:HiddenField ID="hfWarning" runat="server" />
    <asp:HiddenField ID="hfError" runat="server" />
    <script>
        // Vista previa de la imagen elegida.
        document.getElementById('<%= FileUploadImagen.ClientID %>').addEventListener('change', function () {
            if (!this.files.length) return;
            var vista = document.getElementById('<%= imgPreview.ClientID %>');
            vista.src = URL.createObjectURL(this.files[0]);
            vista.style.display = 'flex';
            document.getElementById('<%= LabelImageUpload.ClientID %>').setAttribute('data-file-names', this.files[0].name);
        });
    </script>
</asp:Content>
