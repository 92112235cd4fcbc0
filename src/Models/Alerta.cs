/*
 * Maps a row of the Alerta table: a user's saved house search with a type, a continent, an
 * optional country and city, a rental flag and bedroom and tenant counts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("Alerta")]
    public class Alerta
    {
        [Key]
        public Int32 IdAlerta { get; set; }
        /// <summary>
        /// Each ForeignKey names the virtual navigation property beside it, pairing the id column
        /// with the entity Entity Framework loads for it.
        /// </summary>
        [ForeignKey("Usuario")]
        public Int32 IdUsuario { get; set; }
        public virtual Usuario Usuario { get; set; }
        [Required(ErrorMessage = "El nombre de la alerta es obligatorio.")]
        public String Nombre { get; set; }
        [ForeignKey("TipoVivienda")]
        public Int32 IdTipoVivienda { get; set; }
        public virtual TipoVivienda TipoVivienda { get; set; }
        [ForeignKey("Continente")]
        public Int32 IdContinente { get; set; }
        public virtual Continente Continente { get; set; }
        [ForeignKey("Pais")]
        public Int32? IdPais { get; set; }
        public virtual Pais Pais { get; set; }
        [ForeignKey("Ciudad")]
        public Int32? IdCiudad { get; set; }
        public virtual Ciudad Ciudad { get; set; }
        [Display(Name = "Permite Alquiler")]
        public Boolean PermiteAlquiler { get; set; }
        [Display(Name = "Nº de dormitorios")]
        public Int32 NumeroDormitorios { get; set; }
        [Display(Name = "Nº máximo de inquilinos")]
        public Int32 NumeroMaximoInquilinos { get; set; }
    }
}
