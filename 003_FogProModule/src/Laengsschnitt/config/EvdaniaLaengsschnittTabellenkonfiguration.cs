namespace FogProModule.Laengsschnitt.config
{

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class EvdaniaLaengsschnittTabelle
    {
        private static System.Xml.Serialization.XmlSerializer _serializer;

        private EvdaniaLaengsschnittTabelleType tabelleField;

        private static System.Xml.Serialization.XmlSerializer Serializer
        {
            get
            {
                if (_serializer == null)
                {
                    _serializer = new System.Xml.Serialization.XmlSerializerFactory()
                        .CreateSerializer(typeof(EvdaniaLaengsschnittTabelle));
                }
                return _serializer;
            }
        }

        /// <summary>
        /// Deserializes workflow markup into an EvdaniaLaengsschnittTabelle object
        /// </summary>
        /// <param name="input">string XML value</param>
        /// <returns></returns>
        public static EvdaniaLaengsschnittTabelle Deserialize(string input)
        {
            System.IO.StringReader sr = null;
            try
            {
                sr = new System.IO.StringReader(input);
                return (EvdaniaLaengsschnittTabelle)Serializer.Deserialize(
                    System.Xml.XmlReader.Create(sr));
            }
            finally
            {
                sr?.Dispose();
            }
        }

        /// <summary>
        /// Deserializes an xml file into an EvdaniaLaengsschnittTabelle object
        /// </summary>
        /// <param name="fileName">Input xml file</param>
        /// <returns></returns>
        public static EvdaniaLaengsschnittTabelle LoadFromFile(string fileName)
        {
            System.IO.FileStream fs = null;
            System.IO.StreamReader sr = null;
            try
            {
                fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                sr = new System.IO.StreamReader(fs);
                string input = sr.ReadToEnd();
                sr.Close();
                fs.Close();
                return Deserialize(input);
            }
            finally
            {
                fs?.Dispose();
                sr?.Dispose();
            }
        }

        /// <remarks/>
        public EvdaniaLaengsschnittTabelleType Tabelle
        {
            get
            {
                return this.tabelleField;
            }
            set
            {
                this.tabelleField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EvdaniaLaengsschnittTabelleType
    {

        private EvdaniaLaengsschnittSpalteType[] spalteField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Spalte")]
        public EvdaniaLaengsschnittSpalteType[] Spalte
        {
            get
            {
                return this.spalteField;
            }
            set
            {
                this.spalteField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EvdaniaLaengsschnittSpalteType
    {

        private string nameField;

        private string displayNameLongField;

        private string displayNameShortField;

        private string extensionField;

        private string unitField;

        private short nachkommastellenField;

        private bool nachkommastellenFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplayNameLong
        {
            get
            {
                return this.displayNameLongField;
            }
            set
            {
                this.displayNameLongField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplayNameShort
        {
            get
            {
                return this.displayNameShortField;
            }
            set
            {
                this.displayNameShortField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Extension
        {
            get
            {
                return this.extensionField;
            }
            set
            {
                this.extensionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Unit
        {
            get
            {
                return this.unitField;
            }
            set
            {
                this.unitField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short Nachkommastellen
        {
            get
            {
                return this.nachkommastellenField;
            }
            set
            {
                this.nachkommastellenField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NachkommastellenSpecified
        {
            get
            {
                return this.nachkommastellenFieldSpecified;
            }
            set
            {
                this.nachkommastellenFieldSpecified = value;
            }
        }
    }
}
