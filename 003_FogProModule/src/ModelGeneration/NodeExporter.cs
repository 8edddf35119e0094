/*
 * Base class for writing point entities of one type as XML elements under a shared parent node.
 * Subclasses supply the element name and the extra attributes, and may change which entities are
 * included. AddNodes checks each included entity's name, then writes its name and coordinates
 * (rounded to 2 decimals) before the subclass adds its attributes.
 */
using System.Xml;
using FogProModule.Common;
using FogProModule.Exceptions;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration
{
    internal abstract class NodeExporter<T> : INodeExporter
        where T : BusinessEntity, IPunctualGeometry
    {
        protected readonly ExtranSystem _extranSystem;

        protected XmlNode _parent;

        protected abstract string NodeName { get; }

        protected NodeExporter(ExtranSystem extranSystem, XmlNode parent)
        {
            _extranSystem = extranSystem;
            _parent       = parent;
        }

        /// <summary>
        /// A name containing a space fails first; a null or empty name fails next. Both throw
        /// ValidationException, which stops the whole export.
        /// </summary>
        public void AddNodes()
        {
            foreach (var entity in _extranSystem.GetList<T>())
            {
                if (MustConsiderEntity(entity))
                {
                    var name = entity.Name;
                    if (name != null && name.Contains(" "))
                    {
                        throw new ValidationException($"{entity.GetClassName()} {name} contains spaces and cannot be used for 2D models");
                    }

                    if (string.IsNullOrEmpty(name))
                    {
                        throw new ValidationException($"The name of {entity.GetClassName()} with Id {entity.Id} contains spaces and cannot be used for 2D models");
                    }
                    // The default filter guarantees both coordinates have values. An override that
                    // admits entities without coordinates would throw InvalidOperationException
                    // here.
                    var x = entity.XKoordinate!.Value;
                    var y = entity.YKoordinate!.Value;

                    var node = _parent.OwnerDocument.CreateElement(NodeName);
                    _parent.AppendChild(node);

                    XmlTools.AddAttributeToNode(node, "name", name);
                    XmlTools.AddAttributeToNode(node, "xloc", ConversionTools.FormatDouble(x, 2));
                    XmlTools.AddAttributeToNode(node, "yloc", ConversionTools.FormatDouble(y, 2));

                    AddAttributes(node, entity);
                }
            }
        }

        /// <summary>
        /// By default, only entities with both an X and a Y coordinate are exported.
        /// </summary>
        protected virtual bool MustConsiderEntity(T entity)
        {
            return entity.XKoordinate.HasValue && entity.YKoordinate.HasValue;
        }

        protected abstract void AddAttributes(XmlNode node, T entity);
    }
}
