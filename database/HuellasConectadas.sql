-- Huellas Conectadas: tablas, vistas y datos iniciales (T-SQL).

CREATE TABLE Provinces (
    ID BIGINT NOT NULL PRIMARY KEY,
    Descripcion NVARCHAR(100) NOT NULL,
    Estado BIT NOT NULL DEFAULT 1
);

CREATE TABLE Municipalities (
    ID BIGINT NOT NULL PRIMARY KEY,
    ID_Provincia BIGINT NOT NULL REFERENCES Provinces(ID),
    Descripcion NVARCHAR(100) NOT NULL,
    Estado BIT NOT NULL DEFAULT 1
);

CREATE TABLE Localities (
    ID BIGINT NOT NULL PRIMARY KEY,
    ID_Municipio BIGINT NOT NULL REFERENCES Municipalities(ID),
    Descripcion NVARCHAR(100) NOT NULL,
    Estado BIT NOT NULL DEFAULT 1
);

CREATE TABLE Pet_Sections (ID BIGINT NOT NULL PRIMARY KEY, Descripcion NVARCHAR(50) NOT NULL, Estado BIT NOT NULL DEFAULT 1);
CREATE TABLE Pet_Types (ID BIGINT NOT NULL PRIMARY KEY, Descripcion NVARCHAR(50) NOT NULL, Estado BIT NOT NULL DEFAULT 1);
CREATE TABLE Pet_Sexes (ID BIGINT NOT NULL PRIMARY KEY, Descripcion NVARCHAR(50) NOT NULL, Estado BIT NOT NULL DEFAULT 1);
CREATE TABLE Pet_Ages (ID BIGINT NOT NULL PRIMARY KEY, Descripcion NVARCHAR(50) NOT NULL, Orden INT NOT NULL, Estado BIT NOT NULL DEFAULT 1);
CREATE TABLE Pet_Sizes (ID BIGINT NOT NULL PRIMARY KEY, Descripcion NVARCHAR(50) NOT NULL, Estado BIT NOT NULL DEFAULT 1);
CREATE TABLE Pet_Behaviors (ID BIGINT NOT NULL PRIMARY KEY, Descripcion NVARCHAR(100) NOT NULL, Estado BIT NOT NULL DEFAULT 1);
CREATE TABLE Pet_Vaccines (
    ID BIGINT NOT NULL PRIMARY KEY,
    ID_Especie BIGINT NOT NULL REFERENCES Pet_Types(ID),
    Descripcion NVARCHAR(100) NOT NULL,
    Estado BIT NOT NULL DEFAULT 1
);

CREATE TABLE Users (
    ID NVARCHAR(50) NOT NULL PRIMARY KEY,
    Email NVARCHAR(200) NOT NULL,
    Nombre NVARCHAR(100) NOT NULL,
    Apellido NVARCHAR(100) NOT NULL,
    Imagen NVARCHAR(300) NOT NULL,
    Estado BIT NOT NULL DEFAULT 1,
    Fecha_Alta DATETIME NOT NULL DEFAULT GETDATE()
);

CREATE TABLE Pets (
    ID BIGINT IDENTITY(1,1) PRIMARY KEY,
    ID_Usuario NVARCHAR(50) NOT NULL REFERENCES Users(ID),
    ID_Seccion BIGINT NOT NULL REFERENCES Pet_Sections(ID),
    Nombre NVARCHAR(100) NOT NULL,
    ID_Especie BIGINT NOT NULL REFERENCES Pet_Types(ID),
    ID_Sexo BIGINT NOT NULL REFERENCES Pet_Sexes(ID),
    ID_Edad BIGINT NULL REFERENCES Pet_Ages(ID),
    ID_Tamaño BIGINT NULL REFERENCES Pet_Sizes(ID),
    Raza NVARCHAR(100) NOT NULL DEFAULT '',
    Color NVARCHAR(100) NOT NULL DEFAULT '',
    Peso NVARCHAR(50) NOT NULL DEFAULT '',
    Castracion NVARCHAR(50) NOT NULL DEFAULT '',
    Descripcion NVARCHAR(MAX) NOT NULL DEFAULT '',
    Link NVARCHAR(500) NOT NULL DEFAULT '',
    ID_Localidad BIGINT NOT NULL REFERENCES Localities(ID),
    Contacto_1 NVARCHAR(200) NOT NULL DEFAULT '',
    Contacto_2 NVARCHAR(200) NOT NULL DEFAULT '',
    Contacto_3 NVARCHAR(200) NOT NULL DEFAULT '',
    Contacto_4 NVARCHAR(200) NOT NULL DEFAULT '',
    Estado_Publicacion NVARCHAR(20) NOT NULL DEFAULT 'Activa',
    Estado BIT NOT NULL DEFAULT 1,
    Fecha_Alta DATETIME NOT NULL DEFAULT GETDATE()
);

CREATE TABLE Pets_Images (
    ID BIGINT IDENTITY(1,1) PRIMARY KEY,
    ID_Mascota BIGINT NOT NULL REFERENCES Pets(ID),
    Link NVARCHAR(300) NOT NULL,
    Orden INT NOT NULL,
    Alternate_Text NVARCHAR(300) NOT NULL DEFAULT '',
    Estado BIT NOT NULL DEFAULT 1
);

CREATE TABLE Pets_Behaviors (
    ID_Mascota BIGINT NOT NULL REFERENCES Pets(ID),
    ID_Comportamiento BIGINT NOT NULL REFERENCES Pet_Behaviors(ID)
);

CREATE TABLE Pets_Vaccines (
    ID_Mascota BIGINT NOT NULL REFERENCES Pets(ID),
    ID_Vacuna BIGINT NOT NULL REFERENCES Pet_Vaccines(ID)
);

CREATE TABLE Entities (
    ID BIGINT IDENTITY(1,1) PRIMARY KEY,
    Nombre NVARCHAR(200) NOT NULL,
    Descripcion NVARCHAR(MAX) NOT NULL DEFAULT '',
    Link NVARCHAR(500) NOT NULL DEFAULT '',
    ID_Localidad BIGINT NOT NULL REFERENCES Localities(ID),
    Contacto_1 NVARCHAR(200) NOT NULL DEFAULT '',
    Contacto_2 NVARCHAR(200) NOT NULL DEFAULT '',
    Contacto_3 NVARCHAR(200) NOT NULL DEFAULT '',
    Contacto_4 NVARCHAR(200) NOT NULL DEFAULT '',
    Imagen NVARCHAR(300) NOT NULL DEFAULT '',
    Estado BIT NOT NULL DEFAULT 1,
    Fecha_Alta DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE VIEW Localities_List AS
SELECT L.ID, L.Descripcion, L.ID_Municipio, M.Descripcion AS Municipio, M.ID_Provincia, P.Descripcion AS Provincia, L.Estado
FROM Localities L
INNER JOIN Municipalities M ON M.ID = L.ID_Municipio
INNER JOIN Provinces P ON P.ID = M.ID_Provincia;
GO

CREATE VIEW Pets_Behaviors_List AS
SELECT PB.ID_Mascota, P.Nombre AS Mascota, PB.ID_Comportamiento, B.Descripcion AS Comportamiento
FROM Pets_Behaviors PB
INNER JOIN Pets P ON P.ID = PB.ID_Mascota
INNER JOIN Pet_Behaviors B ON B.ID = PB.ID_Comportamiento;
GO

CREATE VIEW Pets_List AS
SELECT P.ID, P.ID_Usuario, U.Email AS Email_Usuario, U.Nombre AS Nombre_Usuario,
       P.ID_Seccion, S.Descripcion AS Seccion, P.Nombre, P.ID_Especie, T.Descripcion AS Especie,
       P.ID_Sexo, X.Descripcion AS Sexo, P.ID_Edad, A.Descripcion AS Edad, A.Orden AS Orden_Edad,
       P.ID_Tamaño, Z.Descripcion AS Tamaño, P.Raza, P.Color, P.Peso, P.Castracion, P.Descripcion, P.Link,
       P.ID_Localidad, L.Descripcion AS Localidad, L.ID_Municipio, L.Municipio, L.ID_Provincia, L.Provincia,
       P.Contacto_1, P.Contacto_2, P.Contacto_3, P.Contacto_4, P.Estado_Publicacion, P.Estado, P.Fecha_Alta
FROM Pets P
INNER JOIN Users U ON U.ID = P.ID_Usuario
INNER JOIN Pet_Sections S ON S.ID = P.ID_Seccion
INNER JOIN Pet_Types T ON T.ID = P.ID_Especie
INNER JOIN Pet_Sexes X ON X.ID = P.ID_Sexo
LEFT JOIN Pet_Ages A ON A.ID = P.ID_Edad
LEFT JOIN Pet_Sizes Z ON Z.ID = P.ID_Tamaño
INNER JOIN Localities_List L ON L.ID = P.ID_Localidad;
GO

INSERT INTO Provinces (ID, Descripcion) VALUES (1, N'CABA'), (2, N'Buenos Aires'), (3, N'Córdoba'), (4, N'Santa Fe');

INSERT INTO Municipalities (ID, ID_Provincia, Descripcion) VALUES
    (1, 1, N'CABA'), (2, 2, N'La Plata'), (3, 2, N'Quilmes'), (4, 2, N'Tigre'),
    (5, 3, N'Córdoba Capital'), (6, 4, N'Rosario');

INSERT INTO Localities (ID, ID_Municipio, Descripcion) VALUES
    (1, 1, N'Palermo'), (2, 1, N'Caballito'), (3, 1, N'Almagro'), (4, 1, N'Belgrano'), (5, 1, N'Villa Crespo'),
    (6, 2, N'City Bell'), (7, 2, N'Tolosa'), (8, 3, N'Bernal'), (9, 3, N'Quilmes Oeste'),
    (10, 4, N'Nordelta'), (11, 4, N'Don Torcuato'), (12, 5, N'Nueva Córdoba'), (13, 6, N'Fisherton');

INSERT INTO Pet_Sections (ID, Descripcion) VALUES (1, N'Adopción'), (2, N'Tránsitos'), (3, N'Perdidas'), (4, N'Adopción y Tránsitos');
INSERT INTO Pet_Types (ID, Descripcion) VALUES (1, N'Perro'), (2, N'Gato');
INSERT INTO Pet_Sexes (ID, Descripcion) VALUES (1, N'Macho'), (2, N'Hembra');
INSERT INTO Pet_Ages (ID, Descripcion, Orden) VALUES (1, N'Cachorro', 1), (2, N'Joven', 2), (3, N'Adulto', 3), (4, N'Senior', 4);
INSERT INTO Pet_Sizes (ID, Descripcion) VALUES (1, N'Pequeño'), (2, N'Mediano'), (3, N'Grande');
INSERT INTO Pet_Behaviors (ID, Descripcion) VALUES
    (1, N'Sociable con perros'), (2, N'Sociable con gatos'), (3, N'Sociable con niños'), (4, N'Tranquilo'), (5, N'Juguetón');
INSERT INTO Pet_Vaccines (ID, ID_Especie, Descripcion) VALUES
    (1, 1, N'Antirrábica'), (2, 1, N'Séxtuple'), (3, 1, N'Tos de las perreras'),
    (4, 2, N'Antirrábica'), (5, 2, N'Triple felina'), (6, 2, N'Leucemia felina');
