using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evdania.Business.Framework;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>
    /// Holds all entities of one model: each has an Id that is unique in the system; lookups by
    /// type, Id and name; removal clears every reference to the removed entity.
    /// </summary>
    public class EvdaniaSystem : IDisposable
    {
        private readonly List<BusinessEntity> _entities = new List<BusinessEntity>();
        private readonly Dictionary<int, BusinessEntity> _byId = new Dictionary<int, BusinessEntity>();
        // Entities that came without an Id (e.g. rows written without one) and were given one here.
        private readonly HashSet<BusinessEntity> _givenIds = new HashSet<BusinessEntity>();
        private bool _setReferences = true;
        private int _maxId;

        /// <summary>Version of the model database layout that this program writes.</summary>
        public static int InfoModellDBVersion { get; } = 1;

        /// <summary>Receives messages for the user (e.g. the host's message receiver).</summary>
        public static IMessageReceiver MessageReceiver { get; set; }

        /// <summary>
        /// While false, reference names are only stored; switching it on resolves all of them.
        /// </summary>
        public bool SetReferences
        {
            get => _setReferences;
            set
            {
                _setReferences = value;
                if (value)
                {
                    foreach (BusinessEntity entity in _entities.ToList())
                    {
                        entity.ResolveReferences();
                    }
                }
            }
        }

        public bool DoValidation { get; set; } = true;

        public bool FillingFromDatabase { get; set; }

        /// <summary>The assemblies that hold classes stored in the model database.</summary>
        public static List<Assembly> AssembliesWithDatabaseAttributes()
        {
            return new List<Assembly> { typeof(EvdaniaSystem).Assembly };
        }

        public int GetNextId()
        {
            return ++_maxId;
        }

        /// <summary>
        /// Adds the entity. An entity without Id gets the next free one; an Id already held by
        /// another entity is refused, unless that entity only got its Id here: it then moves on to
        /// the next free Id.
        /// </summary>
        public virtual void Add(BusinessEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            BusinessEntity displaced = null;
            if (_byId.TryGetValue(entity.Id, out BusinessEntity existing))
            {
                if (ReferenceEquals(existing, entity))
                {
                    return;
                }
                if (entity.Id != 0)
                {
                    if (!_givenIds.Contains(existing))
                    {
                        throw new InvalidOperationException($"Id {entity.Id} is already used by {existing.GetDisplayName()}.");
                    }
                    displaced = existing;
                }
            }
            if (entity.Id <= 0)
            {
                entity.Id = GetNextId();
                _givenIds.Add(entity);
            }
            _maxId = Math.Max(_maxId, entity.Id);
            if (displaced != null)
            {
                displaced.Id = GetNextId();
                _byId[displaced.Id] = displaced;
            }
            entity.EvdaniaSystem = this;
            _entities.Add(entity);
            _byId[entity.Id] = entity;
            if (SetReferences)
            {
                entity.ResolveReferences();
                // Entities added earlier may wait for this name.
                foreach (BusinessEntity other in _entities)
                {
                    if (!ReferenceEquals(other, entity))
                    {
                        other.ResolveReferences();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entity and clears every reference to it and from it.
        /// </summary>
        public virtual void Delete(BusinessEntity entity)
        {
            if (entity == null || !_byId.TryGetValue(entity.Id, out BusinessEntity existing) || !ReferenceEquals(existing, entity))
            {
                return;
            }
            foreach (BusinessEntity referrer in entity.ListRefs.ToList())
            {
                referrer.RemoveReferencesTo(entity);
            }
            entity.ListRefs.Clear();
            entity.RemoveAllReferences();
            _entities.Remove(entity);
            _byId.Remove(entity.Id);
            _givenIds.Remove(entity);
        }

        public void DeleteAll<T>() where T : BusinessEntity
        {
            foreach (T entity in GetList<T>())
            {
                Delete(entity);
            }
        }

        public void DeleteAll<T>(Func<T, bool> condition) where T : BusinessEntity
        {
            foreach (T entity in GetList(condition))
            {
                Delete(entity);
            }
        }

        public List<T> GetList<T>() where T : BusinessEntity
        {
            return _entities.OfType<T>().ToList();
        }

        public List<T> GetList<T>(Func<T, bool> condition) where T : BusinessEntity
        {
            return _entities.OfType<T>().Where(condition).ToList();
        }

        public IEnumerable<T> GetEnum<T>() where T : BusinessEntity
        {
            return GetList<T>();
        }

        public IEnumerable<T> GetEnum<T>(Func<T, bool> condition) where T : BusinessEntity
        {
            return GetList(condition);
        }

        public T GetFirst<T>() where T : BusinessEntity
        {
            return _entities.OfType<T>().FirstOrDefault();
        }

        public int GetCount<T>() where T : BusinessEntity
        {
            return _entities.OfType<T>().Count();
        }

        public T GetById<T>(int id) where T : class
        {
            return _byId.TryGetValue(id, out BusinessEntity entity) ? entity as T : null;
        }

        public BusinessEntity GetById(int id)
        {
            return _byId.TryGetValue(id, out BusinessEntity entity) ? entity : null;
        }

        /// <summary>All entities whose class has that name (e.g. "SchachtDO").</summary>
        public List<BusinessEntity> GetList(string className)
        {
            return _entities.Where(e => e.GetType().Name == className).ToList();
        }

        public T GetByName<T>(string name) where T : BusinessEntity
        {
            return GetByName(typeof(T), name) as T;
        }

        public BusinessEntity GetByName(Type type, string name)
        {
            if (name == null)
            {
                return null;
            }
            return _entities.FirstOrDefault(e => type.IsInstanceOfType(e) && e.Name == name);
        }

        public bool ExistsByName<T>(string name) where T : BusinessEntity
        {
            return GetByName<T>(name) != null;
        }

        /// <summary>
        /// The entity of that name that fulfils the condition; with ignoreCase the name is compared
        /// without regard to case.
        /// </summary>
        public T GetByNameCondition<T>(string name, Func<T, bool> condition, bool ignoreCase) where T : BusinessEntity
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return _entities.OfType<T>().FirstOrDefault(e => string.Equals(e.Name, name, comparison) && condition(e));
        }

        public virtual void Dispose()
        {
            _entities.Clear();
            _byId.Clear();
        }
    }
}
