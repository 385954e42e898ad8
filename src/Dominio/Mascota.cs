/*
 * A pet listing with everything MascotaDB reads from Pets_List and writes back to Pets and its
 * link tables. Every nested object and list starts non-null, so Armar and SetearCampos can read or
 * set nested IDs directly; an Edad or Tamaño ID of 0 is saved as NULL. Estado marks logical
 * deletion, while Estado_Publicacion holds the state text that section listings filter on.
 */
using System;
using System.Collections.Generic;

namespace Dominio
{
    /// <summary>Publicación de una mascota en una sección.</summary>
    public class Mascota
    {
        public long ID { get; set; }
        public string Nombre { get; set; } = "";
        public string Descripcion { get; set; } = "";
        public string Raza { get; set; } = "";
        public string Color { get; set; } = "";
        public string Peso { get; set; } = "";
        public string Castracion { get; set; } = "";
        public string Link { get; set; } = "";
        public string Estado_Publicacion { get; set; } = "";
        public bool Estado { get; set; } = true;
        /// <summary>
        /// Only read from Pets_List; MascotaDB's INSERT and UPDATE never send it.
        /// </summary>
        public DateTime Fecha_Alta { get; set; }
        public Edad_Mascota Edad { get; set; } = new Edad_Mascota();
        public Tamaño_Mascota Tamaño { get; set; } = new Tamaño_Mascota();
        public Sexo_Mascota Sexo { get; set; } = new Sexo_Mascota();
        public Especie_Mascota Especie { get; set; } = new Especie_Mascota();
        public Seccion_Mascota Seccion { get; set; } = new Seccion_Mascota();
        public Localidad Localidad { get; set; } = new Localidad();
        public Contacto Contacto { get; set; } = new Contacto();
        public Usuario Usuario { get; set; } = new Usuario();
        public List<Imagen> Imagenes { get; set; } = new List<Imagen>();
        public List<Comportamiento_Mascota> Comportamientos { get; set; } = new List<Comportamiento_Mascota>();
        public List<Vacuna_Mascota> Vacunas { get; set; } = new List<Vacuna_Mascota>();
    }
}
