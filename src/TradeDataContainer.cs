/*
 * An empty data class with only a parameterless constructor.
 */
using UnityEngine;

/*
 * DATAMODEL
 */
internal class TradeDataContainer
{
	public TradeDataContainer()
	{
	}
}
