/*
 * Maps the Usuario table: an account with email, password, name, surname and a role. Its
 * validation attributes supply the Spanish messages shown when a form fails.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("Usuario")]
    public class Usuario
    {
        [Key]
        public Int32 IdUsuario { get; set; }
        [Required(ErrorMessage = "El correo electrónico es obligatorio.")]
        [EmailAddress(ErrorMessage = "El correo electrónico no es válido.")]
        public String Email { get; set; }
        /// <summary>
        /// DataType.Password only marks the field for password rendering; it adds no validation of
        /// its own.
        /// </summary>
        [Required(ErrorMessage = "La contraseña es obligatoria.")]
        [DataType(DataType.Password)]
        public String Password { get; set; }
        [Required(ErrorMessage = "El nombre es obligatorio.")]
        public String Nombre { get; set; }
        public String Apellidos { get; set; }
        [ForeignKey("Rol")]
        public Int32 IdRol { get; set; }
        public virtual Rol Rol { get; set; }
    }
}
