/*
 * Two contracts: fetching Archive lists for a Selection, and objects that ObjectSerializer stores
 * at their InstancePath.
 */
using System.Collections.Generic;

namespace BigDataClientLib
{
	public interface IHistoricalDataGetter
	{
		List<Archive> GetData(Selection selection);
	}

	public interface ISerializableObject
	{
		string InstancePath { get;set; }
		int InternalCode { get; }
	}
}
