/*
 * Runs one doll's mystery roll. A roll disables the collider and cycles the visible item under
 * randomItemHolder while gliding it toward lerpToTR. When the wait runs out, the server spawns a
 * random item, and the collider comes back half a second later.
 */
using System;
using System.Collections;
using Mirror;
using UnityEngine;

public class HauntedDoll : NetworkBehaviour
{
	public float currentWaitingDuration;

	public float maxWaitingDuration;

	public float itemWaitTimer;

	public float maxItemWaitTimer;

	private int currentItemIndex;

	private bool rollingItem;

	public Transform randomItemHolder;

	public Transform lerpToTR;

	private void Start()
	{
		// The netId string is the key this doll is stored under for GameManager.GetDoll lookups.
		GameManager.RegisterDoll(base.GetComponent<NetworkIdentity>().netId.ToString(), this);
	}

	public void RollForRandomItem()
	{
		this.currentWaitingDuration = this.maxWaitingDuration;
		this.rollingItem = true;
		// With the collider disabled, raycasts stop hitting the doll, so no second roll can start
		// while this one runs.
		base.GetComponent<BoxCollider>().enabled = false;
		base.StartCoroutine(this.ItemRollCoroutine());
	}

	private void OpenMysteryBox()
	{
		if (base.isServer)
		{
			NetworkServer.Spawn(UnityEngine.Object.Instantiate<GameObject>(base.GetComponent<RandomItemGenerator>().GetRandomMPItem(), base.transform.Find("LerpToPos").position, Quaternion.identity, null));
		}
		// Cancelling first means that back-to-back opens re-enable the collider only once, 0.5 s
		// after the latest one.
		base.CancelInvoke("ActivateBoxCollider");
		base.Invoke("ActivateBoxCollider", 0.5f);
	}

	private void ActivateBoxCollider()
	{
		base.GetComponent<BoxCollider>().enabled = true;
	}

	private IEnumerator ItemRollCoroutine()
	{
		while (this.rollingItem)
		{
			this.itemWaitTimer -= Time.deltaTime;
			this.currentWaitingDuration -= Time.deltaTime;
			// Each time itemWaitTimer reaches zero, the next child is shown and the previous one
			// hidden, wrapping to index 0; with maxItemWaitTimer 0.1 and maxWaitingDuration 2,
			// about 20 items flash by.
			if (this.itemWaitTimer <= 0f)
			{
				this.itemWaitTimer = this.maxItemWaitTimer;
				this.randomItemHolder.GetChild(this.currentItemIndex).gameObject.SetActive(false);
				this.currentItemIndex++;
				if (this.currentItemIndex >= this.randomItemHolder.childCount)
				{
					this.currentItemIndex = 0;
				}
				this.randomItemHolder.GetChild(this.currentItemIndex).gameObject.SetActive(true);
			}
			if (this.currentWaitingDuration <= 0f)
			{
				this.rollingItem = false;
				this.OpenMysteryBox();
				base.StopAllCoroutines();
				this.randomItemHolder.GetChild(this.currentItemIndex).gameObject.SetActive(false);
				this.randomItemHolder.transform.position = base.transform.Find("ItemHolderStartPosition").position;
			}
			// Each frame covers the fraction deltaTime/2 of the remaining distance (about 0.8% at
			// 60 fps), so the holder slows as it nears lerpToTR.
			this.randomItemHolder.position = Vector3.Lerp(this.randomItemHolder.position, this.lerpToTR.position, Time.deltaTime / 2f);
			yield return null;
		}
		yield return null;
		yield break;
	}
}
