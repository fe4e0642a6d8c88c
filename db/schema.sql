-- Tables and stored procedures of the quality desk. Loading this file again keeps the data:
-- tables are created only when missing and the procedures are replaced.

CREATE TABLE IF NOT EXISTS usuario (
    id_usuario INT AUTO_INCREMENT PRIMARY KEY,
    nombre VARCHAR(100) NOT NULL,
    rol VARCHAR(20) NOT NULL
);

CREATE TABLE IF NOT EXISTS estatus (
    id_estatus INT PRIMARY KEY,
    descripcion VARCHAR(50) NOT NULL
);

INSERT IGNORE INTO estatus (id_estatus, descripcion) VALUES (1, 'Pendiente'), (2, 'Aprobada'), (3, 'Rechazada');

-- calificador, fecha_calificacion, calificacion and observacion stay NULL until the capture is rated.
CREATE TABLE IF NOT EXISTS captura (
    id_captura INT AUTO_INCREMENT PRIMARY KEY,
    id_usuario INT NOT NULL,
    fecha_captura DATE NOT NULL,
    id_estatus INT NOT NULL,
    rol VARCHAR(20),
    calificador INT,
    fecha_calificacion DATETIME,
    calificacion INT,
    observacion VARCHAR(500)
);

-- TINYINT, not TINYINT(1): the context compares the text of respuesta with "1".
CREATE TABLE IF NOT EXISTS respuesta (
    id_captura INT NOT NULL,
    id_preguntas INT NOT NULL,
    respuesta TINYINT NOT NULL,
    PRIMARY KEY (id_captura, id_preguntas)
);

CREATE OR REPLACE PROCEDURE sp_actualiza_calificacion (p_id_captura INT, p_calificador INT, p_fecha_calificacion DATETIME, p_calificacion INT, p_observacion VARCHAR(500))
    UPDATE captura
    SET calificador = p_calificador, fecha_calificacion = p_fecha_calificacion, calificacion = p_calificacion, observacion = p_observacion
    WHERE id_captura = p_id_captura;

CREATE OR REPLACE PROCEDURE sp_inserta_preguntas (p_id_captura INT, p_id_preguntas INT, p_respuesta TINYINT)
    INSERT INTO respuesta (id_captura, id_preguntas, respuesta)
    VALUES (p_id_captura, p_id_preguntas, p_respuesta)
    ON DUPLICATE KEY UPDATE respuesta = p_respuesta;

CREATE OR REPLACE PROCEDURE sp_obtiene_respuestas (p_id_captura INT)
    SELECT id_preguntas, respuesta FROM respuesta WHERE id_captura = p_id_captura ORDER BY id_preguntas;

CREATE OR REPLACE PROCEDURE sp_obtiene_calificadores ()
    SELECT id_usuario, nombre FROM usuario WHERE rol IN ('Calificador', 'Auditor') ORDER BY nombre;

-- Reports count the captures whose fecha_captura is in the range, both ends included; a rated
-- capture is one with a calificacion. No figure is NULL: the contexts parse the text.
CREATE OR REPLACE PROCEDURE sp_obtiene_promedios (p_fecha_inicio DATE, p_fecha_fin DATE, p_id_usuario INT)
    SELECT COUNT(*) AS ventas,
        COUNT(calificacion) AS monitoreos,
        ROUND(COALESCE(AVG(calificacion), 0)) AS promedio,
        COUNT(CASE WHEN calificacion IS NOT NULL AND rol = 'Auditor' THEN 1 END) AS monitoreos_auditor
    FROM captura
    WHERE id_usuario = p_id_usuario AND fecha_captura BETWEEN p_fecha_inicio AND p_fecha_fin;

CREATE OR REPLACE PROCEDURE sp_obtiene_preguntas_promedio (p_fecha_inicio DATE, p_fecha_fin DATE)
    SELECT r.id_preguntas, AVG(r.respuesta) AS promedio
    FROM respuesta r JOIN captura c ON c.id_captura = r.id_captura
    WHERE c.fecha_captura BETWEEN p_fecha_inicio AND p_fecha_fin
    GROUP BY r.id_preguntas
    ORDER BY r.id_preguntas;

CREATE OR REPLACE PROCEDURE sp_obtiene_capturistas_promedio (p_fecha_inicio DATE, p_fecha_fin DATE)
    SELECT u.nombre AS capturista, COUNT(*) AS ventas, COUNT(c.calificacion) AS monitoreos, COALESCE(AVG(c.calificacion), 0) AS promedio
    FROM captura c JOIN usuario u ON u.id_usuario = c.id_usuario
    WHERE c.fecha_captura BETWEEN p_fecha_inicio AND p_fecha_fin
    GROUP BY u.id_usuario, u.nombre
    ORDER BY u.nombre;

CREATE OR REPLACE PROCEDURE sp_inserta_captura (p_id_usuario INT, p_fecha_captura DATE, p_id_estatus INT, p_rol VARCHAR(20))
    INSERT INTO captura (id_usuario, fecha_captura, id_estatus, rol)
    VALUES (p_id_usuario, p_fecha_captura, p_id_estatus, p_rol);

-- Dates come back as text, and a capture not yet rated has 0 and '' in its rating fields.
CREATE OR REPLACE PROCEDURE sp_obtiene_capturas (p_fecha_inicio DATE, p_fecha_fin DATE)
    SELECT id_captura, id_usuario, DATE_FORMAT(fecha_captura, '%Y-%m-%d') AS fecha_captura, id_estatus, COALESCE(rol, '') AS rol,
        COALESCE(calificador, 0) AS calificador, COALESCE(DATE_FORMAT(fecha_calificacion, '%Y-%m-%d %H:%i:%s'), '') AS fecha_calificacion,
        COALESCE(calificacion, 0) AS calificacion, COALESCE(observacion, '') AS observacion
    FROM captura
    WHERE fecha_captura BETWEEN p_fecha_inicio AND p_fecha_fin
    ORDER BY id_captura;

CREATE OR REPLACE PROCEDURE sp_obtiene_capturas_capturistas (p_fecha_inicio DATE, p_fecha_fin DATE, p_id_usuario INT)
    SELECT id_captura, id_usuario, DATE_FORMAT(fecha_captura, '%Y-%m-%d') AS fecha_captura, id_estatus, COALESCE(rol, '') AS rol,
        COALESCE(calificador, 0) AS calificador, COALESCE(DATE_FORMAT(fecha_calificacion, '%Y-%m-%d %H:%i:%s'), '') AS fecha_calificacion,
        COALESCE(calificacion, 0) AS calificacion, COALESCE(observacion, '') AS observacion
    FROM captura
    WHERE id_usuario = p_id_usuario AND fecha_captura BETWEEN p_fecha_inicio AND p_fecha_fin
    ORDER BY id_captura;

CREATE OR REPLACE PROCEDURE sp_actualiza_captura (p_id_captura INT, p_id_usuario INT, p_fecha_captura DATE, p_id_estatus INT)
    UPDATE captura SET id_usuario = p_id_usuario, fecha_captura = p_fecha_captura, id_estatus = p_id_estatus WHERE id_captura = p_id_captura;

CREATE OR REPLACE PROCEDURE sp_actualiza_rol_captura (p_id_captura INT, p_rol VARCHAR(20))
    UPDATE captura SET rol = p_rol WHERE id_captura = p_id_captura;

CREATE OR REPLACE PROCEDURE sp_obtiene_estatus ()
    SELECT id_estatus, descripcion FROM estatus ORDER BY id_estatus;
