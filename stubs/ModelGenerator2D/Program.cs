// Stands in for the maker's 2D model generator program (ModGen2D.exe): reads the control file and the model definition it names, reports them and exits.
using System.Xml.Linq;

namespace ModGen2DStub;

public static class Program
{
    /// <summary>
    /// ModGen2D "control file" [-pipe] [-lang=en]: exit code 0 when the control file and the model
    /// definition folder (&lt;modelname&gt;.def beside it, with table.xml, polyg.xml and city.xml) can be
    /// read; otherwise the error on the error output and exit code 1.
    /// </summary>
    public static int Main(string[] args)
    {
        try
        {
            if (args.Length == 0 || args[0].StartsWith('-'))
            {
                throw new ArgumentException("Aufruf: ModGen2D <Steuerdatei> [-pipe] [-lang=en]");
            }
            string controlFile = Path.GetFullPath(args[0]);
            var module = XDocument.Load(controlFile).Root?.Element("modules")?.Element("RisoModModule")
                ?? throw new InvalidDataException($"{controlFile}: RISURSIM/modules/RisoModModule fehlt.");
            string modelName = (string)module.Element("modelname");
            if (string.IsNullOrWhiteSpace(modelName))
            {
                throw new InvalidDataException($"{controlFile}: modelname fehlt.");
            }
            string definition = Path.Combine(Path.GetDirectoryName(controlFile) ?? ".", modelName + ".def");
            Console.WriteLine($"Steuerdatei: {controlFile}");
            Console.WriteLine($"Optionen: {string.Join(' ', args.Skip(1))}");
            foreach (var element in module.Elements())
            {
                Console.WriteLine($"  {element.Name.LocalName} = {element.Value}");
            }
            foreach (string file in new[] { "table.xml", "polyg.xml", "city.xml" })
            {
                var document = XDocument.Load(Path.Combine(definition, file));
                Console.WriteLine($"Modelldefinition {file}: {document.Root?.Name.LocalName}, {document.Descendants().Count()} Elemente");
            }
            Console.WriteLine($"Dateien der Modelldefinition: {Directory.GetFiles(definition).Length}");
            Console.WriteLine("Ein 2D-Modell wird hier nicht erzeugt (Platzhalter des Modellgenerators).");
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }
}
