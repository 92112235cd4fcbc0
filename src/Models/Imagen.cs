/*
 * Maps the Imagen table: an image's key and its Ruta path, linked to houses through
 * ImagenEnVivienda.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("Imagen")]
    public class Imagen
    {
        [Key]
        public Int32 IdImagen { get; set; }
        public String Ruta { get; set; }
    }
}
