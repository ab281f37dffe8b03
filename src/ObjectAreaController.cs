/*
 * Activates the area object while at least one player collider is inside the trigger, and
 * deactivates it when the last one leaves.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class ObjectAreaController : MonoBehaviour
{
	private void Awake()
	{
		if (area == null)
		{
			Debug.LogWarning(name + " - Area reference not set.", this);
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("Player"))
		{
			playersInside++;
			if (area != null)
			{
				area.SetActive(true);
			}
		}
	}

	private void OnTriggerExit2D(Collider2D collision)
	{
		if (collision.CompareTag("Player"))
		{
			// The count is clamped at zero, so an exit without a matching enter cannot push it
			// negative.
			playersInside = Mathf.Max(0, playersInside - 1);
			if (playersInside == 0 && area != null)
			{
				area.SetActive(false);
			}
		}
	}

	[Header("References")]
	public GameObject area;

	[Header("Count")]
	private int playersInside;
}
