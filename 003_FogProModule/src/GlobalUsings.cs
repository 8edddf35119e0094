// Usings that the project's files expect at project level.
global using Evdania.Business.Framework;
global using Evdania.Extran.Data.DataObjects;
global using Evdania.Extran.Simulation;
global using Logger = Evdania.IO.Logger;
global using LineString = NetTopologySuite.Geometries.LineString;
global using XmlNode = System.Xml.XmlNode;
