using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Database;
using NetTopologySuite.Geometries;

namespace Evdania.Business.Framework
{
    /// <summary>
    /// Base of every object of the model. It belongs to one EvdaniaSystem, has an Id that is unique
    /// there and a name, and holds its references to other entities: a reference is kept as an
    /// object (the property ending in "Ref") and as the name of that object (the property without
    /// "Ref", which is what the model database stores). Each referenced entity knows who points at
    /// it (ListRefs), so that a removal can clear every reference to the removed object.
    /// </summary>
    public abstract class BusinessEntity : DatabaseEntity, INotifyPropertyChanged
    {
        private readonly Dictionary<string, BusinessEntity> _refs = new Dictionary<string, BusinessEntity>();
        private readonly Dictionary<string, string> _refNames = new Dictionary<string, string>();
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised before a property value changes (entity, property name); the map uses it to
        /// register pending edits.
        /// </summary>
        public static event Action<BusinessEntity, string> PendingChange;

        /// <summary>
        /// Raised when an entity asks for its object dialog. The dialogs are not part of the model.
        /// </summary>
        public static event Action<BusinessEntity> ModalDialogRequested;

        [DBModel("string")]
        public virtual string Name {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }
                OnPendingChange();
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>The system the entity belongs to; set when it is added.</summary>
        public EvdaniaSystem EvdaniaSystem { get; set; }

        /// <summary>The entities that reference this one.</summary>
        public List<BusinessEntity> ListRefs { get; } = new List<BusinessEntity>();

        /// <summary>Extension records (long-term, loss values, ...) attached to the entity.</summary>
        public List<object> Extensions { get; } = new List<object>();

        /// <summary>
        /// Name of the kind of object, e.g. "Schacht" for SchachtDO.
        /// </summary>
        public virtual string TypeDisplayName
        {
            get
            {
                string name = GetType().Name;
                return name.EndsWith("DO", StringComparison.Ordinal) ? name.Substring(0, name.Length - 2) : name;
            }
        }

        public string Objektart => TypeDisplayName;

        /// <summary>
        /// True if the entity is written to a table of the FogPro geodatabase: its class declares the
        /// table with a DBModelAttribute.
        /// </summary>
        public virtual bool ModelOutputFogPro => !string.IsNullOrEmpty(ResultTableFogPro);

        /// <summary>The table the entity is written to.</summary>
        public virtual string ResultTableFogPro => GetTableName(GetType());

        public static string GetTableName(Type type)
        {
            return (type.GetCustomAttributes(typeof(DBModelAttribute), false).FirstOrDefault() as DBModelAttribute)?.Hinweis;
        }

        public virtual string GetDisplayName()
        {
            return GetDisplayName(Name);
        }

        /// <summary>"Kind name", or only the kind when the name is empty.</summary>
        public virtual string GetDisplayName(string name)
        {
            return string.IsNullOrEmpty(name) ? TypeDisplayName : $"{TypeDisplayName} {name}";
        }

        public virtual Geometry GetGeometry()
        {
            return null;
        }

        public string GetClassName()
        {
            return GetType().Name;
        }

        public object GetPropertyValue(string propertyName)
        {
            PropertyInfo property = GetType().GetProperty(propertyName)
                ?? throw new ArgumentException($"{GetType().Name} has no property {propertyName}", nameof(propertyName));
            return property.GetValue(this);
        }

        public void SetPropertyValue(string propertyName, object value)
        {
            PropertyInfo property = GetType().GetProperty(propertyName)
                ?? throw new ArgumentException($"{GetType().Name} has no property {propertyName}", nameof(propertyName));
            SetProperty(property, value);
        }

        /// <summary>
        /// Sets the property, converting the value from its database form (DBNull and null give
        /// the default, numbers are converted, an int gives an enum, a BLOB gives a list, minutes
        /// give a TimeSpan).
        /// </summary>
        public void SetProperty(PropertyInfo property, object value)
        {
            Type target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            bool nullable = !property.PropertyType.IsValueType || Nullable.GetUnderlyingType(property.PropertyType) != null;
            if (value == null || value is DBNull)
            {
                property.SetValue(this, nullable ? null : Activator.CreateInstance(property.PropertyType));
                return;
            }
            if (!target.IsInstanceOfType(value))
            {
                if (value is byte[] blob && BLOBConverter.FromBLOB(target, blob) is object decoded)
                {
                    value = decoded;
                }
                else if (target == typeof(TimeSpan))
                {
                    // Durations are stored as minutes.
                    value = TimeSpan.FromMinutes(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                else if (target.IsEnum)
                {
                    value = value is string text ? Enum.Parse(target, text) : Enum.ToObject(target, Convert.ToInt64(value));
                }
                else if (value is IConvertible)
                {
                    value = Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            property.SetValue(this, value);
        }

        /// <summary>Shows the object dialog of the entity modally (through the editor's dialogs).</summary>
        public void ShowModalDialog()
        {
            if (ModalDialogRequested == null)
            {
                throw new InvalidOperationException("Kein Objektdialog verfügbar.");
            }
            ModalDialogRequested(this);
        }

        /// <summary>Adds the problems of this entity to the list.</summary>
        public virtual void Validate(List<ValidateResult> results)
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                results.Add(new ValidateResult
                {
                    Typ = Basestructures.Enums.ValidationType.Error,
                    Message = "Name fehlt",
                    Objekttyp = TypeDisplayName,
                    Objektname = Name
                });
            }
        }

        /// <summary>True if a check of the entity finds an error (or worse).</summary>
        public bool HasFatalErrors
        {
            get
            {
                List<ValidateResult> results = new List<ValidateResult>();
                Validate(results);
                return results.Any(r => r.Typ >= Basestructures.Enums.ValidationType.Error);
            }
        }

        /// <summary>Marks the entity as changed.</summary>
        public void SetModified()
        {
            OnPendingChange();
            OnPropertyChanged(string.Empty);
        }

        protected void OnPendingChange([CallerMemberName] string propertyName = null)
        {
            if (EvdaniaSystem != null && !EvdaniaSystem.FillingFromDatabase)
            {
                PendingChange?.Invoke(this, propertyName);
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            OnPendingChange(propertyName);
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #region references

        protected T GetRef<T>(string refProperty) where T : BusinessEntity
        {
            return _refs.TryGetValue(refProperty, out BusinessEntity target) ? target as T : null;
        }

        protected void SetRef(string refProperty, BusinessEntity value)
        {
            _refs.TryGetValue(refProperty, out BusinessEntity old);
            if (ReferenceEquals(old, value))
            {
                return;
            }
            OnPendingChange(refProperty);
            if (old != null)
            {
                _refs.Remove(refProperty);
                if (!_refs.Values.Any(r => ReferenceEquals(r, old)))
                {
                    old.ListRefs.Remove(this);
                }
            }
            if (value != null)
            {
                _refs[refProperty] = value;
                if (!value.ListRefs.Contains(this))
                {
                    value.ListRefs.Add(this);
                }
                _refNames[refProperty] = value.Name;
            }
            else
            {
                _refNames.Remove(refProperty);
            }
            OnPropertyChanged(refProperty);
        }

        /// <summary>The name of the referenced entity, or the stored name while it is not resolved.</summary>
        protected string GetRefName(string refProperty)
        {
            BusinessEntity target = GetRef<BusinessEntity>(refProperty);
            if (target != null)
            {
                return target.Name;
            }
            return _refNames.TryGetValue(refProperty, out string name) ? name : null;
        }

        /// <summary>
        /// Stores the name of the referenced entity; the reference follows at once if the system
        /// sets references, else when it starts doing so.
        /// </summary>
        protected void SetRefName(string refProperty, string name)
        {
            BusinessEntity target = GetRef<BusinessEntity>(refProperty);
            if (target != null && target.Name != name)
            {
                SetRef(refProperty, null);
            }
            if (string.IsNullOrEmpty(name))
            {
                _refNames.Remove(refProperty);
                return;
            }
            _refNames[refProperty] = name;
            if (EvdaniaSystem != null && EvdaniaSystem.SetReferences)
            {
                ResolveReference(refProperty);
            }
        }

        private void ResolveReference(string refProperty)
        {
            if (_refs.ContainsKey(refProperty) || !_refNames.TryGetValue(refProperty, out string name) || EvdaniaSystem == null)
            {
                return;
            }
            PropertyInfo property = GetType().GetProperty(refProperty);
            if (property == null)
            {
                return;
            }
            BusinessEntity target = EvdaniaSystem.GetByName(property.PropertyType, name);
            if (target != null)
            {
                SetRef(refProperty, target);
            }
        }

        /// <summary>Resolves every stored name that has no reference yet.</summary>
        internal void ResolveReferences()
        {
            foreach (string refProperty in _refNames.Keys.ToList())
            {
                ResolveReference(refProperty);
            }
        }

        /// <summary>Clears every reference (object and name) that points at the target.</summary>
        internal void RemoveReferencesTo(BusinessEntity target)
        {
            foreach (KeyValuePair<string, BusinessEntity> pair in _refs.Where(p => ReferenceEquals(p.Value, target)).ToList())
            {
                SetRef(pair.Key, null);
            }
        }

        /// <summary>Clears every reference this entity holds, e.g. when it is removed.</summary>
        internal void RemoveAllReferences()
        {
            foreach (string key in _refs.Keys.ToList())
            {
                SetRef(key, null);
            }
        }

        #endregion
    }
}
