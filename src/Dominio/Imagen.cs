namespace Dominio
{
    /// <summary>Imagen de una mascota o entidad; ID_Padre es el ID de su dueño.</summary>
    public class Imagen
    {
        public long ID { get; set; }
        public long ID_Padre { get; set; }
        public string Link { get; set; } = "";
        public int Order { get; set; }
        public bool Estado { get; set; } = true;
        public string Alternate_Text { get; set; } = "";
    }
}
