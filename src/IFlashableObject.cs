/*
 * Lets an object accept a Color through ISetColor.
 */
using UnityEngine;

public interface IFlashableObject
{
	void ISetColor(Color color);
}
