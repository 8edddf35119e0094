/*
 * Enumerable bindings, added one by one and indexed by id.
 */
using System.Collections.Generic;

namespace Thiessen
{
	public interface IThiessenLineBindingCollection : IEnumerable<IThiessenLineBinding>
	{
		void Add(IThiessenLineBinding binding);
		IThiessenLineBinding this[int id] { get; }
	}

}
