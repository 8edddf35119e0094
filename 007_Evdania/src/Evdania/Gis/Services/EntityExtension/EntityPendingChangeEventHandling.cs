/*
 * Tracks, per entity type, which entities raised BusinessEntity.PendingChange. A collector is
 * created on the first request for a type and returned again for later requests. Each collector
 * subscribes to the static event and records every entity of its type that reports a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evdania.Business.Framework;

namespace Evdania.Gis.Services.EntityExtension
{
    /// <summary>Collects the entities of one type that have changes not yet written.</summary>
    public interface IEntityPendingChangeEventHandling
    {
        IReadOnlyCollection<BusinessEntity> PendingEntities { get; }
        bool HasPendingChanges { get; }
    }

    /// <summary>The pending-change collectors, one per entity type.</summary>
    public static class EntityPendingChangeEventHandling
    {
        /// <summary>
        /// One collector per requested type. The dictionary is also used as the lock object for
        /// creation.
        /// </summary>
        private static readonly Dictionary<Type, Handling> Handlings = new Dictionary<Type, Handling>();

        public static IEntityPendingChangeEventHandling GetEntityPendingChangeEventHandling<T>() where T : BusinessEntity
        {
            lock (Handlings)
            {
                // The check and the insert share one lock, so two threads cannot each create a
                // collector for the same type.
                if (!Handlings.TryGetValue(typeof(T), out Handling handling))
                {
                    handling = new Handling(typeof(T));
                    Handlings[typeof(T)] = handling;
                }
                return handling;
            }
        }

        private sealed class Handling : IEntityPendingChangeEventHandling
        {
            private readonly Type _type;
            private readonly HashSet<BusinessEntity> _pending = new HashSet<BusinessEntity>();

            public Handling(Type type)
            {
                _type = type;
                // The subscription is made to a static event, so the event keeps this collector
                // reachable.
                BusinessEntity.PendingChange += OnPendingChange;
            }

            public IReadOnlyCollection<BusinessEntity> PendingEntities
            {
                // Returns a copy taken under the lock, so callers can enumerate it while new
                // changes arrive.
                get { lock (_pending) { return _pending.ToList(); } }
            }

            public bool HasPendingChanges
            {
                get { lock (_pending) { return _pending.Count > 0; } }
            }

            private void OnPendingChange(BusinessEntity entity, string propertyName)
            {
                // Instances of subtypes count too. A collector for BusinessEntity records every
                // changed entity.
                if (_type.IsInstanceOfType(entity))
                {
                    lock (_pending)
                    {
                        // A HashSet stores an entity that changes repeatedly only once.
                        _pending.Add(entity);
                    }
                }
            }
        }
    }
}
