/*
 * Maps the TipoVivienda table: a house type's key and its display name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("TipoVivienda")]
    public class TipoVivienda
    {
        [Key]
        public Int32 IdTipoVivienda { get; set; }
        public String Nombre { get; set; }
    }
}
