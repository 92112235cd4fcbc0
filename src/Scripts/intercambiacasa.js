// Listas de países y ciudades que siguen al continente y al país elegidos.
function listasDependientes(controlador, continente, pais, ciudad) {
    function cargar(accion, datos, lista) {
        fetch('/' + controlador + '/' + accion, { method: 'POST', body: new URLSearchParams(datos) })
            .then(function (r) { return r.json(); })
            .then(function (elementos) {
                var primera = lista.options[0];
                lista.innerHTML = primera && !Number(primera.value) ? primera.outerHTML : '';
                elementos.forEach(function (e) { lista.add(new Option(e.Nombre, e.IdCiudad || e.IdPais)); });
                lista.dispatchEvent(new Event('change'));
            });
    }
    pais = document.getElementById(pais);
    ciudad = document.getElementById(ciudad);
    document.getElementById(continente).onchange = function () { cargar('LoadPaises', { idContinente: Number(this.value) }, pais); };
    pais.onchange = function () { cargar('LoadCiudades', { idPais: Number(this.value) }, ciudad); };
}

// Envía el formulario y entrega a "despues" la respuesta JSON de la acción.
function enviarConJson(formulario, despues) {
    formulario.onsubmit = function (e) {
        e.preventDefault();
        fetch(formulario.action, { method: 'POST', body: new URLSearchParams(new FormData(formulario)) })
            .then(function (r) { return r.json(); })
            .then(despues);
    };
}
