/*
 * Exercises the search page on the live site with three houses published once and shared by every
 * test. A random six-character mark appended to each description keeps these houses apart from
 * rows left by other runs. Each filter case reports which of the three appear by first word, in
 * fixed order.
 */
using Xunit;

public class BuscadorTests
{
    static readonly string Marca = Guid.NewGuid().ToString("N")[..6];
    static readonly string[] Descripciones = { "Madrid " + Marca, "Lyon " + Marca, "Cordoba " + Marca };
    static int[] ids;

    // Tres viviendas de lugares, tipos, tamaños y alquiler distintos, con fotos en las dos primeras.
    static async Task<int[]> Viviendas()
    {
        // The ids are cached in a static field, so only the first test to run publishes; this
        // depends on tests running one at a time, which Sitio's assembly attribute enforces.
        if (ids != null) return ids;
        var (a, _) = await Sitio.NuevoUsuario();
        var madrid = await a.Publicar(Descripciones[0], 1, 1, 1, 1, 1, 2, false, 1);
        // Each upload directly follows its Publicar, because the photo page attaches files to the
        // house published just before.
        await a.GetAsync("/Vivienda/selecting_multiple_files?myuploader=" + await Sitio.Subir("madrid.jpg", "M"));
        var lyon = await a.Publicar(Descripciones[1], 2, 1, 2, 4, 3, 4, true, 1);
        await a.GetAsync("/Vivienda/selecting_multiple_files?myuploader=" + await Sitio.Subir("lyon.jpg", "L"));
        var cordoba = await a.Publicar(Descripciones[2], 3, 2, 4, 8, 5, 8, false, 1);
        return ids = new[] { madrid, lyon, cordoba };
    }

    [Fact]
    public async Task Inicio_MuestraTodasLasViviendasYElBanner()
    {
        var ids = await Viviendas();
        var pagina = await Sitio.Cliente().Pagina("/");
        for (int i = 0; i < 3; i++)
            Assert.Contains("<a href=\"/Vivienda/Details/" + ids[i] + "\">" + Descripciones[i] + "</a>", pagina);
        Assert.Contains("Cordoba " + Marca + "</a></td>\n            <td>Córdoba, Argentina (América)</td>", pagina);

        Assert.Contains("<a href=\"/Vivienda/Details/" + ids[0] + "\"><img src=\"/Images/" + ids[0] + "/madrid.jpg\"", pagina);
        Assert.Contains("<a href=\"/Vivienda/Details/" + ids[1] + "\"><img src=\"/Images/" + ids[1] + "/lyon.jpg\"", pagina);
        // Córdoba has no photo, so no banner image may point at its folder.
        Assert.DoesNotContain("/Images/" + ids[2] + "/", pagina);
    }

    [Theory]
    [InlineData("SelectedValueContinente=2", "Cordoba")]
    [InlineData("SelectedValuePais=2", "Lyon")]
    [InlineData("SelectedValueCiudad=1", "Madrid")]
    [InlineData("SelectedTipoVivienda=3", "Cordoba")]
    [InlineData("NumeroDormitorios=3", "Lyon Cordoba")]
    [InlineData("NumeroMaximoInquilinos=5", "Cordoba")]
    [InlineData("PermiteAlquiler=true", "Lyon")]
    [InlineData("SelectedValueContinente=", "Madrid Lyon Cordoba")]
    [InlineData("SelectedValuePais=3", "")]
    public async Task Buscar_CadaFiltroDejaLasQueCoinciden(string filtro, string esperadas)
    {
        await Viviendas();
        var pagina = await Sitio.Cliente().Post("/Buscador/Index", filtro).Texto();
        Assert.Contains("<th>Descripción</th>", pagina);
        // Filtering Descripciones keeps the Madrid, Lyon, Cordoba order. Example:
        // NumeroDormitorios=3 keeps Lyon with 3 and Cordoba with 5 bedrooms, yielding "Lyon
        // Cordoba". SelectedValuePais=3 matches none of the countries 1, 2 and 4, yielding an
        // empty string.
        Assert.Equal(esperadas, string.Join(" ", Descripciones.Where(pagina.Contains).Select(d => d.Split(' ')[0])));
    }
}
