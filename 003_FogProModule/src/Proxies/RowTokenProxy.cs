/*
 * Exposes a RowToken's object ID through IObjectID; equality and hashing delegate to the wrapped
 * token, so two proxies match only when their tokens are equal.
 */
using System;
using ArcGIS.Desktop.Editing;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class RowTokenProxy : IObjectID, IEquatable<IObjectID>
{
	private readonly RowToken _token;

	public long? ObjectID => _token.ObjectID;

	public RowTokenProxy(RowToken token)
	{
		_token = token;
	}

	public bool Equals(IObjectID other)
	{
		return other is RowTokenProxy rowTokenProxy && ((object)rowTokenProxy._token).Equals((object)_token);
	}

	public override int GetHashCode()
	{
		return ((object)_token).GetHashCode();
	}
}
