/*
 * End-to-end checks of user accounts: registration with its welcome mail and validation messages,
 * login and logout, login error messages, and the admin-only user list, edit and delete. Access
 * rules are checked by reading the admin's view of the list after other clients try to change it.
 */
using System.Net;
using Xunit;

public class UsuarioTests
{
    [Fact]
    public async Task Registro_CreaUsuarioYEnviaBienvenida()
    {
        var email = Sitio.NuevoEmail();
        // The '&' in the name must reach the mail HTML-escaped, and the password must not appear
        // in it at all.
        var pagina = await Sitio.Cliente().Post("/Usuario/Registration", "Email=" + email, "Password=Secreta1", "Nombre=Ana & Eva", "Apellidos=Gil").Texto();
        Assert.Contains("recibirás un correo electrónico de bienvenida", pagina);
        var correo = Assert.Single(Sitio.Correos(email, "Bienvenido"));
        Assert.Contains("Ana &amp; Eva Gil", correo);
        Assert.DoesNotContain("Secreta1", correo);

        // Registering the same email again reports a duplicate, and an empty form returns the
        // Required messages declared on Usuario.
        Assert.Contains("ya existe en el sistema", await Sitio.Cliente().Post("/Usuario/Registration", "Email=" + email, "Password=x", "Nombre=Otra").Texto());
        var vacio = await Sitio.Cliente().Post("/Usuario/Registration", "Email=", "Password=", "Nombre=").Texto();
        Assert.Contains("El correo electrónico es obligatorio.", vacio);
        Assert.Contains("La contraseña es obligatoria.", vacio);
    }

    [Fact]
    public async Task Identificacion_EntraYSale()
    {
        var (cliente, email) = await Sitio.NuevoUsuario();
        Assert.Contains("Mis viviendas", await cliente.Pagina("/"));
        // LogOut redirects to '/', after which the same cookie jar no longer sees the logged-in
        // menu.
        Assert.Equal("/", (await cliente.GetAsync("/Usuario/LogOut")).Headers.Location?.OriginalString);
        Assert.DoesNotContain("Mis viviendas", await cliente.Pagina("/"));
    }

    [Theory]
    [InlineData("", "clave", "Por favor, informe el correo electrónico")]
    [InlineData("admin@intercambiacasa.example", "", "Por favor, informe la contraseña")]
    [InlineData("admin@intercambiacasa.example", "mala", "El password informado no es el correcto")]
    [InlineData("nadie@prueba.example", "clave", "El correo electrónico informado no existe")]
    public async Task Identificacion_MensajesDeError(string email, string password, string mensaje)
    {
        // The task is awaited twice, once for the status and once inside Texto; awaiting a
        // completed task returns the same response, so only one request is sent.
        var r = Sitio.Cliente().Post("/Usuario/logIn", "Email=" + email, "Password=" + password);
        // Failed logins re-render the form with 200 instead of redirecting.
        Assert.Equal(HttpStatusCode.OK, (await r).StatusCode);
        Assert.Contains(mensaje, await r.Texto());
    }

    [Fact]
    public async Task Administrador_ListaEditaYBorraUsuarios()
    {
        var (_, email) = await Sitio.NuevoUsuario();
        var admin = await Sitio.Administrador();
        // A new registration shows the role Usuario in the last column.
        Assert.Contains(email + "</td><td>Nuevo</td><td>Usuario</td><td>Usuario</td>", await admin.Pagina("/Usuario/Index"));
        var id = await admin.IdUsuario(email);
        // The edit form must not echo the stored password back into the page.
        Assert.DoesNotContain("value=\"clave\"", await admin.Pagina("/Usuario/Edit/" + id));

        // Setting Rol.Nombre to Administrador changes the role, and the emptied Apellidos shows as
        // an empty cell.
        await admin.Post("/Usuario/Edit/" + id, "IdUsuario=" + id, "Email=" + email, "Password=clave", "Nombre=Cambiado", "Apellidos=", "Rol.Nombre=Administrador");
        Assert.Contains(email + "</td><td>Cambiado</td><td></td><td>Administrador</td>", await admin.Pagina("/Usuario/Index"));

        Assert.Equal(HttpStatusCode.Found, (await admin.Post("/Usuario/Delete/" + id)).StatusCode);
        Assert.DoesNotContain(email, await admin.Pagina("/Usuario/Index"));
    }

    [Fact]
    public async Task SinSerAdministrador_NoVeNiEditaNiBorraUsuarios()
    {
        var (cliente, email) = await Sitio.NuevoUsuario();
        var admin = await Sitio.Administrador();
        var id = await admin.IdUsuario(email);
        // A logged-in non-admin and an anonymous client both try to list, edit and delete. Their
        // responses are ignored; only the admin's unchanged row afterwards proves nothing took
        // effect.
        foreach (var c in new[] { cliente, Sitio.Cliente() })
        {
            Assert.DoesNotContain(email, await c.Pagina("/Usuario/Index"));
            await c.Post("/Usuario/Edit/" + id, "IdUsuario=" + id, "Email=" + email, "Password=x", "Nombre=Cambiado", "Rol.Nombre=Administrador");
            await c.Post("/Usuario/Delete/" + id);
        }
        Assert.Contains(email + "</td><td>Nuevo</td><td>Usuario</td><td>Usuario</td>", await admin.Pagina("/Usuario/Index"));
    }
}
