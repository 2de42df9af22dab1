/*
 * Holds a string key on a GameObject for lookup.
 */
using UnityEngine;

public class GuidanceAnchor : MonoBehaviour
{
	public string Key;
}
