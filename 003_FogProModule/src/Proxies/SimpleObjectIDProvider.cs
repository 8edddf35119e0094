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
		if (other is SimpleObjectIDProvider simpleObjectIDProvider)
		{
			long? objectID = simpleObjectIDProvider.ObjectID;
			long? objectID2 = ObjectID;
			// Two missing ids are equal to each other, but a missing id never equals 0.
			return objectID.GetValueOrDefault() == objectID2.GetValueOrDefault() && objectID.HasValue == objectID2.HasValue;
		}
		return false;
	}

	public override int GetHashCode()
	{
		// Every id-less provider hashes to 0, so they all share one bucket, as Equals requires.
		if (!ObjectID.HasValue)
		{
			return 0;
		}
		return ObjectID.GetHashCode();
	}
}
