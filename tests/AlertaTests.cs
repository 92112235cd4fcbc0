/*
 * End-to-end checks of creating, listing, editing and deleting alerts on the running site; each
 * test registers fresh users so its rows cannot clash. Crear posts an alert and expects the quoted
 * list path back. It then scrapes the new alert's id from the Edit link after the alert's name in
 * the list. The last test confirms that a second user gets 404 on every read and write of another
 * user's alert, and that the owner's alert survives.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

public class AlertaTests
{
    static async Task<string> Crear(HttpClient c, string nombre, int pais, int ciudad)
    {
        var r = await c.Post("/Alerta/Create", "nombre=" + nombre, "idTipoVivienda=3", "idContinente=1", "idPais=" + pais, "idCiudad=" + ciudad,
            "permiteAlquiler=true", "numeroDormitorios=2", "numeroMaximoInquilinos=3").Texto();
        Assert.Equal("\"/Alerta/Index\"", r);
        // The lazy .*? with Singleline spans row markup up to the first Edit link after the name
        // and captures its digits. Names must be unique per user, or the first match wins.
        return Regex.Match(await c.Pagina("/Alerta/Index"), nombre + @"<.*?Edit/(\d+)", RegexOptions.Singleline).Groups[1].Value;
    }

    [Fact]
    public async Task Crear_ListaLasAlertasConSusNombres()
    {
        var (a, _) = await Sitio.NuevoUsuario();
        await Crear(a, "ConLugar", 1, 2);
        await Crear(a, "SinLugar", 0, 0);
        var lista = await a.Pagina("/Alerta/Index");
        Assert.Contains("ConLugar</td><td>Apartamento</td>", lista);
        // Country 1 and city 2 render as España and Barcelona, while the 0s posted for SinLugar
        // render as Cualquiera.
        Assert.Contains("Europa / España / Barcelona", lista);
        Assert.Contains("Europa / Cualquiera / Cualquiera", lista);
    }

    [Fact]
    public async Task Editar_GuardaLosCambios()
    {
        var (a, _) = await Sitio.NuevoUsuario();
        var id = await Crear(a, "AntesDeEditar", 1, 2);
        Assert.Contains("value=\"AntesDeEditar\"", await a.Pagina("/Alerta/Edit/" + id));
        // IdCiudad is posted empty, which the list renders as Cualquiera while the country stays
        // España.
        var r = await a.Post("/Alerta/Edit/" + id, "IdAlerta=" + id, "Nombre=Editada", "IdTipoVivienda=2", "IdContinente=1", "IdPais=1", "IdCiudad=",
            "PermiteAlquiler=false", "NumeroDormitorios=5", "NumeroMaximoInquilinos=6");
        Assert.Equal(HttpStatusCode.Found, r.StatusCode);
        Assert.Contains("Editada</td><td>Casa</td>\n            <td>Europa / España / Cualquiera</td>\n            <td>No</td><td>5</td><td>6</td>", await a.Pagina("/Alerta/Index"));
    }

    [Fact]
    public async Task Borrar_QuitaLaAlerta()
    {
        var (a, _) = await Sitio.NuevoUsuario();
        var id = await Crear(a, "ParaBorrar", 0, 0);
        Assert.Contains("ParaBorrar", await a.Pagina("/Alerta/Delete/" + id));
        Assert.Equal(HttpStatusCode.Found, (await a.Post("/Alerta/Delete/" + id)).StatusCode);
        Assert.DoesNotContain("ParaBorrar", await a.Pagina("/Alerta/Index"));
    }

    [Fact]
    public async Task AlertaDeOtroUsuario_Responde404()
    {
        var (a, _) = await Sitio.NuevoUsuario();
        var (b, _) = await Sitio.NuevoUsuario();
        var id = await Crear(a, "Ajena", 0, 0);
        Assert.Equal(HttpStatusCode.NotFound, (await b.GetAsync("/Alerta/Edit/" + id)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await b.GetAsync("/Alerta/Delete/" + id)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await b.Post("/Alerta/Delete/" + id)).StatusCode);
        // The posted IdAlerta names A's alert, yet B still gets 404, and A's row is checked
        // afterwards to prove nothing changed.
        Assert.Equal(HttpStatusCode.NotFound, (await b.Post("/Alerta/Edit/" + id, "IdAlerta=" + id, "Nombre=Robada", "IdTipoVivienda=1", "IdContinente=1")).StatusCode);
        Assert.Contains("Ajena</td>", await a.Pagina("/Alerta/Index"));
    }
}
