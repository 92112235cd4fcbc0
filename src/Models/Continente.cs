/*
 * Maps the Continente table: a continent's key and display name, with no relations of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("Continente")]
    public class Continente
    {
        [Key]
        public Int32 IdContinente { get; set; }
        public String Nombre { get; set; }
    }
}
