/*
 * Maps the table pairing images with houses; the composite key IdImagen then IdVivienda makes each
 * pair unique, and IdImagen also links to Imagen.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("ImagenEnVivienda")]
    public class ImagenEnVivienda
    {
        [Key, Column(Order = 0), ForeignKey("Imagen")]
        public Int32 IdImagen { get; set; }
        public virtual Imagen Imagen { get; set; }
        [Key, Column(Order = 1)]
        public Int32 IdVivienda { get; set; }
    }
}
