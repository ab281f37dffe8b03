/*
 * Invokes triggerEvent the first time a player enters the trigger and ignores every entry after
 * that.
 */
using UnityEngine;
using UnityEngine.Events;

public class ObjectTriggerController : MonoBehaviour
{
	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (hasTriggered)
		{
			return;
		}
		if (collision.CompareTag("Player"))
		{
			triggerEvent.Invoke();
			hasTriggered = true;
		}
	}

	[Header("References")]
	public UnityEvent triggerEvent;

	[Header("Checks")]
	private bool hasTriggered;
}
