/*
 * Entity Framework context exposing one DbSet per mapped table to the controllers, using the MySQL
 * provider configuration named in the attribute.
 */
using System.Data.Entity;

namespace IntercambiaCasa.Models
{
    /// <summary>
    /// The schema comes from App_Data/IntercambiaCasa.sql, so Entity Framework creates nothing.
    /// </summary>
    [DbConfigurationType(typeof(MySql.Data.Entity.MySqlEFConfiguration))]
    public class DataBase : DbContext
    {
        static DataBase()
        {
            // The static constructor runs once, before the first instance, so the null initializer
            // covers every context; no schema check runs, and a missing table surfaces only as a
            // failing query.
            Database.SetInitializer<DataBase>(null);
        }
        public DbSet<Usuario> Usuario { get; set; }
        public DbSet<Rol> Rol { get; set; }
        public DbSet<Alerta> Alerta { get; set; }
        public DbSet<Vivienda> Vivienda { get; set; }
        public DbSet<Continente> Continente { get; set; }
        public DbSet<Pais> Pais { get; set; }
        public DbSet<Ciudad> Ciudad { get; set; }
        public DbSet<TipoVivienda> TipoVivienda { get; set; }
        public DbSet<Instalacion> Instalacion { get; set; }
        public DbSet<InstalacionEnVivienda> InstalacionEnVivienda { get; set; }
        public DbSet<Imagen> Imagen { get; set; }
        public DbSet<ImagenEnVivienda> ImagenEnVivienda { get; set; }
    }
}
