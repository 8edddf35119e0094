-- Street inlet results (EXTRAN): exchange with the 2D surface.
SELECT a.Name, a.Schacht, m.AbflussAn2D AS AbflussAn2D, m.ZuflussVon2D AS ZuflussVon2D,
       'POINT (' || a.XKoordinate || ' ' || a.YKoordinate || ')' AS geometry
FROM Strassenablauf a INNER JOIN LAU_MAX_STRABLA m ON m.Strassenablauf = a.Name
