-- Stormwater treatment results (HYSTEM): maximum filling and overflow volume.
SELECT b.Name, m.Fuellstand AS MaxFuellstand, m.Ueberlaufvolumen,
       'POINT (' || b.XKoordinate || ' ' || b.YKoordinate || ')' AS geometry
FROM Regenwasserbehandlung b INNER JOIN LAU_MAX_RWB m ON m.Rwb = b.Name
