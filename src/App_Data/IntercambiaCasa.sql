-- Esquema y datos iniciales de IntercambiaCasa (MariaDB)
CREATE TABLE Rol (IdRol INT AUTO_INCREMENT PRIMARY KEY, Nombre VARCHAR(50) NOT NULL UNIQUE);
CREATE TABLE Usuario (IdUsuario INT AUTO_INCREMENT PRIMARY KEY, Email VARCHAR(100) NOT NULL UNIQUE,
  Password VARCHAR(100) NOT NULL, Nombre VARCHAR(100) NOT NULL, Apellidos VARCHAR(100),
  IdRol INT NOT NULL, FOREIGN KEY (IdRol) REFERENCES Rol (IdRol));
CREATE TABLE Continente (IdContinente INT AUTO_INCREMENT PRIMARY KEY, Nombre VARCHAR(100) NOT NULL);
CREATE TABLE Pais (IdPais INT AUTO_INCREMENT PRIMARY KEY, Nombre VARCHAR(100) NOT NULL,
  IdContinente INT NOT NULL, FOREIGN KEY (IdContinente) REFERENCES Continente (IdContinente));
CREATE TABLE Ciudad (IdCiudad INT AUTO_INCREMENT PRIMARY KEY, Nombre VARCHAR(100) NOT NULL,
  IdPais INT NOT NULL, FOREIGN KEY (IdPais) REFERENCES Pais (IdPais));
CREATE TABLE TipoVivienda (IdTipoVivienda INT AUTO_INCREMENT PRIMARY KEY, Nombre VARCHAR(100) NOT NULL);
CREATE TABLE Instalacion (IdInstalacion INT AUTO_INCREMENT PRIMARY KEY, Nombre VARCHAR(100) NOT NULL);
CREATE TABLE Vivienda (IdVivienda INT AUTO_INCREMENT PRIMARY KEY,
  IdUsuario INT NOT NULL, IdTipoVivienda INT NOT NULL, IdContinente INT NOT NULL, IdPais INT NOT NULL, IdCiudad INT NOT NULL,
  DescripcionVivienda VARCHAR(500) NOT NULL, FechaInicioIntercambio DATETIME NOT NULL, FechaFinIntercambio DATETIME NOT NULL,
  NumeroDormitorios INT NOT NULL, NumeroMaximoInquilinos INT NOT NULL, PermiteAlquiler BOOL NOT NULL,
  FOREIGN KEY (IdUsuario) REFERENCES Usuario (IdUsuario), FOREIGN KEY (IdTipoVivienda) REFERENCES TipoVivienda (IdTipoVivienda),
  FOREIGN KEY (IdContinente) REFERENCES Continente (IdContinente), FOREIGN KEY (IdPais) REFERENCES Pais (IdPais),
  FOREIGN KEY (IdCiudad) REFERENCES Ciudad (IdCiudad));
CREATE TABLE InstalacionEnVivienda (IdVivienda INT NOT NULL, IdInstalacion INT NOT NULL, PRIMARY KEY (IdVivienda, IdInstalacion),
  FOREIGN KEY (IdVivienda) REFERENCES Vivienda (IdVivienda), FOREIGN KEY (IdInstalacion) REFERENCES Instalacion (IdInstalacion));
CREATE TABLE Imagen (IdImagen INT AUTO_INCREMENT PRIMARY KEY, Ruta VARCHAR(300) NOT NULL);
CREATE TABLE ImagenEnVivienda (IdImagen INT NOT NULL, IdVivienda INT NOT NULL, PRIMARY KEY (IdImagen, IdVivienda),
  FOREIGN KEY (IdImagen) REFERENCES Imagen (IdImagen), FOREIGN KEY (IdVivienda) REFERENCES Vivienda (IdVivienda));
CREATE TABLE Alerta (IdAlerta INT AUTO_INCREMENT PRIMARY KEY, IdUsuario INT NOT NULL, Nombre VARCHAR(100) NOT NULL,
  IdTipoVivienda INT NOT NULL, IdContinente INT NOT NULL, IdPais INT NULL, IdCiudad INT NULL,
  PermiteAlquiler BOOL NOT NULL, NumeroDormitorios INT NOT NULL, NumeroMaximoInquilinos INT NOT NULL,
  FOREIGN KEY (IdUsuario) REFERENCES Usuario (IdUsuario), FOREIGN KEY (IdTipoVivienda) REFERENCES TipoVivienda (IdTipoVivienda),
  FOREIGN KEY (IdContinente) REFERENCES Continente (IdContinente), FOREIGN KEY (IdPais) REFERENCES Pais (IdPais),
  FOREIGN KEY (IdCiudad) REFERENCES Ciudad (IdCiudad));

INSERT INTO Rol (IdRol, Nombre) VALUES (1, 'Administrador'), (2, 'Usuario');
INSERT INTO Usuario (Email, Password, Nombre, Apellidos, IdRol) VALUES ('admin@intercambiacasa.example', 'AEGryZbo24DPhIsoOKYrpzPMnh1CDcKeK655MLCHl2SKnLBTbbXO3ItY0IquG34j/Q==', 'Administrador', '', 1);
INSERT INTO Continente (IdContinente, Nombre) VALUES (1, 'Europa'), (2, 'América');
INSERT INTO Pais (IdPais, Nombre, IdContinente) VALUES (1, 'España', 1), (2, 'Francia', 1), (3, 'México', 2), (4, 'Argentina', 2);
INSERT INTO Ciudad (Nombre, IdPais) VALUES ('Madrid', 1), ('Barcelona', 1), ('París', 2), ('Lyon', 2),
  ('Ciudad de México', 3), ('Guadalajara', 3), ('Buenos Aires', 4), ('Córdoba', 4);
INSERT INTO TipoVivienda (Nombre) VALUES ('Piso'), ('Casa'), ('Apartamento');
INSERT INTO Instalacion (Nombre) VALUES ('Piscina'), ('Jardín'), ('Garaje'), ('Aire acondicionado'), ('Wifi');
