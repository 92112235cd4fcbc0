/*
 * Maps the Ciudad table: a city's key and name, with IdPais as a plain column linking it to its
 * country.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("Ciudad")]
    public class Ciudad
    {
        [Key]
        public Int32 IdCiudad { get; set; }
        public String Nombre { get; set; }
        public Int32 IdPais { get; set; }
    }
}
