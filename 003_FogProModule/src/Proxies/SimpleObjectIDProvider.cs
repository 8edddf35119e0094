/*
 * Holds a plain, possibly null object ID as an IObjectID value.
 */
using System;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class SimpleObjectIDProvider : IObjectID, IEquatable<IObjectID>
{
	public long? ObjectID { get; }

	public SimpleObjectIDProvider(long? objectID)
	{
		ObjectID = objectID;
	}

	public bool Equals(IObjectID other)
	{
		// Only another SimpleObjectIDProvider can be equal, so a RowTokenProxy with the same ID
		// never matches.
		if (other is SimpleObjectIDProvider simpleObjectIDProvider)
		{
			long? otherObjectID = simpleObjectIDProvider.ObjectID;
			long? ownObjectID = ObjectID;
			// Comparing HasValue as well keeps null distinct from 0, although GetValueOrDefault
			// yields 0 for both; two nulls are equal.
			return otherObjectID.GetValueOrDefault() == ownObjectID.GetValueOrDefault() && otherObjectID.HasValue == ownObjectID.HasValue;
		}
		return false;
	}

	public override int GetHashCode()
	{
		if (!ObjectID.HasValue)
		{
			return 0;
		}
		return ObjectID.GetHashCode();
	}
}
