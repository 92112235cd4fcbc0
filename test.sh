#!/bin/bash
# Compila, arranca el sitio con una base de datos nueva, pasa las pruebas y detiene lo arrancado.
cd "$(dirname "$0")"
mkdir -p run
NUEVA_BD=1 ./start.sh > run/start.log 2>&1 &
SITIO=$!
for i in $(seq 600); do grep -q "IntercambiaCasa en" run/start.log 2>/dev/null && break; kill -0 $SITIO 2>/dev/null || break; sleep 1; done
dotnet test tests
RESULTADO=$?
kill $SITIO; wait $SITIO
exit $RESULTADO
