-- Pipe results (EXTRAN): maximum flow against full-pipe flow, utilisation and water level below ground at both ends.
SELECT r.Name, r.SchachtOben, r.SchachtUnten, m.Durchfluss AS Qmax, r.DurchflussVollfuellung AS Qvoll,
       m.Durchfluss / NULLIF(r.DurchflussVollfuellung, 0) AS QmaxQvoll,
       m.AuslastungOben, m.AuslastungUnten,
       so.Gelaendehoehe - m.WasserstandOben AS MaxWasserstandUnterGelaendeOben,
       su.Gelaendehoehe - m.WasserstandUnten AS MaxWasserstandUnterGelaendeUnten,
       'LINESTRING (' || so.XKoordinate || ' ' || so.YKoordinate || ', ' || su.XKoordinate || ' ' || su.YKoordinate || ')' AS geometry
FROM Rohr r INNER JOIN LAU_MAX_EL m ON m.Kante = r.Name
INNER JOIN Schacht so ON so.Name = r.SchachtOben
INNER JOIN Schacht su ON su.Name = r.SchachtUnten
