using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class ObjectAreaController : MonoBehaviour
{
	private void Awake()
	{
		if (this.area == null)
		{
			Debug.LogWarning(base.name + " - Area reference not set.", this);
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("Player"))
		{
			// A count is kept so the area stays active until every tagged collider has left.
			this.playersInside++;
			if (this.area != null)
			{
				this.area.SetActive(true);
			}
		}
	}

	private void OnTriggerExit2D(Collider2D collision)
	{
		if (collision.CompareTag("Player"))
		{
			// Clamped at 0 in case an exit arrives without a matching enter.
			this.playersInside = Mathf.Max(0, this.playersInside - 1);
			if (this.playersInside == 0 && this.area != null)
			{
				this.area.SetActive(false);
			}
		}
	}

	[Header("References")]
	public GameObject area;

	[Header("Count")]
	private int playersInside;
}
