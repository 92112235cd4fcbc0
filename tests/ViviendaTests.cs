/*
 * End-to-end checks of publishing a house and its side effects: alert mails to other users, the
 * alert matching rule, photo upload and serving, owner contact mail, and deletion with its photos.
 * NuevaAlerta builds the create-alert fields, and Asuntos reads the alert name from each matching
 * mail's subject. The names come back sorted, so tests compare which alerts fired.
 */
using System.Net;
using Xunit;

public class ViviendaTests
{
    const string Alerta = "Una nueva vivienda se adapta a tu alerta: ";

    static string[] NuevaAlerta(string nombre, int tipo, int continente, int pais, int ciudad, bool alquiler, int dormitorios, int inquilinos) =>
        new[] { "nombre=" + nombre, "idTipoVivienda=" + tipo, "idContinente=" + continente, "idPais=" + pais, "idCiudad=" + ciudad,
            "permiteAlquiler=" + alquiler, "numeroDormitorios=" + dormitorios, "numeroMaximoInquilinos=" + inquilinos };

    static string[] Asuntos(string email) =>
        Sitio.Correos(email, Alerta).Select(m => m.Split(Alerta)[1].Split('\n')[0]).OrderBy(a => a).ToArray();

    [Fact]
    public async Task Publicar_AvisaALasAlertasDeOtrosUsuarios()
    {
        var (a, emailA) = await Sitio.NuevoUsuario();
        var (b, emailB) = await Sitio.NuevoUsuario();
        await a.Post("/Alerta/Create", NuevaAlerta("Propia", 1, 1, 0, 0, false, 1, 1));
        await b.Post("/Alerta/Create", NuevaAlerta("Europa", 1, 1, 0, 0, false, 1, 1));
        await b.Post("/Alerta/Create", NuevaAlerta("America", 1, 2, 0, 0, false, 1, 1));

        // Publicar's defaults give type 1, continent 1, country 1, city 1, 2 bedrooms and 4
        // tenants without rental. That matches B's Europa alert (continent 1, minimums 1) but not
        // America (continent 2), and A's own alert sends A no mail.
        var id = await a.Publicar("Piso con alerta", instalaciones: new[] { 1, 3 });

        Assert.Equal(new[] { "Europa" }, Asuntos(emailB));
        // Exactly one mail reaches B, and it links to the new house.
        Assert.Contains("/Vivienda/Details/" + id, Assert.Single(Sitio.Correos(emailB, Alerta)));
        Assert.Empty(Sitio.Correos(emailA, Alerta));
    }

    [Fact]
    public async Task Alertas_ReglaDeCoincidencia()
    {
        var (a, _) = await Sitio.NuevoUsuario();
        var (b, emailB) = await Sitio.NuevoUsuario();
        foreach (var alerta in new[] {
            NuevaAlerta("Coincide", 2, 2, 3, 5, true, 3, 4), NuevaAlerta("SinLugar", 2, 2, 0, 0, true, 1, 1),
            NuevaAlerta("OtroTipo", 1, 2, 0, 0, true, 1, 1), NuevaAlerta("OtroContinente", 2, 1, 0, 0, true, 1, 1),
            NuevaAlerta("OtroPais", 2, 2, 4, 0, true, 1, 1), NuevaAlerta("OtraCiudad", 2, 2, 3, 6, true, 1, 1),
            NuevaAlerta("SinAlquiler", 2, 2, 0, 0, false, 1, 1), NuevaAlerta("MasDormitorios", 2, 2, 0, 0, true, 4, 1),
            NuevaAlerta("MasInquilinos", 2, 2, 0, 0, true, 1, 5) })
            await b.Post("/Alerta/Create", alerta);

        // The house is type 2, continent 2, country 3, city 5, with 3 bedrooms, 4 tenants and
        // rental allowed. Coincide equals it on every field and SinLugar leaves country and city
        // at 0, so only those two fire. SinAlquiler is left out because an alert with rental false
        // does not match a rental house, unlike the search page. MasDormitorios asks 4 of 3 and
        // MasInquilinos 5 of 4.
        await a.Publicar("Casa en Mexico", 2, 2, 3, 5, 3, 4, true, 1);

        Assert.Equal(new[] { "Coincide", "SinLugar" }, Asuntos(emailB));
    }

    [Fact]
    public async Task Fotos_SeGuardanYSeMuestranEnDetalles()
    {
        var (a, _) = await Sitio.NuevoUsuario();
        var id = await a.Publicar("Piso con fotos", 1, 1, 2, 3, instalaciones: new[] { 2, 5 });
        var guids = await Sitio.Subir("uno.jpg", "JPG1") + "/" + await Sitio.Subir("dos.JPG", "JPG2");
        // Two upload tokens joined by '/' attach both files in one call, and the page lists their
        // names comma-separated.
        Assert.Contains("uno.jpg,dos.JPG procesado/s correctamente.", await a.Pagina("/Vivienda/selecting_multiple_files?myuploader=" + guids));

        var detalles = await a.Pagina("/Vivienda/Details/" + id);
        // Type, place and facility ids are shown by their names from the lookup tables, so these
        // strings depend on the seeded rows.
        Assert.Contains("Piso en París, Francia (Europa)", detalles);
        Assert.Contains("<li>Jardín</li>", detalles);
        Assert.Contains("<li>Wifi</li>", detalles);
        Assert.Contains("src=\"/Images/" + id + "/uno.jpg\"", detalles);
        // The file is served back unchanged under its upper-case extension, to an anonymous
        // client.
        Assert.Equal("JPG2", await Sitio.Cliente().GetStringAsync("/Images/" + id + "/dos.JPG"));

        var texto = await Sitio.Subir("nota.txt", "texto");
        // A text upload makes the attach step answer 500 and leaves no file under the house's
        // folder.
        Assert.Equal(HttpStatusCode.InternalServerError, (await a.GetAsync("/Vivienda/selecting_multiple_files?myuploader=" + texto)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await a.GetAsync("/Images/" + id + "/nota.txt")).StatusCode);
    }

    [Fact]
    public async Task Contactar_EnviaCorreoAlPropietario()
    {
        var (a, emailA) = await Sitio.NuevoUsuario();
        var (b, emailB) = await Sitio.NuevoUsuario();
        var id = await a.Publicar("Piso para contactar");
        // Another user's view of the details page includes the contact form.
        Assert.Contains("action=\"/Vivienda/Contactar\"", await b.Pagina("/Vivienda/Details/" + id));

        var respuesta = await b.Post("/Vivienda/Contactar", "idVivienda=" + id, "texto=Me interesa el intercambio & mucho").Texto();
        Assert.Contains("Email enviado correctamente", respuesta);
        var correo = Assert.Single(Sitio.Correos(emailA, "Solicitud de contacto"));
        Assert.Contains(emailB, correo);
        // The mail carries the sender's email, and the '&' of the message arrives HTML-escaped.
        Assert.Contains("Me interesa el intercambio &amp; mucho", correo);
    }

    [Fact]
    public async Task Borrar_QuitaLaViviendaYSusFotos()
    {
        var (a, email) = await Sitio.NuevoUsuario();
        var id = await a.Publicar("Piso para borrar", instalaciones: 4);
        await a.GetAsync("/Vivienda/selecting_multiple_files?myuploader=" + await Sitio.Subir("foto.png", "PNG"));
        Assert.Contains("Details/" + id, await a.Pagina("/Vivienda/Index"));

        var admin = await Sitio.Administrador();
        var idUsuario = await admin.IdUsuario(email);
        // A user who still owns a house cannot be deleted: the foreign key error text comes back
        // in the page.
        Assert.Contains("foreign key constraint fails", await admin.Post("/Usuario/Delete/" + idUsuario).Texto());

        var (b, _) = await Sitio.NuevoUsuario();
        // Another user's delete gets 404 and leaves the house listed for its owner.
        Assert.Equal(HttpStatusCode.NotFound, (await b.Post("/Vivienda/Delete/" + id)).StatusCode);
        Assert.Contains("Details/" + id, await a.Pagina("/Vivienda/Index"));
        Assert.Equal(HttpStatusCode.Found, (await a.Post("/Vivienda/Delete/" + id)).StatusCode);
        Assert.DoesNotContain("Details/" + id, await a.Pagina("/Vivienda/Index"));
        // Deleting the house also removes its photo and the src/Images folder named by its id.
        Assert.Equal(HttpStatusCode.NotFound, (await a.GetAsync("/Images/" + id + "/foto.png")).StatusCode);
        Assert.False(Directory.Exists(Path.Combine(AppContext.BaseDirectory, "../../../../src/Images/" + id)));
    }
}
