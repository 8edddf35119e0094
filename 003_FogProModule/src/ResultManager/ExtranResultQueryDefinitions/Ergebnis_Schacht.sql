-- Manhole results (EXTRAN): maximum water level and its depth below ground, flood volume, exchange with the 2D surface.
SELECT s.Name, s.Gelaendehoehe, m.Wasserstand AS MaxWasserstand,
       s.Gelaendehoehe - m.Wasserstand AS MaxWasserstandUnterGelaende,
       m.Ueberstauvolumen AS MaxUeberstauvolumen,
       m.AbflussAn2D AS AbflussAn2D, m.ZuflussVon2D AS ZuflussVon2D,
       'POINT (' || s.XKoordinate || ' ' || s.YKoordinate || ')' AS geometry
FROM Schacht s INNER JOIN LAU_MAX_S m ON m.Knoten = s.Name
