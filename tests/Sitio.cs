/*
 * Tests build HttpClients here and use the same forms a browser would: they register, log in, post
 * fields and read responses as HTML-decoded text. Redirects are not followed, so logins and
 * deletes appear as 302 responses whose Location callers check. Mail is checked by scanning raw
 * message files, and houses are published through the create form with the new id scraped
 * afterwards. Parallelization is off for the whole assembly because all tests share one site, one
 * database and cached state such as the published houses in BuscadorTests.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Usa el sitio arrancado por test.sh como lo haría un navegador, y lee la carpeta del servidor de correo.
public static class Sitio
{
    /// <summary>
    /// Four levels above the build output, the mail folder's new-message subdirectory.
    /// </summary>
    static readonly string Correo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../correo/new"));

    /// <summary>
    /// Each call gets its own cookie container, so clients never share a session and a fresh
    /// Cliente() is anonymous.
    /// </summary>
    public static HttpClient Cliente() =>
        new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8080") };

    public static Task<HttpResponseMessage> Post(this HttpClient c, string url, params string[] campos) =>
        c.PostAsync(url, new FormUrlEncodedContent(campos.Select(x => x.Split('=', 2)).Select(p => KeyValuePair.Create(p[0], p[1]))));

    /// <summary>
    /// HtmlDecode turns entities back into characters, so assertions on pages compare plain text.
    /// </summary>
    public static async Task<string> Texto(this Task<HttpResponseMessage> r) => WebUtility.HtmlDecode(await (await r).Content.ReadAsStringAsync());

    public static Task<string> Pagina(this HttpClient c, string url) => c.GetAsync(url).Texto();

    public static async Task<HttpClient> Entrar(string email, string password = "clave")
    {
        var c = Cliente();
        // A successful login redirects to '/'; with no Location, ?. yields null and the assertion
        // fails instead of throwing.
        Assert.Equal("/", (await c.Post("/Usuario/logIn", "Email=" + email, "Password=" + password)).Headers.Location?.OriginalString);
        return c;
    }

    public static Task<HttpClient> Administrador() => Entrar("admin@intercambiacasa.example", "admin");

    public static async Task<string> IdUsuario(this HttpClient admin, string email) =>
        Regex.Match(await admin.Pagina("/Usuario/Index"), email + @".*?Edit/(\d+)", RegexOptions.Singleline).Groups[1].Value;

    /// <summary>
    /// Ten hex characters of a new GUID give each call an unused address.
    /// </summary>
    public static string NuevoEmail() => "u" + Guid.NewGuid().ToString("N")[..10] + "@prueba.example";

    public static async Task<(HttpClient, string)> NuevoUsuario()
    {
        var email = NuevoEmail();
        // The registration response is ignored; Entrar's redirect check is what confirms the
        // account works.
        await Cliente().Post("/Usuario/Registration", "Email=" + email, "Password=clave", "Nombre=Nuevo", "Apellidos=Usuario");
        return (await Entrar(email), email);
    }

    // Los correos recibidos por email con ese asunto, con las cabeceras y el cuerpo ya decodificado.
    public static string[] Correos(string email, string asunto) => Directory.GetFiles(Correo).Select(File.ReadAllText)
        .Where(m => m.Contains("X-RcptTo: " + email + "\n") && m.Contains("Subject: " + asunto)).Select(m =>
        {
            // Headers and body split at the first blank line; a base64 body is decoded after
            // stripping all whitespace, any other body is kept as is. The "\n" after the address
            // in the filter stops one address matching a longer one that starts with it.
            var partes = m.Split("\n\n", 2);
            return partes[0] + "\n\n" + (partes[0].Contains("Content-Transfer-Encoding: base64")
                ? Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(partes[1], @"\s", ""))) : partes[1]);
        }).ToArray();

    // Publica una vivienda y devuelve su id, tomado del enlace de la página de fotos.
    public static async Task<int> Publicar(this HttpClient c, string descripcion, int tipo = 1, int continente = 1, int pais = 1, int ciudad = 1,
        int dormitorios = 2, int inquilinos = 4, bool alquiler = false, params int[] instalaciones)
    {
        // Each facility id becomes a repeated instalaciones field, as a multi-select would post.
        var r = await c.Post("/Vivienda/Create", new[] { "descripcionVivienda=" + descripcion, "idTipoVivienda=" + tipo, "idContinente=" + continente,
            "idPais=" + pais, "idCiudad=" + ciudad, "permiteAlquiler=" + alquiler, "numeroDormitorios=" + dormitorios, "numeroMaximoInquilinos=" + inquilinos,
            "fechaInicioIntercambio=2027-07-01", "fechaFinIntercambio=2027-07-31" }.Concat(instalaciones.Select(i => "instalaciones=" + i)).ToArray()).Texto();
        Assert.Equal("\"/Vivienda/selecting_multiple_files\"", r);
        // The create form answers with the quoted photo-page path, and that page's first Details
        // link carries the new house id.
        return int.Parse(Regex.Match(await c.Pagina("/Vivienda/selecting_multiple_files"), @"Details/(\d+)").Groups[1].Value);
    }

    public static async Task<string> Subir(string nombre, string contenido)
    {
        // Uploads anonymously as a multipart field named archivo; the decoded response is the
        // token later passed as myuploader.
        var form = new MultipartFormDataContent { { new StringContent(contenido), "archivo", nombre } };
        return await Cliente().PostAsync("/UploadHandler.ashx", form).Texto();
    }
}
